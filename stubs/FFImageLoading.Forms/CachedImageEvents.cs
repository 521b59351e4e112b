// Stand-in for FFImageLoading.Forms.CachedImageEvents (the event arguments of CachedImage).
using System;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception) => Exception = exception;

            public Exception Exception { get; }
        }
    }
}
