/*
 * Keeps a lazily created list of pixel interaction handlers, and each handler stores its own
 * position in that list so it can be removed without a search. A zero-initialized registry has a
 * null list: Count reports 0, Destroy does nothing, and AddInteractionHandler creates the list on
 * first use. Because this is a struct, a copy made before the list exists will not see a list
 * created later through another copy.
 */
using System.Collections.Generic;

namespace Mist
{
    public struct InteractionRegistry<DetailsType>
    {
        internal List<PixelInteractionHandler<DetailsType>> InteractionHandlers;

        public int Count
        {
            get
            {
                if (this.InteractionHandlers == null)
                {
                    return 0;
                }
                return this.InteractionHandlers.Count;
            }
        }

        public PixelInteractionHandler<DetailsType> AddInteractionHandler(GetInteractionThreadedFn<DetailsType> getInteraction)
        {
            if (this.InteractionHandlers == null)
            {
                this.InteractionHandlers = new List<PixelInteractionHandler<DetailsType>>();
            }
            PixelInteractionHandler<DetailsType> pixelInteractionHandler = new PixelInteractionHandler<DetailsType>();
            pixelInteractionHandler.GetInteractionCallback = getInteraction;
            pixelInteractionHandler.IntrusiveIndex = this.InteractionHandlers.Count;
            this.InteractionHandlers.Add(pixelInteractionHandler);
            return pixelInteractionHandler;
        }

        public void RemoveInteractionHandler(PixelInteractionHandler<DetailsType> interaction)
        {
            // The handler returned by SwapErase is given the removed handler's index, so each
            // IntrusiveIndex keeps matching its list position.
            this.InteractionHandlers.SwapErase(interaction.IntrusiveIndex).IntrusiveIndex = interaction.IntrusiveIndex;
            interaction.GetInteractionCallback = null;
        }

        public void Destroy()
        {
            if (this.InteractionHandlers == null)
            {
                return;
            }
            foreach (PixelInteractionHandler<DetailsType> pixelInteractionHandler in this.InteractionHandlers)
            {
                pixelInteractionHandler.GetInteractionCallback = null;
            }
            this.InteractionHandlers.Clear();
        }
    }
}
