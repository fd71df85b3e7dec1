/*
 * Provides a dock panel console. Pressing Enter echoes the typed line and raises OnInput. Write
 * and WriteLine append output on the form's dispatcher thread. The constructor can also redirect
 * Console.Out to the panel through TerminalWriter.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mist
{
  public class TerminalInput : EventArgs
  {
    public string Text;
  }

  public class Terminal : DockableWindow
  {
    TerminalForm Form;

    public event EventHandler<TerminalInput> OnInput;

    public Terminal(EditorDockManager editorDock, string name, bool captureConsoleOut = false) : base(editorDock, name)
    {
      Form = new TerminalForm();
      Content = Form;

      Form.InputText.KeyDown += InputText_KeyDown;
      if(captureConsoleOut)
      {
        // Console.SetOut is process-wide, so all console output in the program goes to this panel.
        Console.SetOut(new TerminalWriter(this));
      }
    }

    void InputText_KeyDown(object sender, KeyEventArgs e)
    {
      if(e.Key == Key.Return)
      {
        var line = Form.InputText.Text;

        // Echoing before raising OnInput makes any output from the handler appear after the
        // command.
        Form.ConsoleText.Text += line + "\n";

        if (OnInput != null)
          OnInput(this, new TerminalInput() { Text = line });

        Form.InputText.Text = string.Empty;
        // Marking the key handled stops Enter from being processed further by the text box.
        e.Handled = true;
      }
    }

    public void Write(object text)
    {
      // getting update issues between wpf and our frame loop. force it on the ui thread.
      Form.Dispatcher.Invoke(() =>
      {
        var scroll = Form.Scroll;
        // The view auto-scrolls only if it was already at the bottom. If the user has scrolled up,
        // their position is kept.
        bool updateScroll = scroll.VerticalOffset == scroll.ScrollableHeight;
        Form.ConsoleText.Text += text.ToString();
        if (updateScroll)
          scroll.ScrollToBottom();
      });
    }

    public void WriteLine(object text)
    {
      // The text goes through ToString first, so any object can be passed in.
      Write(text.ToString() + "\n");
    }

    public void WriteLine()
    {
      Write("\n");
    }
  }
}
