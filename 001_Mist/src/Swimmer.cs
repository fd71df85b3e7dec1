using System.Linq;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// Attach to a doodad to be affected by fluids.
    /// </summary>
    public class Swimmer : DoodadComponent
    {
        /// <summary>
        /// The number of overlapped pixels from a fluid required
        /// to begin "swimming".
        /// </summary>
        [Property]
        public int FluidPixelThreshhold;

        /// <summary>
        /// This is compared strictly: with a threshold of 80, swimming starts at 81 overlapped
        /// fluid pixels.
        /// </summary>
        internal int FluidPixelCount;

        public bool Swimming
        {
            get
            {
                return FluidPixelCount > FluidPixelThreshhold;
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("FluidPixelThreshhold", ref FluidPixelThreshhold, 80);
        }

        /// <summary>
        /// A value of -1 means no frame has been recorded yet.
        /// </summary>
        internal int LastFrameId = -1;
    }
}
