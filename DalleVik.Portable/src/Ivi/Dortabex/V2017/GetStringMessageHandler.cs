/*
 * Sets up the string-data request and receipt pair with its message-type codes. It gives each of
 * the connect, send and receipt timeouts a value of 2500 and sets progress texts.
 */
using System;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public class GetStringMessageHandler : ProtobufferConduitMessage<GetStringMessage, GetStringMessageReceipt>
    {
        public GetStringMessageHandler()
            : base(PowerVisionProtoBufferTypes.eGetStringMessage,
                   PowerVisionProtoBufferTypes.eGetStringMessageReceipt)
        {
            ConnectionTimeout = 2500;
            SendTimeout = 2500;
            ReceiptTimeout = 2500;
            SendDescription = "Requesting String Data";
            ReceiptDescription = "Waiting for String Data";
        }
    }
}
