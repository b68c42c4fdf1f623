using System;

namespace CalleNix.Events
{
    /// <summary>
    /// Raised by a crawl tool when a crawl fails.
    /// </summary>
    public delegate void ErrorEventHandler(object sender, ErrorExceptionEventArgs e);

    public class ErrorExceptionEventArgs : EventArgs
    {
        public ErrorExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
