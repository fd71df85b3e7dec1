using System.IO;
using System.Text;

namespace Mist
{
  /// <summary>
  /// Sends Console output to a Terminal window.
  /// </summary>
  public class TerminalWriter : TextWriter
  {
    Terminal Terminal;

    public TerminalWriter(Terminal terminal)
    {
      Terminal = terminal;
    }

    public override Encoding Encoding { get { return Encoding.UTF8; } }

    public override void Write(char value)
    {
      Terminal.Write(value);
    }

    public override void Write(string value)
    {
      Terminal.Write(value);
    }
  }
}
