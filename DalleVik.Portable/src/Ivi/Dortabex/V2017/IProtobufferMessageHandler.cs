/*
 * Describes one protobuf send-and-receipt exchange. It carries the two message types and their
 * descriptions, the connection, send and receipt timeouts, the objects sent and received, and file
 * data. Its methods serialize into a MemoryStream and deserialize from one.
 */
namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public interface IProtobufferMessageHandler
    {
        string SendDescription { get; set; }
        string ReceiptDescription { get; set; }
        PowerVisionProtoBufferTypes SendMessageType { get; }
        PowerVisionProtoBufferTypes ReceiptMessageType { get; }
        int ConnectionTimeout { get; }
        int SendTimeout { get; }
        int ReceiptTimeout { get; }
        object SendMessageObject { get; }
        object ReceiptMessageObject { get; }
        System.IO.Stream FileData { get; set; }

        void SerializeObject(System.IO.MemoryStream protoStream);
        void DeserializeObject(System.IO.MemoryStream objectStream);
    }
}
