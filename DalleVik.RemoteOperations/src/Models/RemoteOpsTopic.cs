using System;

namespace DalleVik.RemoteOperations.Models
{
    /// <summary>
    /// Pairs an operation key with the Dto type that incoming messages on a topic are converted to.
    /// </summary>
    public class RemoteOpsTopicType
    {
        public string OperationKey { get; set; }//for organizational purposes
        public Type DtoType { get; set; }//the type expected for a message to arrive from the topic
    }
    
    public class RemoteOpsTopic
    {
        /// <summary>
        /// Null, or a null DtoType, leaves the message unconverted.
        /// </summary>
        public RemoteOpsTopicType ResponseTopicType { get; set; }//messages arriving from the TCU/cloud will need to know what it is they are handling

        public string Topic { get; set; }
    }
}
