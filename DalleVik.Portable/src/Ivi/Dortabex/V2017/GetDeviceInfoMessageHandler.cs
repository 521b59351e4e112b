/*
 * Sets up the device-information request and receipt pair. It binds both message-type codes, gives
 * each of the connect, send and receipt timeouts a value of 2500, and sets progress texts.
 */
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public class GetDeviceInfoMessageHandler : ProtobufferConduitMessage<GetDeviceInfoMessage, GetDeviceInfoMessageReceipt>
    {
        public GetDeviceInfoMessageHandler() : base(
            PowerVisionProtoBufferTypes.eGetDeviceInfoMessage,
            PowerVisionProtoBufferTypes.eGetDeviceInfoMessageReceipt)
        {
            ConnectionTimeout = 2500;
            ReceiptTimeout = 2500;
            SendTimeout = 2500;
            SendDescription = "Requesting Device Information";
            ReceiptDescription = "Waiting for Device Information";
        }
    }
}
