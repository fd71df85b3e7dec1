/*
 * Embeds a borderless, black, fill-docked WinForms form in the WPF Host and gives its native
 * handle to the VirtualWindow. Size changes of Host are copied into the window's target rectangle
 * and passed on through OnSizeChanged. Key presses on the form are raised again on Panel as WPF
 * events, first the preview event and then the main one. The main event is skipped if a preview
 * handler marks the event handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mist;

namespace Mist
{
  /// <summary>
  /// Interaction logic for ViewportForm.xaml
  /// </summary>
  public partial class ViewportForm : UserControl
  {
    public VirtualWindow Window;
    public System.Windows.Forms.Form WindowsForm;

    public ViewportForm(VirtualWindow window)
    {
      Window = window;
      InitializeComponent();
      // Called once, before the form exists and with null arguments, to give the window its
      // initial size; OnSizeChanged listeners then receive null event args.
      Host_SizeChanged(null, null);

      // Setup winforms
      System.Windows.Forms.Form form = new System.Windows.Forms.Form();
      WindowsForm = form;
      form.TopLevel = false;
      form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      form.Dock = System.Windows.Forms.DockStyle.Fill;
      form.BackColor = System.Drawing.Color.Black;

      Host.Child = form;
      Host.SizeChanged += new SizeChangedEventHandler(Host_SizeChanged);

      // The handle is read only after the form has been parented into Host and shown.
      form.Show();
      window.Handle = form.Handle;

      form.KeyDown += new System.Windows.Forms.KeyEventHandler(form_KeyDown);
      form.KeyUp += new System.Windows.Forms.KeyEventHandler(form_KeyUp);
    }

    void form_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      SendKeyEvents(Keyboard.PreviewKeyDownEvent, Keyboard.KeyDownEvent, (int)e.KeyCode);
    }

    void form_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      SendKeyEvents(Keyboard.PreviewKeyUpEvent, Keyboard.KeyUpEvent, (int)e.KeyCode);
    }

    void SendKeyEvents(System.Windows.RoutedEvent previewEvent, System.Windows.RoutedEvent routedEvent, int virtualKey)
    {
      System.Windows.Input.KeyEventArgs e = SendKeyEvent(previewEvent, virtualKey);
      if(e.Handled == false)
      {
        SendKeyEvent(routedEvent, virtualKey);
      }
    }

    System.Windows.Input.KeyEventArgs SendKeyEvent(System.Windows.RoutedEvent routedEvent, int virtualKey)
    {
      Key key = KeyInterop.KeyFromVirtualKey(virtualKey);
      DockPanel panel = Panel;
      // The WinForms key code is treated as a virtual-key value and converted to a WPF Key. The
      // event uses timestamp 0 and the panel's presentation source.
      System.Windows.Input.KeyEventArgs args = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(panel), 0, key);
      args.RoutedEvent = routedEvent;
      panel.RaiseEvent(args);
      return args;
    }

    void Host_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Window.TargetRectangle.Width = (int)Host.ActualWidth;
      Window.TargetRectangle.Height = (int)Host.ActualHeight;
      if (Window.OnSizeChanged != null)
        Window.OnSizeChanged(this, e);
    }
  }
}
