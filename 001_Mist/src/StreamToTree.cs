/*
 * Parses the text format into a tree of SerialNode objects using a hand-written tokenizer and
 * recursive descent. A value is text inside square brackets, and an object is a type identifier
 * followed by braces. Inside braces each entry is an unnamed value, an unnamed object, or a `name
 * =` assignment of an object or value. Named entries go into NamedChildren and unnamed ones into
 * UnnamedChildren, in order. The reader is held in a field between calls, so one instance parses
 * one stream at a time, and malformed or truncated input throws.
 */
using System;
using System.IO;
using System.Text;

namespace Mist
{
    public class StreamToTree
    {
        StreamReader Input;

        public SerialNode CreateTree(StreamReader stream)
        {
            Input = stream;
            return ReadObjectOrValue();
        }

        /// <summary>
        /// Called after '[' has been consumed; it reads up to the first ']' with no escaping, so a
        /// value cannot contain ']', and running out of input throws.
        /// </summary>
        string ReadValue()
        {
            var output = new StringBuilder();
            while (true)
            {
                int read = Input.Read();
                if (read < 0)
                    throw new Exception("Unexpected end of stream while reading a value");

                char character = (char)read;
                if (character == ']')
                    break;

                output.Append(character);
            }
            return output.ToString();
        }
        /// <summary>
        /// The first character was already consumed by ReadToken. Further letters and digits are
        /// taken by peeking, so the terminating character stays in the stream. At end of input
        /// Peek's -1 becomes U+FFFF, which is neither a letter nor a digit, so the loop stops.
        /// </summary>
        string ReadIdentifier(char startingCharacter)
        {
            var output = new StringBuilder();

            char character = startingCharacter;
            while (true)
            {
                output.Append(character);

                character = (char)Input.Peek();
                if (!char.IsLetterOrDigit(character))
                    break;

                Input.Read();
            }

            return output.ToString();
        }

        struct Token
        {
            public string Value;
            public TokenType Type;
        }
        enum TokenType
        {
            Value = 0x00,
            BeginObject = 0x01,
            EndObject = 0x02,
            Identifier = 0x03,
            PropertyAssociation = 0x04
        }


        Token ReadToken()
        {
            char character;

            Token token;
            do
            {
                // At end of stream Read returns -1, which is cast to U+FFFF; that is neither
                // whitespace nor a letter, so it falls through to the throw below.
                character = (char)Input.Read();
            }
            while (char.IsWhiteSpace(character));

            switch (character)
            {
                case '{':
                    token.Type = TokenType.BeginObject;
                    token.Value = null;
                    break;
                case '}':
                    token.Type = TokenType.EndObject;
                    token.Value = null;
                    break;
                case '=':
                    token.Type = TokenType.PropertyAssociation;
                    token.Value = null;
                    break;
                case '[':
                    token.Type = TokenType.Value;
                    token.Value = ReadValue();
                    break;
                default:
                    // Identifiers must start with a letter; any other character outside brackets
                    // throws.
                    if (char.IsLetter(character))
                    {
                        token.Type = TokenType.Identifier;
                        token.Value = ReadIdentifier(character);
                    }
                    else
                    {
                        throw new Exception("Unexpected character in token reader");
                    }
                    break;
            }

            return token;
        }

        enum ReadOperation
        {
            ContinueObject = 0x00,
            EndObject = 0x01
        }
        /// <summary>
        /// Reads one entry inside an object's braces and reports whether the closing brace was
        /// reached; e.g. for `Player { hp = [10] [a] Item { } }`, hp becomes a named value child,
        /// while [a] and Item become unnamed children in that order.
        /// </summary>
        ReadOperation ReadPropertyOrObjectOrValue(ObjectNode parent)
        {
            var token = ReadToken();

            if (token.Type == TokenType.Value)
            {
                var valueNode = new ValueNode();
                valueNode.Value = token.Value;
                parent.UnnamedChildren.Add(valueNode);
                return ReadOperation.ContinueObject;
            }
            else if (token.Type == TokenType.EndObject)
            {
                return ReadOperation.EndObject;
            }
            else if (token.Type != TokenType.Identifier)
            {
                throw new Exception("Expected an identifier (for the property name or type name)");
            }

            var token2 = ReadToken();
            if (token2.Type == TokenType.PropertyAssociation)
            {
                var childNode = ReadObjectOrValue();
                // For duplicate property names the first value is kept; later ones are parsed and
                // then discarded.
                if (!parent.NamedChildren.ContainsKey(token.Value))
                    parent.NamedChildren.Add(token.Value, childNode);
                return ReadOperation.ContinueObject;
            }
            else if (token2.Type == TokenType.BeginObject)
            {
                var childNode = new ObjectNode();
                childNode.Type = token.Value;
                ReadObjectInnardsAfterOpeningBrace(childNode);
                parent.UnnamedChildren.Add(childNode);
                return ReadOperation.ContinueObject;
            }
            else
            {
                throw new Exception("Expected a new object or an assignment");
            }
        }
        /// <summary>
        /// Parses a top-level item or the right-hand side of an assignment: a bracketed value or
        /// Type { ... }.
        /// </summary>
        SerialNode ReadObjectOrValue()
        {
            var token = ReadToken();
            if (token.Type == TokenType.Value)
            {
                var valueNode = new ValueNode();
                valueNode.Value = token.Value;
                return valueNode;
            }
            else if (token.Type == TokenType.Identifier)
            {
                var objectNode = new ObjectNode();
                objectNode.Type = token.Value;

                var token2 = ReadToken();
                if (token2.Type != TokenType.BeginObject)
                {
                    throw new Exception("Expected an opening brace to begin an object");
                }

                ReadObjectInnardsAfterOpeningBrace(objectNode);

                return objectNode;
            }
            else
            {
                throw new Exception("Expected an identifier (for the type name of the object) or a value");
            }
        }

        /// <summary>
        /// Reads entries until the matching '}' has been consumed.
        /// </summary>
        void ReadObjectInnardsAfterOpeningBrace(ObjectNode node)
        {
            ReadOperation operation;
            do
            {
                operation = ReadPropertyOrObjectOrValue(node);
            } while (operation != ReadOperation.EndObject);
        }
    }
}
