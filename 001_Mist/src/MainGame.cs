/*
 * Runs the top-level game flow: choosing and loading the starting level, swapping level spaces,
 * and layering pause-menu, message-box and level-transition spaces over them. LoadLevel is the
 * usual path: it resolves display text, disables clicking, flags TransitioningLevel and creates a
 * transition. Once the screen is black, that transition's callback calls LoadLevelInstant to
 * destroy the old level and pause menu and build the new one. The pause menu is refused on the
 * menu level and during transitions. Demo builds restrict levels and pixel types to fixed lists
 * and swap other levels for the demo level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO;

namespace Mist
{
    public class MainGame : ActivityComponent
    {
        public static class Events
        {
            /// <summary>
            /// Sent on the activity after each level instance is created. It carries the handle
            /// actually loaded, which may be the demo level rather than the one requested.
            /// </summary>
            public static readonly Event<SimpleEvent<IHandle<CloneableResource<Space>>>> LevelLoaded = new Event<SimpleEvent<IHandle<CloneableResource<Space>>>>(false);
        }

        #region Assets
        [Property]
        public IHandle<CloneableResource<Space>> MenuSpace;
        [Property]
        public IHandle<CloneableResource<Space>> PauseMenuSpace;
        [Property]
        public IHandle<CloneableResource<Space>> MessageBoxSpace;
        [Property]
        public IHandle<CloneableResource<Space>> StartingLevelSpace;
        #endregion

        [Property]
        public int MaxTrackedPixels;

        #region Variables
        public Space CurrentLevelSpace;
        public Space CurrentPauseMenuSpace;

        /// <summary>
        /// True from LoadLevel until LoadLevelInstant runs; while it is set, the pause menu can be
        /// neither shown nor hidden.
        /// </summary>
        bool TransitioningLevel;
        /// <summary>
        /// The transition space created most recently, kept so the next transition can destroy it
        /// if it is still alive.
        /// </summary>
        public Space LastTransitionSpace;
        #endregion

        public override void Initialize()
        {
            base.Initialize();
            if (Activity.RunMode == ActivityMode.Game)
            {
                ConnectTo(Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered);
            }
            if (Activity.RunMode == ActivityMode.Game)
            {
                // Starting-level priority: the activity's recommended space first, then a resource
                // named by the engine owner's LevelString if it loads, and otherwise
                // StartingLevelSpace.
                IHandle<CloneableResource<Space>> startingSpace = StartingLevelSpace;
                if (Activity.RecommendedStartingSpace != null)
                {
                    startingSpace = Activity.RecommendedStartingSpace;
                }
                else if (Engine.Owner.LevelString != null)
                {
                    var possibleLevel = Engine.Get<Assets>().LoadResource<CloneableResource<Space>>(Engine.Owner.LevelString, null);
                    if (possibleLevel != null)
                    {
                        startingSpace = possibleLevel;
                    }
                }
                // Loads immediately, with no transition screen.
                LoadLevelInstant(startingSpace);
            }
            // The notify handler captures this local rather than reading Activity when a notice
            // arrives.
            var owningActivity = Activity;
            DebugEx.OnDoNotify += (name, message, mode) =>
            {
                Console.WriteLine(name + ": " + message);
                if (mode == NotifyMode.Critical)
                {
                    System.Windows.Forms.MessageBox.Show(message);
                }
                // Every notice goes to the console, and critical ones also open a blocking message
                // box. A popup appears for critical and user-facing notices, and for developer
                // notices only when running as a developer.
                if (mode == NotifyMode.Critical || mode == NotifyMode.ShowToUsers || (mode == NotifyMode.ShowToDevelopers && AssetDirectories.IsDeveloper))
                {
                    Popup.Create(owningActivity, name + ": " + message, false);
                }
            };
        }

        public void HidePauseMenu()
        {
            // Refused on the main menu level and during a transition; with no pause menu open, it
            // does nothing.
            if ((CurrentLevelSpace != null && CurrentLevelSpace.Archetype == MenuSpace) || TransitioningLevel)
            {
                return;
            }
            if (CurrentPauseMenuSpace != null)
            {
                if (CurrentLevelSpace != null) CurrentLevelSpace.Paused = false;
                CurrentPauseMenuSpace.Destroy();
                CurrentPauseMenuSpace = null;
            }
        }
        public void ShowPauseMenu()
        {
            if ((CurrentLevelSpace != null && CurrentLevelSpace.Archetype == MenuSpace) || TransitioningLevel)
            {
                return;
            }
            if (CurrentPauseMenuSpace == null)
            {
                // The level is paused beneath the menu, while the menu space itself is explicitly
                // unpaused so it keeps updating.
                if (CurrentLevelSpace != null) CurrentLevelSpace.Paused = true;
                var context = new SpaceContext();
                context.Activity = Activity;
                CurrentPauseMenuSpace = PauseMenuSpace.Value.CreateInstance(context);
                CurrentPauseMenuSpace.Paused = false;
            }
        }

        public void TogglePauseMenu()
        {
            if (CurrentPauseMenuSpace == null)
            {
                ShowPauseMenu();
            }
            else
            {
                HidePauseMenu();
            }
        }

        void OnKeyTriggered(RawKeyboardEvent e)
        {
            if (e.Key == Keys.Escape)
            {
                Engine.SendThreadedEvent(Engine.ThreadedEvents, this, Engine.Events.StopGame, EmptyEvent.Null);
                TogglePauseMenu();
            }
        }

        public static bool IsPlayableLevel(IHandle<CloneableResource<Space>> level)
        {
            // In any build other than Demo, every level is playable; in a Demo build, only the
            // listed levels are.
            return BuildUtilities.CurrentBuild != BuildType.Demo
                || level == Loaded.Game_LevelsSpaces_Loading
                || level == Loaded.Game_LevelsSpaces_Menu
                || level == Loaded.Game_LevelsSpaces_Sandbox
                || level == Loaded.Game_LevelsSpaces_KidsMode
                || level == Loaded.Game_LevelsSpaces_Credits
                || level == Loaded.Game_LevelsSpaces_Infinite
                || level == Loaded.Game_LevelsSpaces_Demo
                || level == Loaded.Game_LevelsSpaces_Chapter1Section1;
        }

        public static string GetDemoString()
        {
            return "<$$_NORM_$$>";
        }

        public static bool IsUsablePixel(IHandle<CloneableResource<Pixel>> pixelType)
        {
            // Same rule as IsPlayableLevel, applied to pixel types: non-demo builds allow all of
            // them, and demo builds allow only this list.
            return BuildUtilities.CurrentBuild != BuildType.Demo
                || pixelType == Loaded.Game_PixelTypes_Acid
                || pixelType == Loaded.Game_PixelTypes_BeanstalkSeed
                || pixelType == Loaded.Game_PixelTypes_Bee
                || pixelType == Loaded.Game_PixelTypes_Beehive
                || pixelType == Loaded.Game_PixelTypes_Blizzard
                || pixelType == Loaded.Game_PixelTypes_Block
                || pixelType == Loaded.Game_PixelTypes_Brick
                || pixelType == Loaded.Game_PixelTypes_Bullet
                || pixelType == Loaded.Game_PixelTypes_Clone
                || pixelType == Loaded.Game_PixelTypes_Crystal
                || pixelType == Loaded.Game_PixelTypes_Dirt
                || pixelType == Loaded.Game_PixelTypes_Explosive
                || pixelType == Loaded.Game_PixelTypes_Fertilizer
                || pixelType == Loaded.Game_PixelTypes_Fire
                || pixelType == Loaded.Game_PixelTypes_Fuse
                || pixelType == Loaded.Game_PixelTypes_Glass
                || pixelType == Loaded.Game_PixelTypes_Gold
                || pixelType == Loaded.Game_PixelTypes_IceMagic
                || pixelType == Loaded.Game_PixelTypes_Laser
                || pixelType == Loaded.Game_PixelTypes_Lava
                || pixelType == Loaded.Game_PixelTypes_LightningCloud
                || pixelType == Loaded.Game_PixelTypes_LiquidNitrogen
                || pixelType == Loaded.Game_PixelTypes_Neon
                || pixelType == Loaded.Game_PixelTypes_Nitro
                || pixelType == Loaded.Game_PixelTypes_Sand
                || pixelType == Loaded.Game_PixelTypes_SolidBrick
                || pixelType == Loaded.Game_PixelTypes_Stone
                || pixelType == Loaded.Game_PixelTypes_Vortex
                || pixelType == Loaded.Game_PixelTypes_Water
                || pixelType == Loaded.Game_PixelTypes_Wind;
        }
        Space LoadLevelInstant(IHandle<CloneableResource<Space>> level)
        {
            // A non-playable request becomes the demo level here, and this substitute is what
            // LevelLoaded reports.
            if (!IsPlayableLevel(level))
            {
                level = Loaded.Game_LevelsSpaces_Demo;
            }
            // Re-enables clicking and clears TransitioningLevel, undoing what LoadLevel set before
            // the transition started.
            Engine.Get<ClickableUpdater>().Active = true;
            TransitioningLevel = false;
            if (CurrentPauseMenuSpace != null)
            {
                CurrentPauseMenuSpace.Destroy();
                CurrentPauseMenuSpace = null;
            }
            if (CurrentLevelSpace != null)
            {
                CurrentLevelSpace.Destroy();
                CurrentLevelSpace = null;
                // No leaking requests between levels
                var possibleNetwork = Activity.Get<NetworkClient>();
                if (possibleNetwork != null)
                {
                    possibleNetwork.ClearRequests();
                }
            }
            var context = new SpaceContext();
            context.Activity = Activity;
            CurrentLevelSpace = level.Value.CreateInstance(context);
            CurrentLevelSpace.Paused = false;
            if (NetworkClient.GetConnectedClientFromNetworkedLevel(CurrentLevelSpace) != null)
            {
                // Don't ever pause the level we are clients of.
                CurrentLevelSpace.AllowPausing = false;
            }
            Activity.SendEvent(this, Events.LevelLoaded, new SimpleEvent<IHandle<CloneableResource<Space>>>(level));
            return CurrentLevelSpace;
        }

        public void RestartLevel()
        {
            // Reloads the current level's archetype through LoadLevel, so a transition plays; with
            // no current level, nothing happens.
            var level = CurrentLevelSpace?.Archetype;
            if (level != null)
            {
                LoadLevel(level);
            }
        }

        public void LoadLevel(IHandle<CloneableResource<Space>> level, string levelName = null, string dialogText = null, Action<Space> actionWhenLoaded = null)
        {
            // The display name falls back from the given name to the meta's DropdownName, then its
            // Name, then the resource's friendly identifier. Dialog text falls back to the meta's
            // DialogText. Without LevelMeta, dropdownHidden stays true and no name is shown.
            var levelMeta = level.Value.Meta.Get<LevelMeta>();
            bool dropdownHidden = true;
            if (levelMeta != null)
            {
                dropdownHidden = levelMeta.DropdownHidden;
                if (String.IsNullOrEmpty(levelName))
                {
                    levelName = levelMeta.DropdownName;
                }
                if (String.IsNullOrEmpty(levelName))
                {
                    levelName = levelMeta.Name;
                }
                if (String.IsNullOrEmpty(levelName))
                {
                    levelName = level.Value.Identifier.FriendlyNameWithSpaces;
                }
                bool missingText = String.IsNullOrEmpty(dialogText);
                if (missingText)
                {
                    dialogText = levelMeta.DialogText;
                }
            }
            // Non-playable levels lose both texts, because LoadLevelInstant will load the demo
            // level in their place.
            if (!IsPlayableLevel(level))
            {
                levelName = null;
                dialogText = null;
            }
            // The pause menu is closed before TransitioningLevel is set, because HidePauseMenu
            // returns early while a transition is flagged.
            if (CurrentPauseMenuSpace != null)
            {
                TogglePauseMenu();
            }
            Engine.Get<ClickableUpdater>().Active = false;
            TransitioningLevel = true;
            CreateLevelTransition(levelName, dropdownHidden, dialogText,
                () =>
                {
                    // Runs when the transition reaches black. It collects garbage, swaps levels,
                    // passes the new space to actionWhenLoaded, and returns that space to the
                    // transition.
                    GC.Collect();
                    var result = LoadLevelInstant(level);
                    if (actionWhenLoaded != null)
                    {
                        actionWhenLoaded(result);
                    }
                    return result;
                });
        }
        void SetupOrthoCamera(CameraOrthographic2D camera, int w, int h, IntVec2 pixelSize)
        {
            // Example: w 1920, h 1080 and pixelSize (4,4) give width 480, height 270, outputSize
            // 270 and camera.Size 1080 / 270 = 4. Integer division drops remainders, and the Max
            // keeps outputSize at least 1, so the final divisor is never zero.
            int width = w / pixelSize.X;
            int height = h / pixelSize.Y;

            int outputSize = Math.Max(Math.Min(width, height), 1);

            camera.Size = h / outputSize;
        }
        /// <summary>
        /// MainGame keeps no reference to the returned space; destroying it is up to the caller.
        /// </summary>
        public Space ShowMessageBox(string text)
        {
            var context = new SpaceContext();
            context.Activity = Activity;
            var messageBoxSpace = MessageBoxSpace.Value.CreateInstance(context);
            messageBoxSpace.FindDoodadByName("Message").Get<TextArea>().Text = text;
            return messageBoxSpace;
        }
        public Space CreateLevelTransition(string levelName, bool dropdownHidden, string dialogText, Func<Space> actionWhenBlack)
        {
            // A still-living earlier transition is destroyed first, so the new one replaces it.
            if (ObjectLife.IsAlive(LastTransitionSpace))
            {
                LastTransitionSpace.Destroy();
            }

            var context = new SpaceContext();
            context.Activity = Activity;
            var prefab = this.Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Space>>("Game\\LevelTransition.space");
            // Null name and dialog become empty strings before they are handed to the transition.
            if (levelName == null) levelName = "";
            if (dialogText == null) dialogText = "";
            var levelTransition = prefab.Value.CreateInstance(context);
            LastTransitionSpace = levelTransition;
            var levelNameText = levelTransition.FindDoodadByName("Text").Get<TextArea>();
            // The level name is written only when the dropdown is shown; otherwise the Text doodad
            // keeps whatever the prefab contains.
            if (!dropdownHidden)
            {
                levelNameText.Text = levelName;
            }
            var effect = levelTransition.FindDoodadByName("Camera").Get<LevelTransition>();
            // The Camera doodad's LevelTransition receives the callback as CallOnBlack, along with
            // the dialog text.
            effect.CallOnBlack = actionWhenBlack;
            effect.DialogText = dialogText;
            return levelTransition;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member(nameof(StartingLevelSpace), ref StartingLevelSpace, EngineAssets.DefaultSpace);
            serializer.Member(nameof(MenuSpace), ref MenuSpace, EngineAssets.DefaultSpace);
            serializer.Member(nameof(PauseMenuSpace), ref PauseMenuSpace, EngineAssets.DefaultSpace);
            serializer.Member(nameof(MessageBoxSpace), ref MessageBoxSpace, EngineAssets.DefaultSpace);
            serializer.Member(nameof(MaxTrackedPixels), ref MaxTrackedPixels, 1152);
        }
    }
}
