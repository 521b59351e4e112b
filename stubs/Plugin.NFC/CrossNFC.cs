// Stand-in for Plugin.NFC: this machine has no NFC reader, so NFC is not available and no tag is ever read.
namespace Plugin.NFC
{
    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public class NFCNdefRecord
    {
        public string MimeType { get; set; }
        public string Message { get; set; }
        public string Uri { get; set; }
    }

    public interface ITagInfo
    {
        NFCNdefRecord[] Records { get; }
    }

    public interface INFC
    {
        bool IsAvailable { get; }
        bool IsEnabled { get; }
        event NdefMessageReceivedEventHandler OnMessageReceived;
        void StartListening();
        void StopListening();
    }

    public static class CrossNFC
    {
        public static INFC Current { get; } = new NoNfc();

        private sealed class NoNfc : INFC
        {
            public bool IsAvailable => false;
            public bool IsEnabled => false;

            /// <summary>
            /// Handlers can be added, but none is ever called, whether or not StartListening has
            /// run.
            /// </summary>
            public event NdefMessageReceivedEventHandler OnMessageReceived;

            public void StartListening()
            {
            }

            public void StopListening()
            {
            }
        }
    }
}
