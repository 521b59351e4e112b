/*
 * Two handler types that bind a request and receipt contract to their message-type identifiers.
 * Each also presets the timeouts and the progress texts held by the base
 * ProtobufferConduitMessage.
 */
using DalleVik.Portable.Ivi.Dortabex.V2017;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    /// <summary>
    /// Specific handler for carrying out SetFile messages
    /// </summary>
    public class SetFileMessageHandler : ProtobufferConduitMessage<SetFileMessage, SetFileMessageReceipt>
    {
        public const string FirmwareFileName = "update.pv1";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SetFileMessageHandler()
            : base(PowerVisionProtoBufferTypes.eSetFileMessage, PowerVisionProtoBufferTypes.eSetFileMessageReceipt)
        {
            // Set in the constructor, so every new handler starts with the same 2500 limits, which
            // a caller can change before sending.
            this.ConnectionTimeout = 2500;
            this.SendTimeout = 2500;
            this.ReceiptTimeout = 2500;
            this.SendDescription = "Uploading Package";
            this.ReceiptDescription = "Waiting for Response";

        }
    }

    /// <summary>
    /// Same pattern for variable updates, with its own pair of message-type identifiers and its own
    /// progress texts.
    /// </summary>
    public class SetVariableMessageHandler : ProtobufferConduitMessage<SetVariableMessage, SetVariableMessageReceipt>
    {        
        public SetVariableMessageHandler()
        : base(PowerVisionProtoBufferTypes.eSetVariableMessage, PowerVisionProtoBufferTypes.eSetVariableMessageReceipt)
        {
            this.ConnectionTimeout = 2500;
            this.SendTimeout = 2500;
            this.ReceiptTimeout = 2500;
            this.SendDescription = "Sending Variable Data";
            this.ReceiptDescription = "Waiting for Result";
        }
    }
}
