/*
 * A sound cue resource extended with tuning values for pixel-driven sound events; this class only
 * stores and serializes them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    public class PixelSoundEventResource : SoundCueResource
    {
        [Property]
        public int MinPixels;
        [Property]
        public int MaxPixels;
        [Property]
        public float TimeBetweenPlays;
        [Property]
        public float PixelLossPerSecond;
        [Property]
        public float SoundPositionSmoothing;
        [Property]
        public float SoundVolumeSmoothing;

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            // Each value is read or written by name with a default: 1 and 10 for the pixel bounds,
            // 0.5 between plays, a loss of 1 per second and 0.2 for both smoothing values.
            MinPixels = serializer.Property("MinPixels", MinPixels, 1);
            MaxPixels = serializer.Property("MaxPixels", MaxPixels, 10);
            TimeBetweenPlays = serializer.Property("TimeBetweenPlays", TimeBetweenPlays, 0.5f);
            PixelLossPerSecond = serializer.Property("PixelLossPerSecond", PixelLossPerSecond, 1f);
            SoundPositionSmoothing = serializer.Property("SoundPositionSmoothing", SoundPositionSmoothing, 0.2f);
            SoundVolumeSmoothing = serializer.Property("SoundVolumeSmoothing", SoundVolumeSmoothing, 0.2f);
        }
    }
}
