/*
 * Holds an ordered list of item slots and a selected index that may run past either end;
 * ModdedIndex and GetSlotByModdedIndexOrNull wrap it into range with a positive modulo. AddItem
 * tops up the first slot that stacks with the incoming item, or else appends a new slot. Stacks
 * are capped at the item meta's MaxItemsInInventory, and AddItem returns the amount that did not
 * fit. IsUsingHeldItem is set from outside and decides whether appending a slot moves the
 * selection onto it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class Inventory : DoodadComponent
    {
        #region Fields

        /// <summary>
        /// Not bounded: input code adds to it and subtracts from it freely, and readers wrap it, so
        /// only its value modulo Slots.Count matters.
        /// </summary>
        public int SelectedIndex;
        public bool IsUsingHeldItem;
        public List<InventorySlot> Slots = new List<InventorySlot>();

        #endregion

        #region Constructors

        static Inventory ( )
        {
            // Registers the slot list type with Factory under a collection name once, before any
            // instance is used.
            Factory.AddCollectionType< List< InventorySlot >, InventorySlot >("InventorySlots");
        }
        #endregion

        public int ModdedIndex
        {
            get
            {
                int slotCount = Slots.Count;

                if ( slotCount == 0 )
                    return 0;
                // C# % keeps the sign of the dividend, so the extra add and modulo fix negatives:
                // SelectedIndex -1 with 3 slots gives (-1 + 3) % 3 = 2.
                return ( SelectedIndex % slotCount + slotCount ) % slotCount;
            }
        }

        #region Overridden

        public override void Initialize ( )
        {
            base.Initialize( );
        }
        public InventorySlot SelectedItemOrNull => GetSlotByModdedIndexOrNull( this.SelectedIndex );

        public InventorySlot GetSlotByModdedIndexOrNull ( int index )
        {
            int slotCount = this.Slots.Count;

            if ( this.Slots.Count == 0 )
                return null;
            index = ( index % slotCount + slotCount ) % slotCount;
            return this.Slots[ index ];
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the amount left over that did not fit, or 0 when everything was stored.
        /// </summary>
        public int AddItem( IHandle< Resource > itemResource, int originalAmount, bool isInfinite )
        {
            if ( itemResource == null )
                return originalAmount;

            ItemMeta itemMeta = itemResource.Value.Meta.Get< ItemMeta >( );
            List< InventorySlot > slots = this.Slots;

            // An amount of -1 means use a default: 1 for an infinite item, or else the meta's
            // DefaultStackSize.
            if ( originalAmount == -1 )
            {
                if ( isInfinite == true )
                    originalAmount = 1;
                else if ( itemMeta != null )
                    originalAmount = itemMeta.DefaultStackSize;
            }
            if ( originalAmount == 0 )
                return 0;
            if ( itemMeta == null )
            {
                DebugEx.DoNotify( "Inventory", "Attempted to add an item to the inventory which had no ItemMeta", NotifyMode.ShowToUsers );
                return originalAmount;
            }
            
            InventorySlot soughtSlot =
                new InventorySlot
                   {
                      WorldArchetype  = itemResource,
                      IsInfinite      = isInfinite,
                      StackCount      = originalAmount
                   };

#region Attempt to find a stackable slot.

            // Only the first stackable slot is tried; if it is already full, the whole amount is
            // returned without checking later slots.
            for ( int i = 0; i < slots.Count; i++ )
            {
                InventorySlot slot = slots[ i ];

                if ( slot.IsStackableWith( soughtSlot ) == true )
                {
                    this.SelectedIndex = i;
                    int previousStackCount  = slot.StackCount;

                    if ( previousStackCount >= itemMeta.MaxItemsInInventory )
                        return originalAmount;

                    // Example: with a cap of 10, a stack of 7, and 5 being added, 3 fit, the stack
                    // becomes 10, and 2 is returned.
                    int overCapAmount = ( itemMeta.MaxItemsInInventory - previousStackCount );
                    int subOverCapAmount = originalAmount;

                    if ( subOverCapAmount > overCapAmount )
                        subOverCapAmount = overCapAmount;

                    int remainder = ( originalAmount - subOverCapAmount );
                    
                    // An infinite slot keeps its count, yet the same remainder is returned.
                    if ( !slot.IsInfinite )
                        slot.StackCount += subOverCapAmount;
                    return remainder;
                }
            }
#endregion

            // Pins the wrapped selection before the list grows, so a negative or large index keeps
            // pointing at the same slot after the append.
            this.SelectedIndex = this.ModdedIndex;

            slots.Add( soughtSlot );
            if ( this.IsUsingHeldItem == false )
                this.SelectedIndex = ( this.Slots.Count - 1 );
            // Example: appending 15 with a cap of 10 stores 10 and returns 5.
            if ( soughtSlot.StackCount > itemMeta.MaxItemsInInventory )
            {
                int returnRemainder = ( soughtSlot.StackCount - itemMeta.MaxItemsInInventory );

                soughtSlot.StackCount = itemMeta.MaxItemsInInventory;
                return returnRemainder;
            }
            return 0;
        }

        #endregion

        #region Events

        public override void Serialize( SerialStream serializer )
        {
            base.Serialize( serializer );

            serializer.Member< List< InventorySlot > >( "Slots"      , ref this.Slots      , new List< InventorySlot > () );
            
            serializer.Member< int                   >( "SelectedIndex", ref this.SelectedIndex, 0 );
        }

        #endregion
    }
}
