/*
 * Shows a paged list of level buttons. On the first space update it connects the prev and next
 * buttons, loads every CloneableResource<Space> asset and keeps those whose LevelMeta is not
 * Hidden. UpdateLevelsShown destroys the previous page's buttons, creates one button per level on
 * the current page and maps each button to its level. UpdateButtonStatus then enables prev and
 * next. Clicking a level loads it, and asks first when a network client is connected and the level
 * does not support networking.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Mist
{
    public class LevelSelect : DoodadComponent
    {
        [Property]
        public IHandle<CloneableResource<Doodad>> ButtonArchetype;

        [Property]
        public DoodadLink PrevButton;
        [Property]
        public DoodadLink NextButton;

        [Property]
        public int MaxLevelsPerPage;
        [Property]
        public int Page = 0;

        /// <summary>
        /// Follows the asset enumeration order, and its indices define which levels fall on which
        /// page.
        /// </summary>
        List<IHandle<CloneableResource<Space>>> Levels = new List<IHandle<CloneableResource<Space>>>();
        List<Doodad> LevelButtons = new List<Doodad>();

        /// <summary>
        /// Rebuilt for every page, so it only holds the buttons currently shown.
        /// </summary>
        Dictionary<Doodad, IHandle<CloneableResource<Space>>> ButtonsToLevels = new Dictionary<Doodad, IHandle<CloneableResource<Space>>>();

        private bool RanOnce = false;

        public override void Initialize()
        {
            base.Initialize();
            // Setup waits for the first update of the space, and RanOnce limits it to a single
            // run.
            ConnectTo(Space, Mist.Space.Events.Update, OnSpaceUpdate);
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            if (RanOnce)
            {
                return;
            }
            RanOnce = true;

            // Normally I'd use the creator to subscribe to the button.
            // However, it would be too complicated to set up a creator
            // for this one-off thing.

            ConnectTo(PrevButton.Doodad, Button.Events.ButtonClicked, OnPrevClicked);
            ConnectTo(NextButton.Doodad, Button.Events.ButtonClicked, OnNextClicked);

            var assets = Engine.Get<Assets>();
            var identifiers = assets.EnumerateResourcesOfType(typeof(CloneableResource<Space>));

            foreach (var identifier in identifiers)
            {
                // Resources that fail to load are skipped, and so are spaces without a LevelMeta.
                var loadSuccessful = identifier.Load<Resource>() != null;
                if (loadSuccessful)
                {
                    var space = identifier.LoadedValue.Value;
                    var levelMeta = space.Meta.Get<LevelMeta>();

                    if (levelMeta != null && !levelMeta.Hidden)
                    {
                        Levels.Add((IHandle<CloneableResource<Space>>)identifier.LoadedValue);
                    }
                }
            }

            UpdateLevelsShown();
        }

        void UpdateLevelsShown()
        {
            foreach (var button in LevelButtons)
            {
                button.Destroy();
            }
            LevelButtons.Clear();
            ButtonsToLevels.Clear();

            // With MaxLevelsPerPage 7 and Page 2 this covers indices 14 to 20. Indices out of
            // range are skipped, so the last page can be short.
            int levelStart = Page * MaxLevelsPerPage;
            int levelEnd = levelStart + MaxLevelsPerPage;
            int x = 0;
            for (int i = levelStart; i < levelEnd; i++)
            {
                if (i >= 0 && i < Levels.Count)
                {
                    var level = Levels[i];
                    var name = level.Value.Meta.Get<LevelMeta>().Name;

                    if (String.IsNullOrEmpty(name))
                    {
                        // Falls back to the resource's friendly name when LevelMeta gives no Name.
                        name = level.Value.Identifier.FriendlyNameWithSpaces;
                    }

                    var button = Space.Create(ButtonArchetype);

                    var text = button.Get<TextArea>();
                    text.Text = name;

                    var transform = button.Get<Transform2D>();
                    // Buttons stack down from y = 140 in steps of 40 at x = 1000, giving 140, 100,
                    // 60 and so on. x counts only the buttons created.
                    transform.WorldPosition = new Vector2(1000, 140 - x * 40);
                    x++;

                    LevelButtons.Add(button);
                    ButtonsToLevels.Add(button, level);

                    // In demo builds RevertColor then shows DisabledColor. The Button's Enabled
                    // flag is left as it is.
                    if (!MainGame.IsPlayableLevel(level))
                    {
                        var buttonComp = button.Get<Button>();
                        buttonComp.EnabledInDemo = false;
                        buttonComp.RevertColor();
                    }

                    // Listens to Clickable rather than ButtonClicked, and OnLevelClicked finds the
                    // level through e.Hover.
                    ConnectTo(button, Clickable.Events.MouseTriggered, OnLevelClicked);
                }
            }

            UpdateButtonStatus();
        }

        void UpdateButtonStatus()
        {
            // With 15 levels and 7 per page, Page 1 enables prev because 0 >= 0, and enables next
            // because 14 < 15. Page 2 disables next because 21 is not below 15.
            int levelStart = (Page - 1) * MaxLevelsPerPage;

            var prevButton = PrevButton.Doodad.Get<Button>();
            var nextButton = NextButton.Doodad.Get<Button>();

            prevButton.Enabled = levelStart >= 0;

            levelStart = (Page + 1) * MaxLevelsPerPage;
            nextButton.Enabled = levelStart < Levels.Count;
        }

        private void OnLevelClicked(ViewportMouseEvent e)
        {
            var game = Activity.Get<MainGame>();
            // e.Hover must be a button on the current page, or the dictionary lookup throws
            // KeyNotFoundException.
            var linkHandle = ButtonsToLevels[e.Hover];

            var networkClient = Activity.Get<NetworkClient>();
            // Asks only when a connected network client exists and the level has a LevelMeta with
            // SupportsNetworking false.
            if (networkClient != null && networkClient.IsConnected)
            {
                var levelMeta = linkHandle.Value.Meta.Get<LevelMeta>();
                if (levelMeta != null && !levelMeta.SupportsNetworking)
                {
                    var spaceSpace = Activity.Get<MainGame>().ShowMessageBox("The level you selected was not built for Multiplayer, however we added a mode where other players will appear as ghosts. Do you still wish to play it?");
                    // The lambda captures this click's level and game, so a "Yes" loads the level
                    // that was selected.
                    ConnectTo(spaceSpace, ButtonMessageBox.Events.ButtonPressed, (buttonEvent) =>
                    {
                        if (buttonEvent.Text == "Yes")
                        {
                            game.LoadLevel(linkHandle);
                        }
                    }, this);
                    // Returns here so the level is not loaded before an answer arrives.
                    return;
                }
            }

            game.LoadLevel(linkHandle);
        }

        private void OnPrevClicked(ButtonClickEvent e)
        {
            // ButtonClicked is only sent while the Button is Enabled, so UpdateButtonStatus keeps
            // Page within the range of filled pages.
            Page--;
            UpdateLevelsShown();
        }

        private void OnNextClicked(ButtonClickEvent e)
        {
            Page++;
            UpdateLevelsShown();
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("ButtonArchetype", ref ButtonArchetype, EngineAssets.DefaultDoodad);
            serializer.Member("PrevButton", ref PrevButton, DoodadLink.Empty);
            serializer.Member("NextButton", ref NextButton, DoodadLink.Empty);
            // MaxLevelsPerPage defaults to 7, and both links default to empty.
            serializer.Member("MaxLevelsPerPage", ref MaxLevelsPerPage, 7);
        }
    }
}
