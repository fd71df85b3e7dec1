/*
 * Exposes the Windows Forms clipboard as text; assigning null or empty clears it instead of
 * storing text.
 */
namespace Mist
{
  public class Clipboard
  {
    public static string Text
    {
      get
      {
        return System.Windows.Forms.Clipboard.GetText();
      }

      set
      {
        if(string.IsNullOrEmpty(value))
          System.Windows.Forms.Clipboard.Clear();
        else
          System.Windows.Forms.Clipboard.SetText(value);
      }
    }
  }
}
