/*
 * Marks a doodad as something other doodads can interact with, and tracks who is currently
 * interacting. Starting an interaction raises BeginInteract first, so listeners can veto it
 * through Cancel. Only if nobody vetoes is the source recorded. Ending always raises EndInteract
 * and then removes the source. Radius, Text and Key are exposed as properties but are neither read
 * nor serialized here.
 */
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace Mist
{
    public class InteractionEvent : BaseEvent<InteractionEvent>
    {
        public Doodad Source;
        /// <summary>
        /// Listeners set this during BeginInteract to refuse the interaction; EndInteraction
        /// ignores it.
        /// </summary>
        public bool Cancel;
    }

    public class Interactable : DoodadComponent
    {
        public readonly HashSet<Doodad> Interactors = new HashSet<Doodad>();
        public static class Events
        {
            public static readonly Event<InteractionEvent> BeginInteract = new Event<InteractionEvent>(false);
            public static readonly Event<InteractionEvent> EndInteract = new Event<InteractionEvent>(false);
        }

        [Property]
        public float Radius;

        [Property]
        public string Text;

        [Property]
        public Keys Key;

        public bool BeginInteraction(Doodad source)
        {
            var evt = new InteractionEvent
            {
                Source = source
            };
            SendEvent<InteractionEvent>(this, Events.BeginInteract, evt);

            if (evt.Cancel)
            {
                return false;
            }
            // Being a set, the same source begins only once in Interactors, but the event is still
            // sent on every call.
            Interactors.Add(source);

            return true;
        }
        public void EndInteraction(Doodad source)
        {
            var evt = new InteractionEvent
            {
                Source = source
            };

            SendEvent<InteractionEvent>(this, Events.EndInteract, evt);

            // Removing a source that never began is harmless; the event is still sent first.
            Interactors.Remove(source);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
        }
    }
}
