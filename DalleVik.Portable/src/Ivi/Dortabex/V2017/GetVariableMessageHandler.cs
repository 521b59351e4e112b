/*
 * Sets up the variable-data request and receipt pair with its message-type codes. It gives each of
 * the connect, send and receipt timeouts a value of 2500 and sets progress texts.
 */
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public class GetVariableMessageHandler : ProtobufferConduitMessage<GetVariableMessage, GetVariableMessageReceipt>
    {
        public GetVariableMessageHandler()
            : base(PowerVisionProtoBufferTypes.eGetVariableMessage,
                PowerVisionProtoBufferTypes.eGetVariableMessageReceipt)
        {
            ConnectionTimeout = 2500;
            SendTimeout = 2500;
            ReceiptTimeout = 2500;
            SendDescription = "Requesting Variable Data";
            ReceiptDescription = "Waiting for Variable Data";
        }
    }
}
