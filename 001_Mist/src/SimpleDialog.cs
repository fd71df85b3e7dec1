/*
 * Shows dialog lines from one or more talking doodads in a separate dialog space, typing each line
 * out over time. AddSource queues a source's text split into lines, and the first queued source is
 * the one displayed. InputNextLine advances that source, and AttemptRemoveSource drops one. Memory
 * keeps each source's line and version, so a source re-added with the same version resumes where
 * it stopped. VisibleCharacters drives both the typing and the voice, with -1 meaning nothing is
 * shown.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    /// <summary>
    /// One queued speaker: its split lines, the index of the line on screen, and the text version
    /// used to decide whether remembered progress still applies.
    /// </summary>
    public class DialogSource
    {
        public Doodad Source;
        public string[] Lines;
        public int CurrentLine;
        public int Version;
    }
    public class PlayerDialog : DoodadComponent
    {
        [Property]
        public IHandle<CloneableResource<Space>> DialogSpace;
        [Property]
        public float CharactersPerSecond;

        Space CurrentDialogSpace;

        CameraViewport Viewport;
        TextArea TextArea;

        SoundInstance DialogVoiceInstance;

        public bool IsConversing
        {
            get
            {
                return Sources.Count != 0;
            }
        }


        /// <summary>
        /// Only Sources[0] is displayed and advanced; later entries wait their turn.
        /// </summary>
        List<DialogSource> Sources = new List<DialogSource>();
        Dictionary<Doodad, DialogMemory> Memory = new Dictionary<Doodad, DialogMemory>();

        DialogSource LastVoiceSource;
        /// <summary>
        /// -1 means the dialog is hidden; otherwise it is the fractional count of characters typed
        /// so far in the current line.
        /// </summary>
        float VisibleCharacters = -1;

        public override void Initialize()
        {
            base.Initialize();
            if (Activity.RunMode == ActivityMode.Game)
            {
                var context = new SpaceContext();
                context.Activity = Activity;
                CurrentDialogSpace = DialogSpace.Value.CreateInstance(context);
                Viewport = CurrentDialogSpace.FindDoodadByName("Camera").Get<CameraViewport>();
                Viewport.Visible = false;
                TextArea = CurrentDialogSpace.FindDoodadByNames("Window", "TextArea").Get<TextArea>();
                ConnectTo(Space, Space.Events.Update, OnSpaceUpdate);
            }
        }
        public override void Destroy()
        {
            base.Destroy();
            if (CurrentDialogSpace != null)
            {
                CurrentDialogSpace.Destroy();
                if (DialogVoiceInstance != null)
                {
                    DialogVoiceInstance.FadeOutAndStop(.1f);
                }
                DialogVoiceInstance = null;
            }
        }
        void UpdateVoice()
        {
            var lastSource = LastVoiceSource;
            DialogSource currentSource = null;
            // The voice belongs to the first source only while its line is still being typed. Once
            // VisibleCharacters passes the line length, currentSource becomes null and the voice
            // fades. Example: a 20-character line at 60 characters per second keeps the voice for
            // about a third of a second.
            if (Sources.Count > 0 && VisibleCharacters != -1)
            {
                var source = Sources[0];
                var text = source.Lines[source.CurrentLine];
                if (VisibleCharacters <= text.Length)
                {
                    currentSource = source;
                }
            }
            // Sound restarts only on a change of speaker or a change to silence. The old instance
            // fades over 0.1 s, and the new source's DialogVoice plays through its own
            // SoundEmitter2D. Playback is skipped if either component is missing or the cue is
            // none.
            if (lastSource != currentSource)
            {
                if (lastSource != null)
                {
                    if (DialogVoiceInstance != null)
                    {
                        DialogVoiceInstance.FadeOutAndStop(.1f);
                    }
                    DialogVoiceInstance = null;
                }
                if (currentSource != null)
                {
                    var dialogTrigger = currentSource.Source.Get<DialogTrigger>();
                    var sound = currentSource.Source.Get<SoundEmitter2D>();
                    if (dialogTrigger != null && sound != null && dialogTrigger.DialogVoice != null && dialogTrigger.DialogVoice != SoundAssets.NoneSoundCue)
                    {
                        DialogVoiceInstance = sound.Play(dialogTrigger.DialogVoice);
                    }
                }
            }
            LastVoiceSource = currentSource;
        }

        void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            UpdateVoice();
            if (VisibleCharacters == -1)
            {
                return;
            }
            // Example: at 60 characters per second and 0.5 s of scaled time, 30 characters are
            // revealed; a 20-character line is clamped and shown whole.
            VisibleCharacters += CharactersPerSecond * e.ScaledFrameTime;
            var source = Sources[0];
            var text = source.Lines[source.CurrentLine];
            int visibleNow = (int)VisibleCharacters;
            int totalBlocks = text.Length;
            int clamped = Math.Min(visibleNow, totalBlocks);
            var substring = text.Substring(0, clamped);
            TextArea.Text = substring;
        }
        public void InputNextLine()
        {
            if (Sources.Count > 0)
            {
                var source = Sources[0];
                source.CurrentLine++;
                // Progress is remembered after every step, so a source removed mid-conversation
                // and added back with the same version resumes at this line.
                Memory[source.Source] = new DialogMemory
                {
                    Line = source.CurrentLine,
                    Version = source.Version,
                };
                // Finishing a source removes it and forgets its memory, so it starts from its
                // first line the next time it is added.
                if (source.CurrentLine >= source.Lines.Length)
                {
                    Sources.RemoveAt(0);
                    Memory.Remove(source.Source);
                }
                // When the last source finishes, DialogCompleted is sent here, and the following
                // RefreshLine also sends DialogHidden.
                if (Sources.Count == 0)
                {
                    var evt = new SpaceEvent("DialogCompleted", Doodad);
                    Space.SendEvent(Owner, Trigger.Events.SpaceEvent, evt);
                    Viewport.Visible = false;
                    VisibleCharacters = -1;
                }
                RefreshLine();
            }
        }
        public void RefreshLine()
        {
            TextArea.Text = string.Empty;
            if (Sources.Count > 0)
            {
                Viewport.Visible = true;
                VisibleCharacters = 0;
            }
            else
            {
                var evt = new SpaceEvent("DialogHidden", Doodad);
                Space.SendEvent(Owner, Trigger.Events.SpaceEvent, evt);
                Viewport.Visible = false;
                VisibleCharacters = -1;
            }
        }

        static char[] Splitters = { ';', '\n' };

        public void AddSource(Doodad source, string text, int version)
        {
            for (int i = 0; i < Sources.Count; i++)
            {
                if (Sources[i].Source == source)
                {
                    return;
                }
            }
            DialogMemory mem;
            Memory.TryGetValue(source, out mem);

            // Lines are split on semicolons and newlines, with empty pieces dropped; for example,
            // "Hi;;Bye\n" gives two lines, and text made only of separators adds nothing.
            var items = text.Split(Splitters, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length == 0)
            {
                return;
            }

            if (mem.Line >= items.Length || mem.Version != version)
            {
                mem.Line = 0;
            }
            Sources.Add(new DialogSource
            {
                Lines = items,
                Source = source,
                CurrentLine = mem.Line,
                Version = version,
            });
            // Refreshing restarts the typing of the front source, even when the new source is
            // queued behind it.
            RefreshLine();
        }
        public void AttemptRemoveSource(Doodad source, bool isReset)
        {
            // A reset forgets progress even if the source is not queued; otherwise the memory
            // survives removal, so the source can resume later.
            if (isReset)
            {
                Memory.Remove(source);
            }
            for (int i = 0; i < Sources.Count; i++)
            {
                if (Sources[i].Source == source)
                {
                    Sources.RemoveAt(i);
                    RefreshLine();
                    return;
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member(nameof(DialogSpace), ref DialogSpace, EngineAssets.DefaultSpace);
            serializer.Member(nameof(CharactersPerSecond), ref CharactersPerSecond, 60);
        }
    }
}
