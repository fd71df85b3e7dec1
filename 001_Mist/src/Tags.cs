using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
  // Unity's tag system - we want ours own! Can store any string
  // we want on any object. Usually used to fetch objects by tag,
  // or group objects by tag.
  public class Tags : HashSet<string>, ITagTester
  {
    public Tags() { }
    public Tags(IEnumerable<string> tags) : base(tags) { }

    static char[] SplitChars = new char[] { ' ', ',' };

    static Tags()
    {
      Factory.AddCollectionType<Tags, string>("Tags");
      // From a string, "a, b c" gives {a, b, c} with empty pieces dropped. Converting to a string
      // always throws.
      Factory.AddPrimitiveType(new Primitive<Tags>()
      {
        AllowCaching = true,
        ConvertToString = (val) =>
        {
          //Currently this isn't possible!
          throw new Exception("Attempting to serialize a HashSet<String> as if it were a primitive!");
        },
        ConvertFromString = (value, defaultValue, context) =>
        {
          //We do, however, allow fallback from string for easier simple testing
          return new Tags(value.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries));
        }
      });
    }

    /// <summary>
    /// True if any tag matches. IsMatch is unanchored, so `foo` also matches "seafood"; use ^ and $
    /// for whole tags.
    /// </summary>
    public bool HasTag(System.Text.RegularExpressions.Regex regex)
    {
      foreach (var tag in this)
        if (regex.IsMatch(tag))
          return true;

      return false;
    }

    /// <summary>
    /// Exact, case-sensitive match with the default string comparer.
    /// </summary>
    public bool HasTag(string tag)
    {
      return this.Contains(tag);
    }
  }
}
