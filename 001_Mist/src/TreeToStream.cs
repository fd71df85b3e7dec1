/*
 * Writes a SerialNode tree back out in the bracket-and-brace text format that StreamToTree parses,
 * indenting two spaces per nesting level. All of the work happens in the constructor, which writes
 * the given node and then flushes the writer. An object node emits its type and '{', then each
 * named child as `name =` followed by its node, then its unnamed children in order, and finally
 * '}'.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mist
{
    public class TreeToStream
    {
        StreamWriter Output;
        int Indentation;
        /// <summary>
        /// Records whether the current line has already been indented, so text appended after "name
        /// =" stays on that same line.
        /// </summary>
        bool IndentedCurrentLine;

        enum SerialState
        {
            None = 0x00,
            PropertyName = 0x01,
            PropertyValue = 0x02,
            Object = 0x03
        }
        Stack<SerialState> States = new Stack<SerialState>();

        public TreeToStream(Stream stream, SerialNode node)
        {
            Output = new StreamWriter(stream);

            States.Push(SerialState.None);
            WriteNode(node);
            States.Pop();

            Output.Flush();
        }

        public void WriteNode(SerialNode node)
        {
            var objectNode = node as ObjectNode;
            if (objectNode != null)
            {
                WriteLine(objectNode.Type);
                WriteLine("{");

                Indentation++;
                States.Push(SerialState.None);

                foreach (var property in objectNode.NamedChildren)
                {
                    Property(property.Key, property.Value);
                }

                foreach (var child in objectNode.UnnamedChildren)
                {
                    WriteNode(child);
                }

                States.Pop();
                Indentation--;

                WriteLine("}");
            }
            else
            {
                var valueNode = (ValueNode)node;
                WriteLine("[" + valueNode.Value + "]");
            }
        }

        void WriteIndentation()
        {
            for (int i = 0; i < Indentation; i++)
            {
                Output.Write("  ");
            }
        }
        void Write(string text)
        {
            if (IndentedCurrentLine == false)
            {
                WriteIndentation();
                IndentedCurrentLine = true;
            }

            Output.Write(text);
        }
        void WriteLine(string text)
        {
            Write(text + Output.NewLine);
            IndentedCurrentLine = false;
        }
        void WriteNewLine()
        {
            Write(Output.NewLine);
            IndentedCurrentLine = false;
        }
        
        public void Property(string name, SerialNode currentValue)
        {
            if (States.Peek() == SerialState.Object)
                WriteNewLine();
            // Replaces the top state entry with PropertyName for this entry.
            States.Pop();

            States.Push(SerialState.PropertyName);

            // No newline is written after the name, so the child's first line, such as `[10]` or a
            // type name, continues this line and gives `hp = [10]`.
            Write(name + " = ");
            WriteNode(currentValue);
        }
    }
}
