/*
 * Plays a level transition inside its own space. On the first update it finds the doodads named
 * Player, Black, Text and Dialog and builds one ActionGroup of timed sequences: black fades in,
 * dialog text is revealed, the player sprite optionally dims and fades, and the header text slides
 * and fades. After the black and dialog time, it sends FullyBlack and calls CallOnBlack. If that
 * returns a space, it waits until that space's PixelGrid has no queued chunks before fading the
 * black out. Pressing Space speeds the group tenfold until that wait ends, and the header's
 * fade-out destroys the space.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    /// <summary>
    /// Tags the space as having a specialized level transition that involves
    /// fading the screen to black, displaying some text, and then lastly 
    /// performing a user defined action for loading the next level.
    /// </summary>
    public class LevelTransition : DoodadComponent
    {
        /// <summary>
        /// The player-fade sequence is added only when extrasTime is strictly above this value.
        /// </summary>
        [Property]
        public float MinimumTimeToDisplayExtras;

        [Property]
        public float BlackFadeInTime;

        /// <summary>
        /// Multiplied by DialogText.Length, like HoldSecondsPerCharacter, to get the reveal time.
        /// </summary>
        [Property]
        public float SecondsPerCharacter;

        [Property]
        public float HoldSecondsPerCharacter;


        [Property]
        public float BlackFadeOutTime;

        /// <summary>
        /// This occurs right after the screen is black.
        /// </summary>

        [Property]
        public float TextFadeInStart;

        /// <summary>
        /// The header timing: it moves in over TextFadeInTime, holds for TextHoldTime, then moves
        /// out over TextFadeOutTime.
        /// </summary>
        [Property]
        public float TextFadeInTime;

        [Property]
        public float TextHoldTime;

        [Property]
        public float TextFadeOutTime;

        /// <summary>
        /// A subscriber sets this right after receiving the black fade in event to provide transitions a way to call user defined code.
        /// Return the result of a LoadLevel coroutine to make the transition system automatically wait until the
        /// load coroutine finishes prior to fading out. To load a space without coroutines, create a space with spaceSpace.LoadSync().
        /// Warning - The load level coroutine will get stuck if you request a chunk outside the main player loads, so beware of that.
        /// </summary>

        public Func<Space> CallOnBlack;

        /// <summary>
        /// The key listener is connected on Engine, and the timeline is built on the first space
        /// update.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            ConnectTo(Space, Mist.Space.Events.Update, OnSpaceUpdate);
            ConnectTo(Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered);
        }

        /// <summary>
        /// Must be non-null by the first update because its Length is read. It is not among the
        /// serialized members.
        /// </summary>
        public string DialogText;

        /// <summary>
        /// A null CallOnBlack yields null, so the chunk wait completes at once.
        /// </summary>
        private Space CallUserAction()
        {
            return CallOnBlack?.Invoke();
        }

        bool FirstUpdate = true;

        private bool CanSkip = true;

        /// <summary>
        /// Kept so OnKeyTriggered can rescale the whole timeline.
        /// </summary>
        ActionGroup Group;

        private void OnKeyTriggered(RawKeyboardEvent e)
        {
            // Speeds every sequence in the group. Finishing the text reveal and finishing the
            // chunk wait both set the speed back to 1, and only the chunk wait clears CanSkip.
            if (CanSkip && e.Key == Microsoft.Xna.Framework.Input.Keys.Space)
            {
                Group.TimeScale = 10.0f;
            }
        }

        void OnSpaceUpdate(SpaceUpdateEvent e)
        {

            if (FirstUpdate)
            {
                FirstUpdate = false;

                // Each of these names must exist in this space.
                Sprite playerSprite = Space.FindDoodadByName("Player").Get<Sprite>();
                Sprite blackSprite = Space.FindDoodadByName("Black").Get<Sprite>();
                Doodad textDoodad = Space.FindDoodadByName("Text");
                Doodad dialogDoodad = Space.FindDoodadByName("Dialog");
                TextArea text = textDoodad.Get<TextArea>();
                TextArea dialogText = dialogDoodad.Get<TextArea>();
                Transform2D tx = textDoodad.Get<Transform2D>();

                // With the defaults and 50 characters: the hold is 4 s, the reveal 1.5 s, the
                // player fade 2 s, extrasTime 3.5 s and dialogTime 5.5 s. Since 3.5 > 2, the
                // extras are shown.
                float timeToHoldText = DialogText.Length * HoldSecondsPerCharacter;
                float timeToDisplayText = DialogText.Length * SecondsPerCharacter;

                // Give the player an additional amount of time to hang out after the text is revealed.

                float timeToPlayerFade = timeToHoldText * 0.5f;
                float extrasTime = timeToDisplayText + timeToPlayerFade;
                float dialogTime = timeToDisplayText + timeToHoldText;

                // Empty text gives 0, so no player fade is added.
                bool displayExtras = extrasTime > MinimumTimeToDisplayExtras;

                var group = new ActionGroup();
                Group = group;

                // Every sequence added to the group below is timed from this moment.
                Doodad.Actions.Add(group);

                // We have two forms of actions - Displaying the text, and fading in the black.

                // Black fade in.

                var blackFade = new ActionSequence();
                group.Add(blackFade);

                // Fades from the current color to black over BlackFadeInTime.
                blackFade.Add(new ActionProperty<Color>(
                    () =>
                    {
                        return blackSprite.Color;
                    },
                    (value) =>
                    {
                        blackSprite.Color = value;
                    },
                    Color.Black,
                    BlackFadeInTime,
                    Ease.SmoothInOut)
                    );

                // The dialog sequence ends at BlackFadeInTime + dialogTime, with a delay, the
                // reveal, then hold and fade at half the hold each. So this delay keeps the screen
                // black until the dialog is gone: 6.5 s in the example.
                blackFade.Add(new ActionDelay(dialogTime));


                var waitForChunks = new ActionWaitForChunks();
                // FullyBlack is sent before CallOnBlack so that a subscriber can assign
                // CallOnBlack while handling the event.
                blackFade.Add(new ActionCall(() =>
                {
                    Space.SendEvent(this, LevelTransition.Events.FullyBlack, new EmptyEvent());
                    var loadedSpace = CallUserAction();
                    if (loadedSpace != null)
                    {
                        // waitForChunks is created first so this closure can give it the loaded
                        // space before it runs.
                        waitForChunks.Space = loadedSpace;
                    }
                }));

                blackFade.Add(waitForChunks);

                
                // Runs after the chunks have loaded, so the fade-out cannot be skipped and plays
                // at normal speed.
                blackFade.Add(new ActionCall(() =>
                {
                    // No more skipping.
                    CanSkip = false;

                    // Ensure that the black fade in is slow so that the chunks load in naturally.
                    group.TimeScale = 1.0f;
                }));

                // Fades the black out to reveal the loaded level.
                blackFade.Add(new ActionProperty<Color>(
                    () =>
                    {
                        return blackSprite.Color;
                    },
                    (value) =>
                    {
                        blackSprite.Color = value;
                    },
                    Color.Transparent,
                    BlackFadeOutTime,
                    Ease.SmoothInOut)
                    );

                // Darken the player sprite.

                if (displayExtras)
                {
                    // Dims to light gray while the black fades in, holds for extrasTime, then
                    // fades out over timeToPlayerFade. In the example it also ends at 1 + 3.5 + 2
                    // = 6.5 s.
                    var playerFade = new ActionSequence();
                    group.Add(playerFade);
                    playerFade.Add(new ActionProperty<Color>(
                        () =>
                        {
                            return playerSprite.Color;
                        },
                        (value) =>
                        {
                            playerSprite.Color = value;
                        },
                        Color.LightGray,
                        BlackFadeInTime,
                        Ease.SmoothInOut)
                        );

                    playerFade.Add(new ActionDelay(extrasTime));
                    playerFade.Add(new ActionProperty<Color>(
                        () =>
                        {
                            return playerSprite.Color;
                        },
                        (value) =>
                        {
                            playerSprite.Color = value;
                        },
                        Color.Transparent,
                        timeToPlayerFade,
                        Ease.SmoothInOut)
                        );
                    
                }

                var dialogFade = new ActionSequence();
                group.Add(dialogFade);

                // The reveal starts when the black fade-in ends.
                dialogFade.Add(new ActionDelay(BlackFadeInTime));

                // Moves the dialog text toward DialogText linearly over timeToDisplayText.
                dialogFade.Add(new ActionProperty<String>(
                    () =>
                    {
                        return dialogText.Text;
                    },
                    (value) =>
                    {
                        dialogText.Text = value;
                    },
                    DialogText,
                    timeToDisplayText,
                    Ease.Linear));

                // Once the text is fully shown, any skip speed is dropped and the rest of the text
                // plays at normal speed.
                dialogFade.Add(new ActionCall(() =>
                {
                    group.TimeScale = 1.0f;
                }));

                dialogFade.Add(new ActionDelay(timeToPlayerFade));

                dialogFade.Add(new ActionProperty<Color>(
                    () =>
                    {
                        return dialogText.Color;
                    },
                    (value) =>
                    {
                        dialogText.Color = value;
                    },
                    Color.Transparent,
                    timeToPlayerFade,
                    Ease.SmoothInOut)
                    );

                var headerMove = new ActionSequence();
                group.Add(headerMove);

                // The header starts at y = 350, moves in to y = 100, then moves out to y = -200.
                tx.WorldPosition = new Vector2(0, 350);

                // Delayed by dialogTime but not by BlackFadeInTime. With the default
                // TextFadeInStart equal to BlackFadeInTime, it starts at 6.5 s, when the dialog
                // has faded.
                headerMove.Add(new ActionDelay(dialogTime + TextFadeInStart));

                headerMove.Add(new ActionProperty<Vector2>(
                    () =>
                    {
                        return tx.WorldPosition;
                    },
                    (value) =>
                    {
                        tx.WorldPosition = value;
                    },
                    new Vector2(0, 100),
                    TextFadeInTime,
                    Ease.SmoothInOut)
                    );

                headerMove.Add(new ActionDelay(TextHoldTime));

                headerMove.Add(new ActionProperty<Vector2>(
                    () =>
                    {
                        return tx.WorldPosition;
                    },
                    (value) =>
                    {
                        tx.WorldPosition = value;
                    },
                    new Vector2(0, -200),
                    TextFadeOutTime,
                    Ease.SmoothInOut)
                    );

                var textFade = new ActionSequence();
                group.Add(textFade);

                // Uses the same timing as headerMove, so the color and the position change
                // together. In the example the header ends at 10.5 s.
                textFade.Add(new ActionDelay(dialogTime + TextFadeInStart));

                textFade.Add(new ActionProperty<Color>(
                    () =>
                    {
                        return text.Color;
                    },
                    (value) =>
                    {
                        text.Color = value;
                    },
                    Color.White,
                    TextFadeInTime,
                    Ease.SmoothInOut)
                    );

                textFade.Add(new ActionDelay(TextHoldTime));

                textFade.Add(new ActionProperty<Color>(
                    () =>
                    {
                        return text.Color;
                    },
                    (value) =>
                    {
                        text.Color = value;
                    },
                    Color.Transparent,
                    TextFadeOutTime,
                    Ease.SmoothInOut)
                    );

                textFade.Add(new ActionCall(() =>
                {
                    // Destroy the space so that the black screen doesn't remain;
                    // this leverages the fact that spaces are the smallest unit of saving/loading.

                    Space.Destroy();
                }));
            }
        }

        /// <summary>
        /// Defaults: 1 s for each fade and for the header start, a 2 s header hold, 0.03 s and 0.08
        /// s per character, and a 2 s threshold for the extras.
        /// </summary>
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("BlackFadeInTime", ref BlackFadeInTime, 1.0f);
            serializer.Member("BlackFadeOutTime", ref BlackFadeOutTime, 1.0f);

            serializer.Member("TextFadeInStart", ref TextFadeInStart, 1.0f);
            serializer.Member("TextFadeInTime", ref TextFadeInTime, 1.0f);
            serializer.Member("TextHoldTime", ref TextHoldTime, 2.0f);
            serializer.Member("TextFadeOutTime", ref TextFadeOutTime, 1.0f);
            serializer.Member("SecondsPerCharacter", ref SecondsPerCharacter, 0.03f);
            serializer.Member("HoldSecondsPerCharacter", ref HoldSecondsPerCharacter, 0.08f);
            serializer.Member("MinimumTimeToDisplayExtras", ref MinimumTimeToDisplayExtras, 2.0f);

        }

        public static class Events
        {
            /// <summary>
            /// Sent on the transition's own space once the black has been held.
            /// </summary>
            public static readonly Event<EmptyEvent> FullyBlack = new Event<EmptyEvent>();
        }
    }

    /// <summary>
    /// Completes on the first run where Space is null, has no PixelGrid, or has no chunk indices
    /// queued to load. Until then it stays pending, which holds back the sequence after it.
    /// </summary>
    public class ActionWaitForChunks : Action
    {
        public Space Space;

        public override void RunAction(float frameTime)
        {
            var grid = Space?.Get<PixelGrid>();
            if (grid == null || grid.QueuedToLoadChunkIndices.Count == 0) {
                MarkAsCompleted();
            }
        }
    }
}
