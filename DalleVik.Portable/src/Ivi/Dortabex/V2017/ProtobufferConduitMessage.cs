/*
 * A generic base that pairs a protobuf request type with its receipt type. The constructor records
 * both wire type codes and creates an empty request. SerializeObject writes SendMessage with
 * protobuf-net, and DeserializeObject replaces ReceiptMessage from a stream.
 */
using System.IO;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public abstract class ProtobufferConduitMessage<MessageT, ReceiptT> : IProtobufferMessageHandler
        where MessageT : class, new ()
        where ReceiptT : class
    {
        public ProtobufferConduitMessage(PowerVisionProtoBufferTypes sendType,
            PowerVisionProtoBufferTypes receiptType)
        {
            SendMessageType = sendType;
            ReceiptMessageType = receiptType;
            // The new() constraint lets every handler start with a non-null request that callers
            // can fill in.
            SendMessage = new MessageT();
        }
        public string SendDescription { get; set; }
        public string ReceiptDescription { get; set; }

        object IProtobufferMessageHandler.SendMessageObject { get { return SendMessage; } }
        /// <summary>
        /// Stays null until DeserializeObject has run.
        /// </summary>
        object IProtobufferMessageHandler.ReceiptMessageObject { get { return ReceiptMessage; } }

        public PowerVisionProtoBufferTypes SendMessageType { get; private set; }
        public PowerVisionProtoBufferTypes ReceiptMessageType { get; private set; }


        public Stream FileData { get; set; }

        public MessageT SendMessage { get; set; }
        public ReceiptT ReceiptMessage { get; set; }

        public int ConnectionTimeout { get; set; }
        public int SendTimeout { get; set; }
        public int ReceiptTimeout { get; set; }

        public void SerializeObject(MemoryStream protoStream)
        {
            // Writes at the stream's current position, so the caller places and rewinds the
            // stream.
            Serializer.Serialize(protoStream, SendMessage);
        }

        public void DeserializeObject(MemoryStream objectStream)
        {
            // Reads from the current position to the end of the stream, so the stream should hold
            // only the receipt body.
            ReceiptMessage = Serializer.Deserialize<ReceiptT>(objectStream);
        }
    }
}
