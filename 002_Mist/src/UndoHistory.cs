/*
 * Docks a window listing an undo queue; the queue's Undos collection is bound directly to the
 * form's list, without copying it.
 */
using System.Collections.Generic;
using Mist;

namespace Mist
{
  public class UndoHistory : DockableWindow
  {
    UndoHistoryForm Form;
    UndoQueue Queue;

    public UndoHistory(EditorDockManager editorDock, string name, UndoQueue queue)
      : base(editorDock, name)
    {
      Queue = queue;
      Form = new UndoHistoryForm();

      Content = Form;
      Form.List.ItemsSource = queue.Undos;
    }
  }
}
