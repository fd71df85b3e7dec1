/*
 * Spreads power through conductive pixels. After each chunk update, a source flood-fills outward
 * through four-neighbour PixelPowerConductor pixels and marks each one powered for the current
 * frame. A conductor counts as powered only while its ConductionFrame equals the space's frame, so
 * power lapses as soon as a frame passes without it being reached. A visited pixel that powers no
 * new neighbour spawns sparks around itself.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    public class PixelPowerSource : PixelComponent
    {
        public override string GetInfo(HashSet<Type> handledTypes)
        {
            return "Provides power to circuits";
        }
        public override float GetPerformanceCost()
        {
            return 40.0f;
        }
        public override void Initialize()
        {
            base.Initialize();

            this.ConnectTo<ChunkEvent>(Chunk, PixelChunk.Events.PostUpdate, OnPostUpdate);
        }
        public override void Destroy()
        {
            base.Destroy();
        }
        void OnPostUpdate(ChunkEvent e)
        {
            var grid = this.Grid;

            // The fill is depth-first with an explicit stack. With the base ApplyPower, a
            // conductor is pushed only when it is first powered in a frame, so each is expanded at
            // most once and loops in a circuit terminate.
            var openList = new Stack<Pixel>();
            openList.Push(this.Pixel);
            while (openList.Count > 0)
            {
                var currentPixel = openList.Pop();

                // The source itself is never an end of circuit. Any other pixel is an end unless
                // it powers at least one new neighbour.
                bool isEndOfCircuit = (currentPixel.Get<PixelPowerSource>() == null);
                var location = currentPixel.Location.WorldPosition;
                // Shuffling the neighbour order on each visit changes which branch reaches shared
                // conductors first, and so where the circuit's ends and sparks fall.
                foreach (var neighborOffset in IntVec2.Cardinal4.Randomized())
                {
                    var neighborPosition = location + neighborOffset;
                    var neighborPixel = grid.GetPixelAtPosition(neighborPosition);
                    if (neighborPixel != null)
                    {
                        var conductor = neighborPixel.Get<PixelPowerConductor>();
                        if (conductor != null)
                        {
                            if (conductor.IsPowered == false)
                            {
                                var result = conductor.ApplyPower();
                                // A conductor that returns any other result is powered but not
                                // expanded. It still stops its feeder from being an end.
                                if (result == PowerResult.ContinueSpreading)
                                {
                                    openList.Push(conductor.Pixel);
                                }
                                isEndOfCircuit = false;
                            }
                        }
                    }
                }

                if (isEndOfCircuit)
                {
                    // Sparks are attempted in all eight surrounding cells with DoNotOverwrite.
                    foreach (var neighborOffset in IntVec2.Cardinal8)
                    {
                        grid.AttemptCreatePixelAtPosition(Loaded.Game_PixelTypes_Spark, location + neighborOffset, PixelCreateMode.DoNotOverwrite);
                    }
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
        }
    }
    public class PixelPowerConductor : PixelComponent
    {
        /// <summary>
        /// The space frame on which this pixel was last powered.
        /// </summary>
        public int ConductionFrame = 0;
        public bool IsPowered
        {
            get
            {
                return ConductionFrame == Space.Frame;
            }
        }
        /// <summary>
        /// Subclasses may override this. The base marks the current frame and always asks for
        /// spreading to continue.
        /// </summary>
        public virtual PowerResult ApplyPower()
        {
            ConductionFrame = Space.Frame;
            return PowerResult.ContinueSpreading;
        }
    }
}
