/*
 * Base contract for undoable actions, plus the per-cell record a PaintUndo stores.
 */
namespace Mist
{
    public abstract class Undo
    {
        public abstract void ExecuteUndo();
        public abstract void ExecuteRedo();
    }

    public class PixelUndoInfo
    {
        public IntVec2 Position;
        /// <summary>
        /// Null when the change only erased; Destroyed is null when the cell was empty.
        /// </summary>
        public IHandle<CloneableResource<Pixel>> Created;
        public IHandle<CloneableResource<Pixel>> Destroyed;
    }
}
