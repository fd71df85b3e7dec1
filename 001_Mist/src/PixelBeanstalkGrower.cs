/*
 * Grows a beanstalk shape each time the sibling PixelAbsorber reports a finished absorption this
 * frame. The stalk extends upward with a copy of this pixel's archetype, shell pixels go directly
 * left and right, and leaf pixels go two cells out. Initialize hooks GetInteractionThreaded into
 * the absorber's registry and Destroy unhooks it. The handler reads the neighbouring cells at once
 * and returns an action that fills only the spots that were empty at that time.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
    [Dependency(typeof(PixelAbsorber))]
    public class PixelBeanstalkGrower : PixelComponent
    {
        [Property]
        public IHandle<CloneableResource<Pixel>> LeafType;

        [Property]
        public IHandle<CloneableResource<Pixel>> ShellType;

        private PixelInteractionHandler<AbsorbInteractionDetails> InteractionHandler;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            PixelAbsorber absorber = Owner.Get<PixelAbsorber>();
            return ("Grows when it absorbs " + absorber.TypeToAbsorb.Value.Identifier.FriendlyNameWithSpaces);
        }

        public override void Initialize()
        {
            base.Initialize();
            var absorber = Owner.Get<PixelAbsorber>();
            InteractionHandler = absorber.Registry.AddInteractionHandler(new GetInteractionThreadedFn<AbsorbInteractionDetails>(GetInteractionThreaded));
        }

        public override void Destroy()
        {
            base.Destroy();
            var absorber = Owner.Get<PixelAbsorber>();
            absorber.Registry.RemoveInteractionHandler(InteractionHandler);
        }

        public override float GetPerformanceCost()
        {
            return 3.0f;
        }

        PixelActionFn GetInteractionThreaded(AbsorbInteractionDetails details)
        {
            // Unlike PixelAbsorbGrower, there is no probability roll here: every finished
            // absorption that passes this check produces growth.
            if (details.NewAbsorbPercent != 1.0f || !details.WasDistributedToThisFrame)
                return null;

            // The stalk continues with the pixel's own archetype. Without one there is nothing to
            // extend upward, and the side growth is skipped as well.
            var archetype = Pixel.Archetype;
            if (archetype == null)
                return null;

            var upPos = Pixel.Location.WorldPosition + new IntVec2(0, 1);
            var upPixel = details.Grid.GetPixelAtPosition(upPos);
            var shellRightPos = Pixel.Location.WorldPosition + new IntVec2(1, 0);
            var shellLeftPos = Pixel.Location.WorldPosition + new IntVec2(-1, 0);
            var shellRightPixel = details.Grid.GetPixelAtPosition(shellRightPos);
            var shellLeftPixel = details.Grid.GetPixelAtPosition(shellLeftPos);
            var leafRightPos = Pixel.Location.WorldPosition + new IntVec2(2, 0);
            var leafLeftPos = Pixel.Location.WorldPosition + new IntVec2(-2, 0);
            // Leaves are placed at (±2, 0), but only when the cell one row below that spot, (±2,
            // -1), was empty.
            var leafRightDownPos = Pixel.Location.WorldPosition + new IntVec2(2, -1);
            var leafLeftDownPos = Pixel.Location.WorldPosition + new IntVec2(-2, -1);
            var leafRightDownPixel = details.Grid.GetPixelAtPosition(leafRightDownPos);
            var leafLeftDownPixel = details.Grid.GetPixelAtPosition(leafLeftDownPos);

            // The lookups above are a snapshot. Each cell that was occupied then is skipped
            // outright, and every create call still passes DoNotOverwrite.
            return delegate
            {
                // Check life before we attempt to proceed to spawn a pixel just a frame before it's destroyed
                if (!ObjectLife.IsAlive(this))
                    return;

                if (shellRightPixel == null)
                    details.Grid.AttemptCreatePixelAtPosition(ShellType, shellRightPos, PixelCreateMode.DoNotOverwrite);
                if (shellLeftPixel == null)
                    details.Grid.AttemptCreatePixelAtPosition(ShellType, shellLeftPos, PixelCreateMode.DoNotOverwrite);
                if (leafRightDownPixel == null)
                    details.Grid.AttemptCreatePixelAtPosition(LeafType, leafRightPos, PixelCreateMode.DoNotOverwrite);
                if (leafLeftDownPixel == null)
                    details.Grid.AttemptCreatePixelAtPosition(LeafType, leafLeftPos, PixelCreateMode.DoNotOverwrite);
                if (upPixel == null)
                    details.Grid.AttemptCreatePixelAtPosition(archetype, upPos, PixelCreateMode.DoNotOverwrite);
            };
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Leaf and shell types fall back to PixelAssets.DefaultBlock when they are not set.
            serializer.Member("LeafType", ref LeafType, PixelAssets.DefaultBlock);
            serializer.Member("ShellType", ref ShellType, PixelAssets.DefaultBlock);
        }
    }
}
