/*
 * Makes a pixel spawn copies of a pixel type around itself, or learn that type from the first
 * other kind of pixel it touches. With TypeToCreate set, each chunk update rolls CreateProbability
 * per creator and queues CreateCount creation actions onto the main thread. These land at random
 * offsets within SpawnRadius, shifted by SpawnOffset and optionally aimed along SpawnDirection.
 * With no type, Initialize registers an interaction handler whose deferred action stores the
 * touched pixel's archetype, after which the creator spawns that type.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Mist
{
    public class PixelCreator : PixelIntrusiveBase<PixelCreator>
    {
        [Property]
        public IHandle<CloneableResource<Pixel>> TypeToCreate;
        [Property]
        public float CreateProbability;
        [Property]
        public float CreateCount;
        [Property]
        public float SpawnRadius;
        [Property]
        public IntVec2 SpawnOffset;
        [Property]
        public Vector2 SpawnDirection;

        PixelInteractionHandler<PixelInteractionDetails> InteractionHandler;

        public override string GetInfo(HashSet<Type> handledTypes)
        {
            if (TypeToCreate != null)
            {
                return "Creates " + TypeToCreate.Value.Identifier.FriendlyNameWithSpaces;
            }
            else
            {
                return "Creates any pixel it touches";
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            if (TypeToCreate == null)
            {
                // The handler is registered only in learning mode and removed again in Destroy;
                // once a type is learned it stays registered but returns nothing.
                InteractionHandler = Pixel.Registry.AddInteractionHandler(GetInteractionThreaded);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            if (InteractionHandler != null)
            {
                Pixel.Registry.RemoveInteractionHandler(InteractionHandler);
            }
        }

        public override float GetPerformanceCost()
        {
            return 8;
        }

        PixelActionFn GetInteractionThreaded(PixelInteractionDetails details)
        {
            //Only active without a creation type
            if (TypeToCreate != null) return null;

            IHandle<CloneableResource<Pixel>> otherType = details.OtherPixel.Archetype;
            // Touching pixels of its own archetype is ignored, so a creator never learns to copy
            // itself.
            if (otherType == Pixel.Archetype) return null;

            // The archetype is captured now and stored by the returned action when the caller runs
            // it.
            return () =>
            {
                TypeToCreate = otherType;
            };
        }

        public const float PixelUpdateOrder = 10;
        static void PixelUpdate(PixelUpdateInfo info)
        {
            PixelChunk chunk = info.Chunk;
            info.Grid.UpdateList(chunk, chunk.CreatorList, info.FrameTime, UpdateCreatorThread);
        }

        static void UpdateCreatorThread(object threadContext)
        {
            PixelThreadContext context = (PixelThreadContext)threadContext;
            PixelChunk chunk = context.Chunk;
            // Pulls indices from the context until it reports no more creators in the chunk's
            // list.
            while (context.HasPixels)
            {
                int index = context.GetNextIndex();
                PixelCreator creator = chunk.CreatorList[index];
                if (creator.TypeToCreate != null)
                {
                    if (creator.Pixel.Rand.Chance(creator.CreateProbability))
                    {
                        // CreateCount is a float, so a fractional value rounds up in practice: 1.5
                        // runs the loop for i = 0 and 1 and creates two pixels.
                        for (int i = 0; i < creator.CreateCount; ++i)
                        {
                            // Type, grid, direction and position are copied into locals per
                            // iteration so each queued action uses the values computed in this
                            // pass.
                            IHandle<CloneableResource<Pixel>> typeToCreate = creator.TypeToCreate;
                            PixelGrid grid = context.Grid;
                            Vector2 direction = creator.SpawnDirection;
                            IntVec2 position = creator.Pixel.Location.WorldPosition +
                                creator.Pixel.Rand.IntVec2(1, creator.SpawnRadius) +
                                creator.SpawnOffset;
                            context.CheckedMainThreadActions.Add(() =>
                            {
                                // DoNotOverwrite leaves occupied cells alone; when no pixel comes
                                // back, no direction is applied.
                                Pixel p = grid.AttemptCreatePixelAtPosition(typeToCreate, position, PixelCreateMode.DoNotOverwrite);
                                if (p != null && direction != Vector2.Zero)
                                {
                                    IPixelDirection directed = p.Get<IPixelDirection>();
                                    if (directed != null)
                                    {
                                        directed.InitializeWithDirection(direction);
                                    }
                                }
                            });
                        }
                    }
                }
            }
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);


            // A null default leaves new creators in learning mode.
            serializer.Member("TypeToCreate", ref TypeToCreate, null);
            serializer.Member("CreateProbability", ref CreateProbability, 1);
            serializer.Member("SpawnRadius", ref SpawnRadius, 2);
            serializer.Member("SpawnOffset", ref SpawnOffset, IntVec2.Zero);
            serializer.Member("SpawnDirection", ref SpawnDirection, Vector2.Zero);
            serializer.Member("CreateCount", ref CreateCount, 1);



        }

        protected override List<PixelCreator> GetCurrentIntrusiveList()
        {
            return Chunk.CreatorList;
        }
    }
}
