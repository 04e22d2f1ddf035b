/*
 * Stand-in for the Vuplex.WebView plugin's event arguments.
 */
using System;

namespace Vuplex.WebView
{
    public class UrlChangedEventArgs : EventArgs
    {
        public UrlChangedEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public enum ProgressChangeType
    {
        Started,
        Updated,
        Finished
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }

        public ProgressChangeType Type { get; }
        public float Progress { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
