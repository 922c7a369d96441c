// Stand-in for the host's user-facing notifications.
using System.Collections;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>Identifies a notification.</summary>
    public enum NotificationIdentifier
    {
        /// <summary>A connection to the device failed.</summary>
        ConnectionFailed,
    }

    /// <summary>A user-facing notification.</summary>
    public class Notification
    {
        /// <summary>Gets or sets the identifier.</summary>
        public NotificationIdentifier Identifier { get; set; }

        /// <summary>Gets or sets the message.</summary>
        public string Message { get; set; }
    }

    /// <summary>The notifications an instrument shows.</summary>
    public interface IInstrumentNotificationCollection : IEnumerable<Notification>
    {
        /// <summary>Adds a notification.</summary>
        void Add(Notification notification);

        /// <summary>Removes the notifications with the identifier.</summary>
        void Remove(NotificationIdentifier identifier);
    }

    /// <summary>The host's notification collection.</summary>
    public class InstrumentNotificationCollection : IInstrumentNotificationCollection
    {
        private readonly List<Notification> notifications = new List<Notification>();

        /// <inheritdoc />
        public void Add(Notification notification) => notifications.Add(notification);

        /// <inheritdoc />
        public void Remove(NotificationIdentifier identifier) => notifications.RemoveAll(notification => notification.Identifier == identifier);

        /// <inheritdoc />
        public IEnumerator<Notification> GetEnumerator() => notifications.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Builds notifications.</summary>
    public static class NotificationFactory
    {
        /// <summary>Builds an error notification carrying the message.</summary>
        public static Notification AnnounceCustomError(string title, string message, string details, IInstrumentNotificationCollection notificationCollection, NotificationIdentifier identifier)
        {
            return new Notification { Identifier = identifier, Message = message };
        }
    }
}
