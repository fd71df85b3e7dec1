using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mist
{
  public static class ScreenCapture
  {
    /// <summary>
    /// Draws the window's form into a bitmap. A handle that names no form of this process (such
    /// as zero) throws, and the crash report leaves the screenshot out.
    /// </summary>
    public static Image CaptureWindow(IntPtr handle)
    {
      var control = Control.FromHandle(handle);
      var bitmap = new Bitmap(control.Width, control.Height);
      control.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, control.Width, control.Height));
      return bitmap;
    }
  }
}
