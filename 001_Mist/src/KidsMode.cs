/*
 * Turns keyboard input into sandbox effects on the space's pixel grid. Initialization wires input
 * and update handlers, fills a key-to-action table, and loads numbered sound effects and the
 * user-visible pixel types. Mapped keys run their action; the other keys spawn a random filled
 * shape of a pixel type chosen from the key code. Every non-Escape key also plays a sound chosen
 * from the key code. Each space update drops snow, rain and fire along the border edges while
 * those toggles are on. Random positions stay within the BorderCreator's half extents.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Mist
{
    /// <summary>
    /// Table entry for a key; the delegate receives its own action object when run.
    /// </summary>
    public class KidsModeAction
    {
        public Action<KidsModeAction> Run;
    }

    [Dependency(typeof(BorderCreator))]
    public class KidsMode : DoodadComponent
    {

        FastRandom Rand = new FastRandom();
        Doodad DogInstance;
        /// <summary>
        /// Snow is on from the start, while rain and fire start off.
        /// </summary>
        bool Snowing = true;
        bool Raining = false;
        bool Flaming = false;
        List<IHandle<SoundEffectResource>> Sounds = new List<IHandle<SoundEffectResource>>();
        /// <summary>
        /// Each key may appear once; adding a duplicate key would throw during initialization.
        /// </summary>
        Dictionary<Keys, KidsModeAction> KeyToAction = new Dictionary<Keys, KidsModeAction>();
        List<IHandle<CloneableResource<Pixel>>> PixelTypes = new List<IHandle<CloneableResource<Pixel>>>();
        PixelSampler Sampler = new PixelSampler();
        /// <summary>
        /// Single shape description reused for every spawned shape; it is registered with the
        /// sampler once and reconfigured before each run.
        /// </summary>
        PixelSample Sample = new PixelSample();
        PixelGrid Grid;
        BorderCreator Creator;

        public override void Initialize()
        {
            base.Initialize();

            Sampler.Add(Sample);
            Sample.Networked = true;

            var assets = this.Engine.Get<Assets>();
            this.ConnectTo<RawKeyboardEvent>(this.Engine, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered);
            this.ConnectTo<RawKeyboardEvent>(this.Engine, InputKeyboard.Events.RawKeyReleased, OnKeyReleased);
            this.ConnectTo<RawMouseEvent>(this.Engine, InputMouse.Events.RawMouseTriggered, OnMouseTriggered);
            this.ConnectTo<RawMouseEvent>(this.Engine, InputMouse.Events.RawMouseMoved, OnMouseMoved);
            this.ConnectTo<RawMouseEvent>(this.Engine, InputMouse.Events.RawMouseReleased, OnMouseReleased);
            this.ConnectTo<SpaceUpdateEvent>(this.Space, Space.Events.Update, OnSpaceUpdate);

            Grid = this.Space.Get<PixelGrid>();
            Creator = this.Space.Get<BorderCreator>();


            this.KeyToAction.Add(Keys.S, new KidsModeAction() { Run = (KidsModeAction action) => {
                Snowing = !Snowing;
            }
            });

            this.KeyToAction.Add(Keys.R, new KidsModeAction()
            {
                Run = (KidsModeAction action) => {
                    Raining = !Raining;
                }
            });

            this.KeyToAction.Add(Keys.F, new KidsModeAction()
            {
                Run = (KidsModeAction action) => {
                    Flaming = !Flaming;
                }
            });

            this.KeyToAction.Add(Keys.D, new KidsModeAction()
            {
                Run = (KidsModeAction action) => {
                    // Spawns at most one live hound at a time; the field passed by ref records the
                    // new instance.
                    CreateDoodad(ref DogInstance, Loaded.Game_Archetypes_Hound);
                }
            });

            this.KeyToAction.Add(Keys.V, new KidsModeAction()
            {
                Run = (KidsModeAction action) => {
                    SpawnRandomPixels(3, Loaded.Game_PixelTypes_Virus);
                }
            });

            this.KeyToAction.Add(Keys.A, new KidsModeAction()
            {
                Run = (KidsModeAction action) => {
                    SpawnRandomPixels(3, Loaded.Game_PixelTypes_Antibody);
                }
            });

            // Clears the inner space first, then scatters up to 1000 fire pixels into it.
            this.KeyToAction.Add(Keys.E, new KidsModeAction()
            {
                Run = (KidsModeAction action) => {
                    this.Creator.ClearInnerSpace();
                    SpawnRandomPixels(1000, Loaded.Game_PixelTypes_Fire);
                }
            });

            // Tries to load sounds numbered 000 through 069 in three-digit form; missing files are
            // skipped, so the list can hold fewer than 70.
            for (int i = 0; i < 70; ++i)
            {
                var effect = assets.LoadResource<SoundEffectResource>($"Game\\KidsMode{i.ToString("D3")}.ogg");
                if (effect != null)
                    this.Sounds.Add(effect);
            }

            foreach (var resource in assets.EnumerateResourcesOfType(typeof(CloneableResource<Pixel>)))
            {
                var handle = resource.Load<CloneableResource<Pixel>>();
                if (handle != null && PixelListHud.IsPixelUserVisible(handle))
                    this.PixelTypes.Add(handle);
            }


            // Sorting by content name keeps the key-to-pixel mapping independent of resource
            // enumeration order.
            PixelTypes.Sort((a, b) => a.Value.ContentName.CompareTo(b.Value.ContentName));
        }

        private int GetRandomX()
        {
            // Inclusive range, so both border columns can be chosen.
            return Rand.RangeMaxIncluded(-Creator.HalfExtentBounds.X, Creator.HalfExtentBounds.X);
        }

        private int GetRandomY()
        {
            return Rand.RangeMaxIncluded(-Creator.HalfExtentBounds.Y, Creator.HalfExtentBounds.Y);
        }

        private IntVec2 GetRandomPos()
        {
            return new IntVec2(GetRandomX(), GetRandomY());
        }

        private IntVec2 GetRandomPosInward()
        {
            // Pulls a random position toward the center; casting truncates toward zero. Example:
            // 37 becomes 29.6, then 29.
            return new IntVec2((int)(GetRandomX() * 0.8f), (int)(GetRandomY() * 0.8f));
        }

        private void OnSpaceUpdate(SpaceUpdateEvent e)
        {
            var input = this.Engine.Get<InputKeyboard>();

            // Snow and rain enter along the top edge and fire along the bottom edge; occupied
            // cells are not overwritten, so some attempts create nothing.
            if (Snowing)
            {
                for (int i = 0; i < 3; ++i)
                {
                    var pos = new IntVec2(GetRandomX(), Creator.HalfExtentBounds.Y);
                    Grid.AttemptCreatePixelAtPosition(Loaded.Game_PixelTypes_Snow, pos, PixelCreateMode.DoNotOverwrite);
                }
            }

            if (Raining)
            {
                for (int i = 0; i < 3; ++i)
                {
                    var pos = new IntVec2(GetRandomX(), Creator.HalfExtentBounds.Y);
                    Grid.AttemptCreatePixelAtPosition(Loaded.Game_PixelTypes_Water, pos, PixelCreateMode.DoNotOverwrite);
                }
            }

            if (Flaming)
            {
                for (int i = 0; i < 6; ++i)
                {
                    var pos = new IntVec2(GetRandomX(), -Creator.HalfExtentBounds.Y);
                    Grid.AttemptCreatePixelAtPosition(Loaded.Game_PixelTypes_Fire, pos, PixelCreateMode.DoNotOverwrite);
                }
            }
        }

        private void CreateDoodad(ref Doodad instance, IHandle<CloneableResource<Doodad>> archetype)
        {
            // Creates a new doodad only when the previous instance is not alive, placing it inward
            // from the borders.
            if (!ObjectLife.IsAlive(instance))
            {
                var doodad = this.Space.Create(archetype);
                doodad.Get<Transform2D>().WorldPosition = GetRandomPosInward().ToVector2();
                instance = doodad;
            }
        }

        private void OnKeyTriggered(RawKeyboardEvent e)
        {
            // Escape produces no action, sound or shape.
            if (e.Key == Keys.Escape)
                return;

            bool spawnShape = true;

            if (this.KeyToAction.ContainsKey(e.Key))
            {
                var action = this.KeyToAction[e.Key];
                action.Run(action);
                spawnShape = false;
            }

            // Each held modifier adds 254, so the same key gives different sounds and pixel types.
            // Example: Q (81) with Shift gives 335; with 70 sounds that picks sound 335 % 70 = 55.
            int key = (int)e.Key;
            if ((e.Modifiers & KeyModifiers.Shift) != 0)
                key += 254;
            if ((e.Modifiers & KeyModifiers.Control) != 0)
                key += 254;
            if ((e.Modifiers & KeyModifiers.Alt) != 0)
                key += 254;

            // Requires at least one loaded sound, and for unmapped keys at least one pixel type;
            // mapped keys still play a sound.
            var soundResource = this.Sounds[key % this.Sounds.Count]; 
            this.Space.Get<SoundSpace>().PlayNon3D(soundResource);

            if (spawnShape)
            {
                var pixelType = PixelTypes[key % PixelTypes.Count];
                this.SpawnPixelShape(pixelType);
            }
        }

        /// <summary>
        /// Spawns a filled circle or square, with a radius from 3 to 10 inclusive, at a random
        /// position anywhere within the bounds.
        /// </summary>
        private void SpawnPixelShape(IHandle<CloneableResource<Pixel>> pixelType)
        {
            var pos = this.GetRandomPos();

            this.Sample.ShapeMode = PixelShapeMode.Filled;
            if (Rand.CoinFlip())
                this.Sample.Shape = PixelShape.Circle;
            else
                this.Sample.Shape = PixelShape.Square;

            this.Sample.Radius = Rand.RangeMaxIncluded(3, 10);
            this.Sample.PixelType = pixelType;
            this.Sampler.Run(this.Grid, pos);
        }

        private void SpawnRandomPixels(int amount, IHandle<CloneableResource<Pixel>> pixelType)
        {
            for (int i = 0; i < amount; ++i)
            {
                // Up to four tries at random empty cells; after the fourth miss one last attempt
                // is made at a fresh position. At most five attempts per pixel, so fewer than
                // amount pixels may appear.
                for (int tries = 0; tries <= 3; ++tries)
                {
                    var pos = GetRandomPos();
                    if (Grid.AttemptCreatePixelAtPosition(pixelType, pos, PixelCreateMode.DoNotOverwrite) != null)
                        break;
                    if (tries == 3)
                        Grid.AttemptCreatePixelAtPosition(pixelType, GetRandomPos(), PixelCreateMode.DoNotOverwrite);
                }
            }
        }

        private void OnKeyReleased(RawKeyboardEvent e)
        {

        }

        private void OnMouseTriggered(RawMouseEvent e)
        {

        }

        private void OnMouseMoved(RawMouseEvent e)
        {

        }

        private void OnMouseReleased(RawMouseEvent e)
        {

        }

        /// <summary>
        /// Only base state is serialized, so the weather toggles and the hound link are not stored.
        /// </summary>
        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
        }
    }
}
