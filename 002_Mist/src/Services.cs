using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Threading;
using Mist;
using Mist.PropertyGrid;

namespace Mist
{
  /// <summary>
  /// Delegate types shared across the editor.
  /// </summary>
  public delegate void MessageFn(string message);

  public delegate void CommandFn();
  public delegate void CommandArgumentFn<T>(T obj);
}
