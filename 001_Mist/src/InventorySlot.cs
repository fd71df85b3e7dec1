/*
 * Describes one inventory stack: the resource it holds, how many there are, and whether the stack
 * is infinite. Serialize persists all three fields, using the same defaults that Clear sets.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
    public class InventorySlot : ISerialized
    {
        public IHandle< Resource > WorldArchetype;
        public int                 StackCount;
        public bool                IsInfinite;

        /// <summary>
        /// Slots stack only when both have the same infinite flag and their WorldArchetype handles
        /// compare equal with ==, so finite and infinite stacks of the same item stay apart.
        /// </summary>
        public bool IsStackableWith ( InventorySlot otherSlot )
        {
            if ( this.IsInfinite != otherSlot.IsInfinite )
                return false;
            return ( this.WorldArchetype == otherSlot.WorldArchetype );
        }

        public void Clear ( )
        {
            this.WorldArchetype     = EngineAssets.DefaultDoodad;
            this.StackCount         = 0;
            this.IsInfinite         = false;
        }

        /// <summary>
        /// Clone and CopyTo copy field by field and assign the same WorldArchetype handle to the
        /// target.
        /// </summary>
        public InventorySlot Clone ( )
        {
            return new InventorySlot { WorldArchetype = WorldArchetype, StackCount = StackCount, IsInfinite = IsInfinite };
        }

        public void CopyTo ( InventorySlot slot )
        {
            slot.WorldArchetype     = this.WorldArchetype;
            slot.StackCount         = this.StackCount;
            slot.IsInfinite         = this.IsInfinite;
        }

        public void Serialize( SerialStream serializer )
        {
            serializer.Member< IHandle< Resource > > ( "WorldArchetype", ref this.WorldArchetype , EngineAssets.DefaultDoodad );
            serializer.Member< int                 > ( "StackCount"    , ref this.StackCount     , 0 );
            serializer.Member< bool                > ( "IsInfinite"    , ref this.IsInfinite      , false );
        }
    }
}
