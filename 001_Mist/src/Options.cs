/*
 * Holds the game's display and audio settings as indices into label arrays, and applies the
 * graphics settings to the device manager. Apply runs on initialize and whenever called again,
 * then saves the space so the choices persist. The first call can also override settings for
 * networking test or video recording runs. Volumes are turned into 0 to 1 scalars.
 */
using System;

namespace Mist
{
    public class Options : SpaceComponent
    {
        /// <summary>
        /// Each array gives the labels for one setting; the matching int field below is an index
        /// into it.
        /// </summary>
        public string[] ScreenOptions = { "Fullscreen", "Windowed" };
        public string[] VSyncOptions = { "Off", "On" };
        public string[] PixelDrawOptions = { "Normal", "1/2x","1/3x", "1/4x" };
        public string[] PixelUpdateOptions = { "1/4x", "1/3x", "1/2x", "Normal", "2x", "3x", "4x" };
        public string[] MusicVolumeOptions = { "Muted", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "Full" };
        public string[] SfxVolumeOptions = { "Muted", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "Full" };

        [Option]
        public int Screen;
        [Option]
        public int VSync;
        [Option]
        public int PixelDraw;
        [Option]
        public int PixelUpdate;
        /// <summary>
        /// Index of "Normal" in PixelUpdateOptions, and also the default for PixelUpdate.
        /// </summary>
        public const int PixelUpdateBase = 3;
        [Option]
        public int MusicVolume;
        [Option]
        public int SfxVolume;

        bool FirstApply = true;

        /// <summary>
        /// Goes through the OptionsLoader on the activity, which owns the space holding this
        /// component.
        /// </summary>
        public static Options GetOptions(Activity activity)
        {
            return activity.Get<OptionsLoader>().OptionsSpace.Get<Options>();
        }
        
        /// <summary>
        /// Index divided by 10: 10 ("Full") gives 1.0, 5 gives 0.5 and 0 ("Muted") gives 0.
        /// </summary>
        public float ComputedMusicVolume => (float)MusicVolume / 10;
        public float ComputedSfxVolume => (float)SfxVolume / 10;

        /// <summary>
        /// Tried in order for windowed mode; the first one strictly smaller than the display in
        /// both dimensions wins.
        /// </summary>
        public IntVec2[] PreferredResolutions =
        {
            new IntVec2(1600, 900),
            new IntVec2(1024, 576),
        };

        public override void Initialize()
        {
            base.Initialize();

            Apply();
        }

        public void Apply()
        {
            var deviceManager = Engine.Owner.DeviceManager;

            deviceManager.SynchronizeWithVerticalRetrace = Convert.ToBoolean(VSync);
            var display = Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;

            // Fullscreen uses the display's current resolution, but the editor always gets a
            // window.
            if (Screen == 0 && !Engine.Owner.IsEditor)
            {
                deviceManager.IsFullScreen = true;
                deviceManager.PreferredBackBufferWidth = display.Width;
                deviceManager.PreferredBackBufferHeight = display.Height;
            }
            else
            {
                deviceManager.IsFullScreen = false;
                // Half the display size is the fallback when no preferred resolution fits.
                // Example: a 1920x1080 display picks 1600x900, 1280x720 picks 1024x576, and
                // 1024x768 gets 512x384 because 1024 is not below 1024.
                deviceManager.PreferredBackBufferWidth = display.Width / 2;
                deviceManager.PreferredBackBufferHeight = display.Height / 2;
                for (int i =0; i < PreferredResolutions.Length; ++i)
                {
                    var res = PreferredResolutions[i];
                    if (res.X < display.Width && res.Y < display.Height)
                    {
                        deviceManager.PreferredBackBufferWidth = res.X;
                        deviceManager.PreferredBackBufferHeight = res.Y;
                        break;
                    }
                }
            }

            // The overrides apply only on the first call; since Save follows, the forced Screen
            // and MusicVolume values are stored too.
            if (FirstApply)
            {
                if (Engine.Owner.NetworkingTestMode)
                {
                    Screen = 1;
                    deviceManager.IsFullScreen = false;
                    deviceManager.PreferredBackBufferWidth = 640;
                    deviceManager.PreferredBackBufferHeight = 360;
                }
                else if (Engine.Owner.VideoRecordingMode)
                {
                    Screen = 1;
                    MusicVolume = 0;
                    deviceManager.IsFullScreen = false;
                    deviceManager.PreferredBackBufferWidth = 1600;
                    deviceManager.PreferredBackBufferHeight = 900;
                }
            }

            Engine.Owner.ApplyGraphicsChanges();

            // Persists the current values of this space.
            Space.Save();

            FirstApply = false;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("Screen", ref Screen, 0);
            serializer.Member("VSync", ref VSync, 0);
            serializer.Member("PixelDraw", ref PixelDraw, 0);
            serializer.Member("PixelUpdate", ref PixelUpdate, PixelUpdateBase);
            serializer.Member("MusicVolume", ref MusicVolume, 10);
            serializer.Member("SfxVolume", ref SfxVolume, 10);
        }
    }
}
