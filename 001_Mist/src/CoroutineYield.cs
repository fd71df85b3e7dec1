/*
 * Conditions that a coroutine runner polls through CanRun before resuming: elapsed time, a
 * caller's predicate, or arrival of an event. Each object is meant to be checked repeatedly, and
 * none resets itself.
 */
using System;
using System.Diagnostics;

namespace Mist
{
    public abstract class CoroutineAction
    {
        public abstract bool CanRun();
    }

    public class Wait : CoroutineAction
    {
        public readonly float Seconds;
        Stopwatch Timer = new Stopwatch();
        public static readonly Wait OneFrame;

        /// <summary>
        /// The timer starts at construction, so the wait counts from creation, not from the first
        /// poll. Because the comparison is strict, Wait(0) passes once any time has elapsed.
        /// </summary>
        public Wait(float seconds = 0.0f)
        {
            Seconds = seconds;
            Timer.Start();
        }

        public override bool CanRun()
        {
            return Timer.Elapsed.TotalSeconds > Seconds;
        }
    }

    public class WaitFor : CoroutineAction
    {
        CoroutineConditionFn Condition;

        public WaitFor(CoroutineConditionFn condition)
        {
            this.Condition = condition;
        }

        public override bool CanRun()
        {
            return Condition();
        }
    }

    public class WaitForEvent<T> : CoroutineAction, ILifespan where T : BaseEvent<T>
    {
        public bool ReceivedEvent {get;private set;}

        protected CoroutineEventConditionFn<T> Condition;

        private EventHandler Events = new EventHandler();

        public WaitForEvent(EventHandler receiveFrom, Event<T> eventType, CoroutineEventConditionFn<T> condition = null)
        {
            this.Condition = condition;
            // Connects through a private EventHandler with no lifespan target.
            Events.ConnectTo<T>(receiveFrom, eventType, OnRecieveEvent);
        }

        /// <summary>
        /// Once true, ReceivedEvent stays true. With a condition, events that fail it leave it
        /// false, and waiting goes on.
        /// </summary>
        void OnRecieveEvent(T e)
        {
            if(ReceivedEvent == false)
            {
                if(Condition == null)
                {
                    ReceivedEvent = true;
                }
                else
                {
                    ReceivedEvent = Condition(e);
                }
            }
        }

        public override bool CanRun()
        {
            return ReceivedEvent;
        }

        /// <summary>
        /// Reports alive only until an event has been accepted.
        /// </summary>
        public bool IsAlive
        {
            get { return ReceivedEvent == false; }
        }
    }
}
