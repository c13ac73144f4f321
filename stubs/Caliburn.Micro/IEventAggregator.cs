// Stand-in for Caliburn.Micro 3.x IEventAggregator: subscribers register once and receive the messages they handle.
using System;

namespace Caliburn.Micro
{
    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);

        /// <summary>Delivers the message to every subscriber that handles its type, through the marshal (e.g. onto the UI thread).</summary>
        void Publish(object message, Action<Action> marshal);
    }
}
