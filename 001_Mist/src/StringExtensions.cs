using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Mist
{
  //Various string helpers and utilities
  public static class StringExtensions
  {
    //Static extensions for string
    public static byte[] Zip(this string str)
    {
      var bytes = Encoding.UTF8.GetBytes(str);
      using (var msi = new MemoryStream(bytes))
      using (var mso = new MemoryStream())
      {
        // The GZipStream must be disposed before ToArray so its final block and footer are
        // written.
        using (var gs = new GZipStream(mso, CompressionMode.Compress))
          msi.CopyTo(gs);
        return mso.ToArray();
      }
    }

    //Static extensions for string
    public static string Unzip(this byte[] bytes)
    {
      using (var msi = new MemoryStream(bytes))
      using (var mso = new MemoryStream())
      {
        using (var gs = new GZipStream(msi, CompressionMode.Decompress))
          gs.CopyTo(mso);
        // Expects gzip data of UTF-8 text, as Zip produces.
        return Encoding.UTF8.GetString(mso.ToArray());
      }
    }

    /// <summary>
    /// A space goes only before a capital that follows a non-capital. "maxHP" gives "max HP" and
    /// "PlayerHealth" gives "Player Health".
    /// </summary>
    public static string AddSpacesToUpperCamelCase(this string input)
    {
      var sb = new StringBuilder(input.Length * 2);

      var lastSpace = true;
      for(int i = 0;i < input.Length;i++)
      {
        var c = input[i];

        //Add a space on UpperCase (if not already spaces)
        if(Char.IsUpper(c))
        {
          if(!lastSpace)
            sb.Append(" ");

          lastSpace = true;
        }
        else
          lastSpace = false;

        //Every character just gets added
        sb.Append(c);
      }

      return sb.ToString();
    }

    //Returns the index just past matchAgainst if it is found at index, otherwise index
    //"base".MatchSubString("as", 1) = 3
    //"good".MatchSubString("bas", 0) = 0
    public static int MatchSubString(this string str, string matchAgainst, int index)
    {
      var matchIndex = index;
      for (; matchIndex < str.Length; ++matchIndex)
      {
        var charIndex = matchIndex - index;
        if (charIndex >= matchAgainst.Length)
          break;

        if (str[matchIndex] != matchAgainst[charIndex])
          return index;
      }

      // An empty matchAgainst returns index. If str ends partway through matchAgainst, the result
      // is str.Length.
      return matchIndex;
    }

    //Splits a command line at whitespace into its arguments; a double-quoted part is one argument,
    //spaces and all, without its quotes
    public static IEnumerable<string> SplitCommandLine(this string commandLine)
    {
      var argument = new StringBuilder();
      var inArgument = false;
      var quoted = false;
      foreach (var c in commandLine)
      {
        if (!quoted && Char.IsWhiteSpace(c))
        {
          if (inArgument)
            yield return argument.ToString();
          argument.Clear();
          inArgument = false;
        }
        else
        {
          if (c == '"')
            quoted = !quoted;
          else
            argument.Append(c);
          inArgument = true;
        }
      }

      if (inArgument)
        yield return argument.ToString();
    }
  }
}
