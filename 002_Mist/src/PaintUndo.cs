/*
 * Undoes and redoes a paint or erase stroke from its list of per-cell PixelUndoInfo entries, on
 * the grid captured when the stroke began.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mist
{
    public class PaintUndo : Undo
    {
        public PixelGrid Grid;
        public List<PixelUndoInfo> PixelInfos = new List<PixelUndoInfo>();

        public override string ToString()
        {
            // The label comes from the first entry alone: a created type gives "Painted N name
            // pixels", and a destroy-only entry gives "Erased N pixels".
            if (PixelInfos.Count == 0)
            {
                return "Painted nothing";
            }

            var aPixelInfo = PixelInfos[0];
            if (aPixelInfo.Created != null)
            {
                return "Painted " + PixelInfos.Count + " " + aPixelInfo.Created.Value.Identifier.FriendlyName + " pixels";
            }
            else if (aPixelInfo.Destroyed != null)
            {
                return "Erased " + PixelInfos.Count + " pixels";
            }
            else
            {
                return base.ToString();
            }
        }

        public override void ExecuteUndo()
        {
            var grid = Grid;
            // Reverse order matters when a cell appears more than once in a stroke. With
            // Overwrite, painting T on an empty cell twice records (T, null) then (T, T). Undoing
            // newest first restores T and then empties the cell, while forward order would leave T
            // behind.
            foreach (var info in PixelInfos.Reverse<PixelUndoInfo>())
            {
                if (info.Created != null)
                {
                    grid.DestroyPixelAtPosition(info.Position);
                }
                if (info.Destroyed != null)
                {
                    grid.AttemptCreatePixelAtPosition(info.Destroyed, info.Position, PixelCreateMode.AlwaysOverwrite);
                }
            }
        }

        public override void ExecuteRedo()
        {
            var grid = Grid;
            // Redo replays entries in recording order, destroying before creating, so each entry
            // ends with its Created type in place.
            foreach (var info in PixelInfos)
            {
                if (info.Destroyed != null)
                {
                    grid.DestroyPixelAtPosition(info.Position);
                }
                if (info.Created != null)
                {
                    grid.AttemptCreatePixelAtPosition(info.Created, info.Position, PixelCreateMode.AlwaysOverwrite);
                }
            }
        }
    }
}
