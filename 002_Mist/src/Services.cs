/*
 * Declares MessageFn, a callback that receives one text message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Threading;
using Mist;

namespace Mist
{
  public delegate void MessageFn(string message);
}
