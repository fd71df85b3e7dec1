/*
 * Defines sprite-sheet animations as an ordered list of frames and steps a caller-owned
 * Display2DState through them. AnimationResource.Advance starts at state.AnimationFrame and lets
 * each frame use up state.Time. A finished frame moves AnimationFrame on and subtracts its
 * duration. A frame that outlasts the remaining time writes state.SpriteSheetFrame and ends the
 * walk. Running past the last frame emits an EndOfAnimation event and wraps to the first frame.
 * The texture, dimensions, source rectangle and attachment points all come from the referenced
 * sprite sheet, which reads the SpriteSheetFrame chosen here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Mist
{
    public class AnimationResource : DirectDataResource, IDisplay2DResource
    {
        [Property]
        public IHandle<SpriteSheetResource> SpriteSheet;

        [Property]
        private List<AnimationFrame> Frames;

        static AnimationResource()
        {
            // Runs once, in the static constructor, before any instance exists; it registers
            // List<AnimationFrame> with the Factory as a collection type named "FrameList".
            Factory.AddCollectionType<List<AnimationFrame>, AnimationFrame>("FrameList");
        }

        /// <summary>
        /// Example: frames are a SingleFrame (Time 0.1, Index 3) and a FrameRange (TimePerFrame
        /// 0.05, 4..6), with AnimationFrame 0 and Time 0.18. The single frame finishes, leaving
        /// AnimationFrame 1 and Time 0.08. The range then gives (int)(0.08/0.05) = 1, so
        /// SpriteSheetFrame becomes 5 and the walk stops. state.Time is the time spent inside the
        /// current frame.
        /// </summary>
        public void Advance(ref Display2DState state, List<DisplayEvent> eventsOut)
        {
            // An empty list resets both indices and returns, so the indexing below never runs on
            // an empty list.
            if (Frames.Count == 0)
            {
                state.SpriteSheetFrame = 0;
                state.AnimationFrame = 0;
                return;
            }

            // Ends when a frame reports Static, when the remaining time is exactly zero, or
            // through the zero-length case below.
            while (state.Time != 0)
            {
                // An index past the end means a full pass has completed.
                if (state.AnimationFrame >= Frames.Count)
                {
                    if (eventsOut != null)
                    {
                        eventsOut.Add(new DisplayEvent()
                        {
                            Name = DisplayEvent.EndOfAnimation,
                        });
                    }

                    state.AnimationFrame = 0;

                    // When the frames add up to no time, for example only AnimationEvent entries,
                    // no frame ever returns Static, so without this break the loop would emit
                    // events forever.
                    if (TotalTime <= 0)
                    {
                        break;
                    }
                }

                // A frame either consumes its duration and advances the index, or settles the
                // sprite frame and reports Static.
                if (Frames[state.AnimationFrame].Advance(ref state, eventsOut) == FrameResult.Static)
                {
                    break;
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            SpriteSheet = serializer.Property("SpriteSheet", SpriteSheet, GraphicsAssets.DefaultSpriteSheet);
            Frames = serializer.Property("Frames", Frames, new List<AnimationFrame>());
        }

        /// <summary>
        /// A value of -1 marks "not yet computed"; TotalTime fills it on first read.
        /// </summary>
        private float TotalTimeInternal = -1;


        public Texture2D Texture
        {
            get
            {
                return SpriteSheet.Value.Texture;
            }
        }

        public Vector2 Dimensions
        {
            get { return SpriteSheet.Value.Dimensions; }
        }

        public float TotalTime
        {
            get
            {
                // Sums every frame's TotalTime once and caches the result; event frames add 0.
                if (TotalTimeInternal < 0)
                {
                    TotalTimeInternal = 0;

                    foreach (var f in Frames)
                    {
                        TotalTimeInternal += f.TotalTime;
                    }
                }

                return TotalTimeInternal;
            }
        }

        public Rectangle GetSourceRect(ref Display2DState state)
        {
            return SpriteSheet.Value.GetSourceRect(ref state);
        }

        public Vector2? GetAttachmentPoint(ref Display2DState state, Color searchColor)
        {
            return SpriteSheet.Value.GetAttachmentPoint(ref state, searchColor);
        }
    }

    /// <summary>
    /// Describes a single frame of an animation. Animations
    /// are progressed every TIME. Example of a static
    /// frame is a "one frame" range or a single frame.
    /// Non-static frames are an "animated" frame range.
    /// </summary>
    public abstract class AnimationFrame : ISerialized
    {
        public abstract float TotalTime { get; }
        public abstract FrameResult Advance(ref Display2DState state, List<DisplayEvent> eventsOut);
        public abstract void Serialize(SerialStream serializer);
    }

    /// <summary>
    /// Allows to trigger DisplayEvents through a single frame in an
    /// animation. The time of this does not advance animations.
    /// </summary>
    public class AnimationEvent : AnimationFrame
    {
        [Property]
        public string Name;

        public override float TotalTime
        {
            get { return 0; }
        }

        /// <summary>
        /// Emits its named event and steps to the next frame without using any time, so it always
        /// reports Advanced.
        /// </summary>
        public override FrameResult Advance(ref Display2DState state, List<DisplayEvent> eventsOut)
        {
            if (eventsOut != null)
            {
                eventsOut.Add(new DisplayEvent()
                {
                    Name = Name,
                });
            }

            state.AnimationFrame++;
            return FrameResult.Advanced;
        }

        public override void Serialize(SerialStream serializer)
        {
            // The default name is "Event".
            serializer.Member("Name", ref Name, "Event");
        }
    }

    public class SingleFrame : AnimationFrame
    {
        public float Time;

        public int Index;

        public override float TotalTime
        {
            get { return Time; }
        }

        /// <summary>
        /// Once enough time has built up to cover the frame, it subtracts Time and moves on.
        /// Otherwise it shows Index and holds.
        /// </summary>
        public override FrameResult Advance(ref Display2DState state, List<DisplayEvent> eventsOut)
        {
            if (state.Time >= TotalTime)
            {
                state.AnimationFrame++;
                state.Time -= TotalTime;
                return FrameResult.Advanced;
            }
            else
            {
                state.SpriteSheetFrame = Index;
                return FrameResult.Static;
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            // The default duration is one 60 Hz tick.
            serializer.Member("Time", ref Time, 1.0f / 60.0f);
            serializer.Member("Index", ref Index, 0);
        }
    }

    public class FrameRange : AnimationFrame
    {
        public float TimePerFrame;

        public int StartIndex, EndIndex;

        public override float TotalTime
        {
            // The range is inclusive: StartIndex 4 and EndIndex 6 give 3 frames, so 3 ×
            // TimePerFrame.
            get { return TimePerFrame * (((EndIndex - StartIndex)) + 1); }
        }

        public override FrameResult Advance(ref Display2DState state, List<DisplayEvent> eventsOut)
        {
            if (state.Time >= TotalTime)
            {
                state.AnimationFrame++;
                state.Time -= TotalTime;
                return FrameResult.Advanced;
            }
            else
            {
                // Truncating picks the sub-frame. For example, Time 0.12 with TimePerFrame 0.05
                // gives offset 2, which is StartIndex + 2.
                var addedFrame = (int)(state.Time / TimePerFrame);
                state.SpriteSheetFrame = StartIndex + addedFrame;
                return FrameResult.Static;
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            serializer.Member("TimePerFrame", ref TimePerFrame, 1.0f / 60.0f);
            serializer.Member("StartIndex", ref StartIndex, 0);
            serializer.Member("EndIndex", ref EndIndex, 0);
        }
    }
}
