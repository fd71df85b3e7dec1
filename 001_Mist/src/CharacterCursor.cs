/*
 * Keeps one of several cursor doodads visible and places it at the input's world position on each
 * space update. The cursors are children of one shared parent. CharacterCursors sits on that
 * parent: callers set InputWorldPosition and ActiveCursor, and its update hides every other child
 * cursor, then shows the active one and snaps it according to its SnapMode. CharacterCursor sits
 * on each child; it holds the snap mode and lock flag, finds an optional SnapCursor child, and
 * turns its world position into pixel-grid coordinates and block sizes.
 */
using System;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// Multiple cursors can exist. This is the general component.
    /// </summary>
    public class CharacterCursors : DoodadComponent
    {
        CharacterCursor ActiveCursorInternal;
        /// <summary>
        /// Setting a different cursor runs the update at once, with a null event, so the change
        /// shows without waiting a frame; setting the same cursor does nothing.
        /// </summary>
        public CharacterCursor ActiveCursor
        {
            get
            {
                return ActiveCursorInternal;
            }
            set
            {
                if (ActiveCursor == value) return;
                ActiveCursorInternal = value;
                OnSpaceUpdate(null);
            }
        }
        /// <summary>
        /// World-space input position read by every update; it is not cleared, so the last value is
        /// reused until a caller writes a new one.
        /// </summary>
        public Vector2 InputWorldPosition;

        public override void Initialize()
        {
            base.Initialize();
            ConnectTo(Space, Space.Events.Update, OnSpaceUpdate);
        }

        public CharacterCursor GetCursor(String name)
        {
            return Doodad.Children.FindChildByName(name).Get<CharacterCursor>();
        }

        /// <summary>
        /// The active cursor is cleared at the end of each pass, so a caller has to set
        /// ActiveCursor again for every update that should show it; the Locked early returns skip
        /// that reset and leave it active.
        /// </summary>
        void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            //First fix up cursor display
            foreach (Doodad child in Doodad.Children)
            {
                CharacterCursor cursor = child.Get<CharacterCursor>();
                if (cursor != null && cursor != ActiveCursor)
                {
                    cursor.Visible = false;
                }
            }
            CharacterCursor active = ActiveCursor;
            if (active != null)
            {
                active.Visible = true;
                Transform2D activeTransform = active.Doodad.Get<Transform2D>();
                Vector2 worldPos = InputWorldPosition;


                PixelGrid grid = Space.Get<PixelGrid>();
                if (active.SnapMode == CursorSnapMode.ToPixels)
                {
                    if (ActiveCursor.Locked) return;
                    // Centers the cursor on the grid cell under the input: with Scale 4 and input
                    // (13, 7), floor gives cell (3, 1), adding half gives (3.5, 1.5), and times 4
                    // is world (14, 6).
                    Vector2 pixelPos = new Vector2((float)Math.Floor(worldPos.X / grid.Scale) + 0.5f,
                        (float)Math.Floor(worldPos.Y / grid.Scale) + 0.5f);
                    pixelPos = pixelPos * grid.Scale;
                    activeTransform.WorldPosition = pixelPos;
                }
                else if (active.SnapMode == CursorSnapMode.ToCursorSizeAndPixels)
                {
                    // The cursor itself follows the raw input even when locked; only the snapped
                    // block below stays put.
                    activeTransform.WorldPosition = worldPos;
                    if (ActiveCursor.Locked) return;

                    Transform2D snapCursorTransform = active.SnapCursor.Get<Transform2D>();
                    IntVec2 dimensions = active.PixelDimensions;
                    // Rounds down to a block of the cursor's own size in grid pixels, then centers
                    // in it: Scale 2, input (37, 10) and dimensions (4, 4) give pixel (18, 5),
                    // block (4, 1), corner (16, 4), center (18, 6), world (36, 12).
                    Vector2 snappedPosition = new Vector2((float)Math.Floor(worldPos.X / grid.Scale), (float)Math.Floor(worldPos.Y / grid.Scale));
                    snappedPosition = new Vector2((float)Math.Floor(snappedPosition.X / dimensions.X), (float)Math.Floor(snappedPosition.Y / dimensions.Y));
                    snappedPosition *= dimensions.ToVector2();
                    snappedPosition += (dimensions / 2).ToVector2();
                    snappedPosition *= grid.Scale;
                    snapCursorTransform.WorldPosition = snappedPosition;
                }
                else
                {
                    if (ActiveCursor.Locked) return;
                    activeTransform.WorldPosition = worldPos;
                }
            }
            ActiveCursorInternal = null;
        }

    }

    public class CharacterCursor : DoodadComponent
    {
        [Property]
        public CursorSnapMode SnapMode;
        public Doodad SnapCursor;

        public bool Locked;

        public override void Initialize()
        {
            base.Initialize();

            // SnapCursor is looked up only here, so SnapMode must already hold its serialized
            // value when Initialize runs; in other modes it stays null.
            if(SnapMode == CursorSnapMode.ToCursorSizeAndPixels)
            {
                SnapCursor = Doodad.Children.FindChildByName("SnapCursor");
            }
        }

        public bool Visible
        {
            set
            {
                Owner.Get<Sprite>().Visible = value;
                if (SnapCursor != null)
                {
                    SnapCursor.Get<Sprite>().Visible = value;
                }
            }
        }

        public Doodad PrimaryDoodad
        {
            get
            {
                if(SnapCursor != null)
                {
                    return SnapCursor;
                }
                else
                {
                    return Doodad;
                }
            }
        }

        public IntVec2 PixelPosition
        {
            get
            {
                Doodad doodad = PrimaryDoodad;
                PixelGrid grid = Space.Get<PixelGrid>();
                Transform2D t = doodad.Get<Transform2D>();
                return new IntVec2((int)Math.Floor(t.WorldPosition.X / grid.Scale),
                    (int)Math.Floor(t.WorldPosition.Y / grid.Scale));
            }
        }

        public IntVec2 PixelPositionUpperLeft
        {
            get
            {
                // Matches the corner found during snapping: center (18, 6) with dimensions (4, 4)
                // gives (16, 4).
                return PixelPosition - PixelDimensions / 2;
            }
        }

        public IntVec2 PixelDimensions
        {
            get
            {
                Doodad doodad = PrimaryDoodad;
                PixelGrid grid = Space.Get<PixelGrid>();
                return ((doodad.Get<GraphicsArea>().Dimensions / grid.Scale)).ToIntVec2(); ;
            }
        }

        public Vector2 WorldPosition
        {
            get
            {
                return Owner.Get<Transform2D>().WorldPosition;
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("SnapMode", ref SnapMode, CursorSnapMode.None);
        }
    }
}
