/*
 * Shows a fixed, always-on-top window with a prefilled prompt in a text box. Clicking the button
 * raises OnUserMessage with the typed text and then hides and closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mist
{
  public partial class CrashDialog : Form
  {
    private const string InitialText = "We just crashed (totally our fault).\r\nTell us how it happened :D";

    public event MessageFn OnUserMessage;

    public CrashDialog()
    {
      Application.EnableVisualStyles();
      InitializeComponent();
    }

    private void CrashDialog_Load(object sender, EventArgs e)
    {
      UserMessage.Text = InitialText;
    }

    private void UserMessage_TextChanged(object sender, EventArgs e)
    {
      UserMessage.ForeColor = SystemColors.WindowText;
    }

    private void SendMessage_Click(object sender, EventArgs e)
    {
      // The untouched prompt counts as no message, so the event fires only when the text differs
      // from InitialText.
      if (OnUserMessage != null && UserMessage.Text != InitialText)
        OnUserMessage(UserMessage.Text);

      Visible = false;
      Close();
    }
  }
}
