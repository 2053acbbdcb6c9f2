/*
 * Holds one shared StreamEvents object in StreamEventsSingleton.Instance, created when the static
 * field initializes. Streaming code calls OnStreamStarted or OnStreamFinished on that object to
 * raise the matching event, passing the scene bundle in the arguments and the StreamEvents object
 * as the source. EventArgs here is this namespace's own empty class, not System.EventArgs.
 */
using System;

namespace AdditiveSceneStreaming
{
    public sealed class StreamEventsSingleton
    {
        /// <summary>
        /// The private constructor stops the holder from being created, so the only use left is its
        /// static Instance.
        /// </summary>
        private StreamEventsSingleton() { }

        public static readonly StreamEvents Instance = new StreamEvents();
    };

    public class EventArgs
    {
    }

    public class StreamStartedEventArgs : EventArgs
    {
        public readonly StaticSceneBundle.SceneBundle sceneBundle;

        public StreamStartedEventArgs(StaticSceneBundle.SceneBundle _sceneBundle)
        {
            sceneBundle = _sceneBundle;
        }
    }

    public class StreamFinishedEventArgs : EventArgs
    {
        public readonly StaticSceneBundle.SceneBundle sceneBundle;

        public StreamFinishedEventArgs(StaticSceneBundle.SceneBundle _sceneBundle)
        {
            sceneBundle = _sceneBundle;
        }
    }

    public class StreamEvents
    {
        public delegate void StreamStartedEventHandler(object source, StreamStartedEventArgs e);
        public delegate void StreamFinishedEventHandler(object source, StreamFinishedEventArgs e);

        public event StreamFinishedEventHandler StreamFinished;
        public event StreamStartedEventHandler StreamStarted;

        public StreamEvents() { }
        
        public virtual void OnStreamFinished(StreamFinishedEventArgs e)
        {
            // With no subscribers the event field is null, and the check skips the call instead of
            // throwing.
            if (StreamFinished != null)
                StreamFinished(this, e);
        }

        public virtual void OnStreamStarted(StreamStartedEventArgs e)
        {
            if (StreamStarted != null)
                StreamStarted(this, e);
        }
    };
}
