/*
 * Keeps two stacks of Undo actions. Add pushes a new action and clears the redo history. Undo pops
 * the newest action, runs its ExecuteUndo and pushes it onto Redos, and Redo does the reverse.
 * Undo and Redo do nothing when their stack is empty.
 */
using System.Collections.ObjectModel;

namespace Mist
{
    public class UndoQueue
    {
        public ObservableCollection<Undo> Undos = new ObservableCollection<Undo>();
        public ObservableCollection<Undo> Redos = new ObservableCollection<Undo>();

        public void Clear()
        {
            Undos.Clear();
            Redos.Clear();
        }

        public void Add(Undo undo)
        {
            Undos.Add(undo);
            // A new action discards anything that could still be redone.
            Redos.Clear();
        }

        public void Undo()
        {
            int amt = Undos.Count;
            if (amt > 0)
            {
                int index = amt - 1;
                var undo = Undos[index];
                Undos.RemoveAt(index);
                undo.ExecuteUndo();
                Redos.Add(undo);
            }
        }

        public void Redo()
        {
            int amt = Redos.Count;
            if (amt > 0)
            {
                int index = amt - 1;
                var redo = Redos[index];
                Redos.RemoveAt(index);
                redo.ExecuteRedo();
                Undos.Add(redo);
            }
        }
    }
}
