/*
 * Draws one frame of a 2D display resource scaled to the graphics area, with an optional offset,
 * flipping and a post color multiplied into the base color. When AnimateFrames is set, each space
 * update advances the display state and forwards collected animation events to listeners. It also
 * moves named child doodads to attachment points found in the current frame. Draw calls
 * ResetFrames when the source differs from the last drawn one. WaitForAnimationEvent lets a caller
 * wait until a sprite sends an animation event with a given name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist {
    [ComponentDetails(Category="Graphics")]
    [Interface(typeof(StandardGraphic))]
    public class Sprite : StandardGraphic {

        public static class Events {
            /// <summary>
            /// Raised on the sprite once for each animation event reported by its display source.
            /// </summary>
            public static readonly Event<DisplayEvent> AnimationEvent = new Event<DisplayEvent>(false);
        }

        private IHandle<IDisplay2DResource> LastSource;   // Used for flip detection
        private IHandle<IDisplay2DResource> SourceInternal;

        [Property]
        public IHandle<IDisplay2DResource> Source {
            get {
                return SourceInternal;
            }
            set {
                if (SourceInternal != value) {
                    SourceInternal = value;
                }
            }
        }

        [Property]
        public SpriteEffects Options;

        [Property]
        public Vector2 Offset;

        [Property]
        public int CurrentFrame {
            get {
                return DisplayState.SpriteSheetFrame;
            }
            set {
                // With LastSource equal to Source, the next Draw skips its reset branch, so the
                // frame set here is not cleared by ResetFrames.
                LastSource = Source; // Force update
                DisplayState.SpriteSheetFrame = value;
            }
        }

        // State
        public Display2DState DisplayState;

        [Property]
        public bool AnimateFrames;

        [Property]
        public float AnimationSpeedModifier = 1f;

        [Property]
        public List<AttachmentPoint> AttachmentPoints;

        [Property]
        public Color PostColor;

        public override void Initialize() {
            base.Initialize();

            ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate);
        }

        /// <summary>
        /// Filled through the display source's Advance and emptied by ProcessEvents after every
        /// event is sent, so no event is sent twice.
        /// </summary>
        List<DisplayEvent> AnimationEvents = new List<DisplayEvent>();

        private void ProcessEvents() {
            if (AnimationEvents.Count == 0)
                return;

            foreach (var animEvent in AnimationEvents) {
                SendEvent(this, Events.AnimationEvent, animEvent);
            }
            AnimationEvents.Clear();
        }

        /// <summary>
        /// Returns the position of the first attachment point whose name matches. It returns null
        /// when no name matches or the source finds no point for that point's color.
        /// </summary>
        public Vector2? GetAttachmentWorldPosition(string name) {
            foreach (var attachmentPoint in AttachmentPoints) {
                if (attachmentPoint.Name == name) {
                    return GetAttachmentWorldPosition(attachmentPoint);
                }
            }

            return null;
        }

        private Vector2? GetAttachmentWorldPosition(AttachmentPoint attachmentPoint) {
            // The source result is treated as a fraction of the image. For example, (0.75, 0.25)
            // in a 100 by 40 area becomes (0.25, -0.25) when centred, (0.25, 0.25) after the flip
            // and (25, 10) when scaled. It then gets both offsets, the flips, the world rotation
            // and the world position.
            var result = Source.Value.GetAttachmentPoint(ref DisplayState, attachmentPoint.SearchForColor);
            if (result.HasValue == false) {
                return null;
            }

            var position = result.Value;

            // Center around origin, flip Y
            position -= new Vector2(0.5f, 0.5f);
            position.Y = -position.Y;

            // Scale to the display
            position *= Area.Handle.Dimensions;

            position += Offset + attachmentPoint.Offset;

            // Flips mirror the point about the sprite centre, including both offsets added above.
            if (Options.HasFlag(SpriteEffects.FlipHorizontally)) {
                position.X = -position.X;
            }
            if (Options.HasFlag(SpriteEffects.FlipVertically)) {
                position.Y = -position.Y;
            }

            // Rotate by world rotation
            var transform = Transform.Handle;
            return transform.WorldPosition + Vector2.Transform(position, Matrix.CreateRotationZ(transform.WorldRotationRadians));
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e) {
            if (Source == null)
                return;

            if (AnimateFrames) {
                // Elapsed time is scaled by AnimationSpeedModifier: 0.016 seconds at modifier 2
                // advances the state by 0.032.
                DisplayState.Time += (e.ScaledFrameTime * AnimationSpeedModifier);

                Source.Value.Advance(ref DisplayState, AnimationEvents);

                ProcessEvents();

                // Move attachment points to their corresponding named child doodad
                var children = Doodad.Children;

                var transform = Transform.Handle;

                // A point moves a child only when AffectChildDoodad is set, the current frame
                // yields a position, a child of the same name exists and that child has a
                // Transform2D; all other points are skipped. This runs only while AnimateFrames is
                // on.
                foreach (var attachmentPoint in AttachmentPoints) {
                    if (attachmentPoint.AffectChildDoodad == false) {
                        continue;
                    }

                    var optionalPosition = GetAttachmentWorldPosition(attachmentPoint);
                    if (optionalPosition.HasValue == false) {
                        continue;
                    }

                    var attachedDoodad = children.FindChildByName(attachmentPoint.Name);
                    if (attachedDoodad == null) {
                        continue;
                    }

                    var attachedTransform = attachedDoodad.Get<Transform2D>();
                    if (attachedTransform == null) {
                        continue;
                    }

                    attachedTransform.WorldPosition = optionalPosition.Value;
                }
            }
        }

        public void SizeToSource() {
            SizeToSource(Vector2.One);
        }

        public void SizeToSource(float scale) {
            SizeToSource(new Vector2(scale));
        }

        /// <summary>
        /// Sets the area to the source dimensions times the scale per axis, so 32 by 16 with scale
        /// 2 gives 64 by 32. Nothing changes while the source or its value is null.
        /// </summary>
        public void SizeToSource(Vector2 scale) {
            var area = Area.Handle;
            if (SourceInternal == null || SourceInternal.Value == null)
                return;

            area.Dimensions = (SourceInternal.Value.Dimensions * scale);
        }

        public override void Draw(ref DrawInfo info) {
            if (Source == null) {
                return;
            }

            // A changed source restarts the display state from its reset values before drawing.
            if (LastSource != Source) {
                ResetFrames();
                LastSource = Source;

                // Hack to detect animation events
                // when switching between Display2DResources
                DisplayState.Time += 0.00001f;
                Source.Value.Advance(ref DisplayState, AnimationEvents);
                // Events found by the small time nudge are sent right away, before this frame is
                // drawn.
                ProcessEvents();
            }

            var sourceRect = Source.Value.GetSourceRect(ref DisplayState);
            var imageDims = Source.Value.Dimensions;
            var origin = imageDims / 2;

            var scale = Area.Handle.Dimensions;
            scale /= imageDims;
            scale.Y = -scale.Y;

            // Get world XY position
            var transform = Transform.Handle;
            var position = transform.WorldPosition;

            // The offset is mirrored by the flip flags and rotated by the world rotation, so it
            // stays fixed relative to the sprite.
            var offset = Offset;
            {
                if (Options.HasFlag(SpriteEffects.FlipHorizontally)) {
                    offset.X = -offset.X;
                }
                if (Options.HasFlag(SpriteEffects.FlipVertically)) {
                    offset.Y = -offset.Y;
                }
            }

            var rotation = Matrix.CreateRotationZ(transform.WorldRotationRadians);
            position += Vector2.TransformNormal(offset, rotation);

            position = MathEx.OptionalSnapToIntegers(position, info.SnapToPixels);
            origin = MathEx.OptionalSnapToIntegers(origin, info.SnapToPixels);

            // The tint is the component-wise product of Color and PostColor, passed through
            // info.GetColor. For example, (1, 0.5, 1, 1) times (0.5, 1, 1, 1) gives (0.5, 0.5, 1,
            // 1).
            info.Batch.Draw(
                Source.Value.Texture,
                position,
                sourceRect,
                info.GetColor(new Color(Color.ToVector4() * PostColor.ToVector4())),
                Transform.Handle.WorldRotationRadians,
                origin,
                scale,
                Options,
                LayerDepth);
        }

        public override void Serialize(SerialStream serializer) {
            base.Serialize(serializer);

            serializer.Member(nameof(Source), ref SourceInternal, GraphicsAssets.DefaultTexture2D);
            serializer.Member(nameof(Options), ref Options, SpriteEffects.None);
            serializer.Member(nameof(Offset), ref Offset, Vector2.Zero);
            serializer.Member(nameof(DisplayState.SpriteSheetFrame), ref DisplayState.SpriteSheetFrame, 0);
            serializer.Member(nameof(AnimateFrames), ref AnimateFrames, true);
            serializer.Member(nameof(AnimationSpeedModifier), ref AnimationSpeedModifier, 1);
            // Defaults to an empty list when no attachment points are stored.
            serializer.Member(nameof(AttachmentPoints), ref AttachmentPoints, new List<AttachmentPoint>());
            serializer.Member(nameof(PostColor), ref PostColor, Color.White);

            // Debug purposes
            serializer.Member(nameof(DisplayState.AnimationFrame), ref DisplayState.AnimationFrame, 0);
            // The display time is stored under the key FrameTime rather than its field name.
            serializer.Member("FrameTime", ref DisplayState.Time, 0f);
        }

        public void ResetFrames() {
            // Draw calls this whenever the source changes.
            DisplayState.Reset();
        }

        public override void DebugDraw() {
            base.DebugDraw();

            var drawer = Space.Get<GraphicsContainer>().DebugDrawer;

            var area = Area.Handle;
            var transform = Transform.Handle;
            // The area's four world corners are lifted to the transform's Z and joined in red:
            // right top, right bottom, left bottom, left top and back.
            var rightTop = new Vector3(area.WorldRightTop, transform.ZValue);
            var rightBottom = new Vector3(area.WorldRightBottom, transform.ZValue);
            var leftBottom = new Vector3(area.WorldLeftBottom, transform.ZValue);
            var leftTop = new Vector3(area.WorldLeftTop, transform.ZValue);

            drawer.DrawLineSegment(rightTop, rightBottom, Microsoft.Xna.Framework.Color.Red, 0);
            drawer.DrawLineSegment(rightBottom, leftBottom, Microsoft.Xna.Framework.Color.Red, 0);
            drawer.DrawLineSegment(leftBottom, leftTop, Microsoft.Xna.Framework.Color.Red, 0);
            drawer.DrawLineSegment(leftTop, rightTop, Microsoft.Xna.Framework.Color.Red, 0);
        }

    }

    public class WaitForAnimationEvent : WaitForEvent<DisplayEvent> {

        private string Name;

        public WaitForAnimationEvent(Doodad receiveFrom, string customEvent) :
            base(receiveFrom.EventManager, Sprite.Events.AnimationEvent) 
        {
            this.Name = customEvent;
            this.Condition = EventCondition;
        }

        /// <summary>
        /// Accepts only events whose name equals customEvent by ordinal, case-sensitive string
        /// comparison; this condition rejects all others.
        /// </summary>
        private bool EventCondition(DisplayEvent e) {
            return Name == e.Name;
        }
    }
}
