/*
 * Parses tag query strings such as "a and not (b or `c.*`)" into a tree of TagExpression nodes,
 * evaluates that tree against an ITagTester, and prints it back as text. TagParser is a
 * recursive-descent parser whose rule nesting sets precedence: or binds loosest, then and, then
 * not. Each parsed child gets a Parent link, which ToString uses to add only the parentheses
 * precedence requires. TagEvaluator walks the tree, and the static constructor registers the type
 * with Factory so strings convert into expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Mist
{
  //Supports the basic expressions "and" "or" "not" with parenthesis
  //Also supports identifiers, `regex` matching, "anything" "nothing" "default"

  [Flags]
  public enum TagType
  {
    And, Or, Not,
    Identifier,
    Regex,
    Anything,
    Nothing,
    Default,
  }

  public class TagExpression
  {
    internal TagType Type;
    /// <summary>
    /// Not nodes use only Rhs; Parent is set only by the parser, so trees built by hand print
    /// without parentheses.
    /// </summary>
    internal TagExpression Lhs, Rhs;
    /// <summary>
    /// For Regex nodes this keeps the backticks, so printing gives text that parses back to the
    /// same pattern.
    /// </summary>
    internal string Identifier;
    internal Regex RegularExpression;
    internal TagExpression Parent;

    internal TagExpression() { }

    public TagExpression(bool allowAny)
    {
      Type = allowAny ? TagType.Anything : TagType.Nothing;
    }

    public static readonly TagExpression Anything = new TagExpression(true);
    public static readonly TagExpression Nothing = new TagExpression(false);
    /// <summary>
    /// Placeholder standing for whatever default expression Evaluate is given.
    /// </summary>
    public static readonly TagExpression Default = new TagExpression() { Type = TagType.Default };

    static TagExpression()
    {
      Factory.AddPrimitiveType(new Primitive<TagExpression>()
      {
        AllowCaching  = true,
        ConvertToString = (val) =>
        {
          return val.ToString();
        },
        ConvertFromString = (value, defaultValue, context) =>
        {
          // A malformed string is reported to users and yields defaultValue instead of throwing.
          try
          {
            var parser = new TagParser();
            return parser.Parse(value);
          }
          catch(Exception e)
          {
            DebugEx.DoNotify("Tags", e.Message, NotifyMode.ShowToUsers);
            return defaultValue;
          }
        }
      });
    }

    public bool IsBasic
    {
      get
      {
        return IsAnything || IsNothing || IsDefault;
      }
    }

    public bool IsNotBasic
    {
      get
      {
        return !IsBasic;
      }
    }

    public bool IsAnything
    {
      get
      {
        return Type == TagType.Anything;
      }
    }

    public bool IsNothing
    {
      get
      {
        return Type == TagType.Nothing;
      }
    }

    public bool IsDefault
    {
      get
      {
        return Type == TagType.Default;
      }
    }

    public static TagExpression Parse(string expression)
    {
      var parser = new TagParser();
      return parser.Parse(expression);
    }

    public override string ToString()
    {
      return ToString((input) => input);
    }

    public string ToString(Func<string, string> tagFormatter)
    {
      var sb = new StringBuilder();
      ToString(sb, tagFormatter);
      return sb.ToString();
    }

    public void ToString(StringBuilder builder)
    {
      ToString(builder, (input) => input);
    }

    public void ToString(StringBuilder builder, Func<string, string> tagFormatter)
    {
      switch (Type)
      {
        case TagType.And:
        {
          // And binds tighter than or, so it needs parentheses only under not: Not(And(a,b))
          // prints "not (a and b)", which without them would reparse as (not a) and b.
          var needParens = Parent != null && Parent.Type == TagType.Not;
          if (needParens)
            builder.Append("(");
          Lhs.ToString(builder, tagFormatter);
          builder.Append(" and ");
          Rhs.ToString(builder, tagFormatter);
          if (needParens)
            builder.Append(")");
          break;
        }

        case TagType.Or:
        {
          // Or needs them under and or not: And(a, Or(b,c)) prints "a and (b or c)".
          var needParens = Parent != null && (Parent.Type == TagType.And || Parent.Type == TagType.Not);
          if (needParens)
            builder.Append("(");
          Lhs.ToString(builder, tagFormatter);
          builder.Append(" or ");
          Rhs.ToString(builder, tagFormatter);
          if (needParens)
            builder.Append(")");
          break;
        }

        case TagType.Not:
          builder.Append("not ");
          Rhs.ToString(builder, tagFormatter);
          break;

        case TagType.Identifier:
        case TagType.Regex:
          builder.Append(tagFormatter(Identifier));
          break;
        case TagType.Anything:
          builder.Append("anything");
          break;

        case TagType.Nothing:
          builder.Append("nothing");
          break;

        case TagType.Default:
          builder.Append("default");
          break;

        default: throw new Exception("Bad enum detected for tag expression type");
      }
    }

    public bool Evaluate(ITagTester tester, TagExpression defaultExpression = null)
    {
      // If the tester was null (bad programmer), give a false
      if (tester == null)
        return false;

      // A fresh struct per call carries the tester through the recursive walk.
      var evaluator = new TagEvaluator();
      evaluator.Tester = tester;
      return evaluator.Evaluate(this, defaultExpression);
    }
  }

  internal struct TagParser
  {
    List<string> Tokens;
    int Index;

    /// <summary>
    /// Tokens are words of letters, digits, _, \, / and ., backtick-quoted regexes up to the next
    /// backtick, whitespace, &amp; or &amp;&amp;, | or ||, !, ~ and parentheses; characters that no
    /// alternative matches are skipped silently.
    /// </summary>
    static Regex SplitRegex = new Regex(@"[a-zA-Z_0-9\\/\.]+|`.*?`|\s|\&\&?|\|\|?|\!|\~|\(|\)");

    public TagExpression Parse(string input)
    {
      // Blank input means Default rather than an error.
      if (string.IsNullOrWhiteSpace(input))
        return new TagExpression() { Type = TagType.Default };

      var tokensMatches = SplitRegex.Matches(input);

      Tokens = new List<string>();
      foreach (Match m in tokensMatches)
      {
        if (string.IsNullOrWhiteSpace(m.Value))
          continue;
        Tokens.Add(m.Value);
      }
      // Empty sentinel so Tokens[Index] stays in range at the end; a complete parse leaves Index
      // on it.
      Tokens.Add(String.Empty);
      
      //Begin at the first index
      Index = 0;
      var temp = RuleOr();

      //Error if we didn't finish
      if (Index != Tokens.Count - 1)
        throw new Exception("There was an invalid tag expression, and we didn't parse all the input");

      //If we were parsing, then return our parsed tag expression
      if(temp != null)
        return temp;
      //Otherwise, if it wasn't a valid tag expression, return a nothing tag expression
      else
        return new TagExpression(false);
    }


    public TagExpression RuleOr()
    {
      var parsingExpression = RuleAnd();
      if (parsingExpression == null)
        return null;

      // Looping instead of recursing makes chains left-associative: "a or b or c" becomes
      // Or(Or(a,b),c). Operators match case-sensitively, so "a OR b" ends with unparsed input and
      // throws.
      while (Accept("or") || Accept("|") || Accept("||"))
      {
        var parsedRhs = Expect(RuleAnd());

        var expression = new TagExpression()
        {
          Type = TagType.Or,
          Lhs = parsingExpression,
          Rhs = parsedRhs,
        };
        parsingExpression.Parent = expression;
        parsedRhs.Parent = expression;
        parsingExpression = expression;
      }


      return parsingExpression;
    }

    public TagExpression RuleAnd()
    {
      var parsingExpression = RuleNot();
      if (parsingExpression == null)
        return null;

      while (Accept("and") || Accept("&") || Accept("&&"))
      {
        var parsedRhs = Expect(RuleNot());

        var expression = new TagExpression()
        {
          Type = TagType.And,
          Lhs = parsingExpression,
          Rhs = parsedRhs,
        };
        parsingExpression.Parent = expression;
        parsedRhs.Parent = expression;
        parsingExpression = expression;
      }


      return parsingExpression;
    }
    
    public TagExpression RuleNot()
    {
      // Recursing into RuleNot lets prefixes stack: "not not a" gives Not(Not(a)).
      if (Accept("not") || Accept("!") || Accept("~"))
      {
        var rhsExpression = Expect(RuleNot());

        var expression = new TagExpression()
        {
          Type = TagType.Not,
          Rhs = rhsExpression,
        };
        rhsExpression.Parent = expression;
        return expression;
      }

      return RuleValue();
    }

    public TagExpression RuleValue()
    {
      //If we found anything, stamp anything found
      if (Accept("anything"))
        return new TagExpression(true);
      
      //If we found nothing, stamp nothing found
      if (Accept("nothing"))
        return new TagExpression(false);

      //If we found default, stamp default found
      if (Accept("default"))
        return new TagExpression()
        {
          Type = TagType.Default
        };

      //Some starting character we recognize
      var firstChar = Tokens[Index];

      //Literals and identifiers begin with a range of values
      //So do not change them
      if (Char.IsLetter(firstChar[0]))
      {
        var expression = new TagExpression();
        expression.Type = TagType.Identifier;
        expression.Identifier = firstChar;
        ++Index;
        return expression;
      }

      //Regular expression parsing
      if(firstChar[0] == '`')
      {
        var expression = new TagExpression();
        expression.Type = TagType.Regex;
        expression.Identifier = firstChar;
        // Strips the enclosing backticks; an invalid pattern makes the Regex constructor throw
        // ArgumentException.
        expression.RegularExpression = new Regex(firstChar.Substring(1, firstChar.Length - 2));
        ++Index;
        return expression;
      }

      return RuleGroup();
    }

    public TagExpression RuleGroup()
    {
      // Returning null instead of throwing lets each caller decide whether a value was required.
      if (!Accept("("))
        return null;

      var final = Expect(RuleOr());

      // A missing ")" throws, naming the token found instead.
      Expect(")");

      return final;
    }

    public bool Accept(string token)
    {
      // Exact, case-sensitive comparison; Index advances only on a match.
      if (Tokens[Index] == token)
      {
        ++Index;
        return true;
      }

      return false;
    }

    public bool Expect(string token)
    {
      //Verify we got our token
      if (!Accept(token))
        throw new Exception("Expected the input " + token + " but instead we got " + Tokens[Index]);

      return true;
    }

    public bool Expect(bool input)
    {
      if (!input)
        throw new Exception("Parsing failed because we expected something and did not get it");

      return true;
    }

    public TagExpression Expect(TagExpression input)
    {
      if (input == null)
        throw new Exception("Parsing failed because we expected something and did not get it");

      return input;
    }
  }

  /// <summary>
  /// And and Or use &amp;&amp; and ||, so Rhs is not tested once Lhs decides the result.
  /// </summary>
  internal struct TagEvaluator
  {
    public ITagTester Tester;

    public bool Evaluate(TagExpression expression, TagExpression defaultExpression = null)
    {
      switch (expression.Type)
      {
        case TagType.And:
          return Evaluate(expression.Lhs) && Evaluate(expression.Rhs);
        case TagType.Or:
          return Evaluate(expression.Lhs) || Evaluate(expression.Rhs);
        case TagType.Not:
          return !Evaluate(expression.Rhs);
        case TagType.Identifier:
          //Expression to see if tag exists
          return Tester.HasTag(expression.Identifier);
        case TagType.Regex:
          //Expression to see if tag exists
          return Tester.HasTag(expression.RegularExpression);
        case TagType.Anything:
          return true;
        case TagType.Nothing:
          return false;
        case TagType.Default:
          // With no default expression supplied, a Default node counts as true.
          if (defaultExpression == null)
            return true;
          return Evaluate(defaultExpression);
        default:
          throw new Exception("Bad enum detected for tag expression type");
      }
    }
  }
}
