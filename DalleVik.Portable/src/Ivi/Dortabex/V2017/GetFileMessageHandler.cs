/*
 * Sets up the file request and receipt pair with its message-type codes. It gives each of the
 * three timeouts a value of 2500 and sets package-download progress texts.
 */
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public class GetFileMessageHandler : ProtobufferConduitMessage<GetFileMessage, GetFileMessageReceipt>
    {
        /// <summary>
        /// Public file-name constants for a screen capture in PNG or BMP form.
        /// </summary>
        public const string ScreenCapturePNG = "ScreenCapture.png";
        public const string ScreenCaptureBMP = "ScreenCapture.bmp";

        public GetFileMessageHandler() : base (
            PowerVisionProtoBufferTypes.eGetFileMessage,
            PowerVisionProtoBufferTypes.eGetFileMessageReceipt)
        {
            ConnectionTimeout = 2500;
            SendTimeout = 2500;
            ReceiptTimeout = 2500;
            SendDescription = "Requesting Package";
            ReceiptDescription = "Downloading Package";
        }
    }
}
