/*
 * Wraps a received MQTT message with its topic and, once a caller supplies JSON and a topic type,
 * that JSON deserialized into the type's DTO. ApplyResponseDto sets the topic's response type,
 * stores the DTO and keeps the JSON, which Message then returns in place of the raw payload.
 */
using System;
using System.Collections.Generic;
using MQTTnet;
using MQTTnet.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace DalleVik.RemoteOperations.Models;

public class RemoteOpsMessageReceivedArgs
{
    public MqttApplicationMessageReceivedEventArgs ApplicationMessageReceivedEventArgs { get; protected set; }
    public RemoteOpsTopic Topic { get; protected set; }
    
    // Depending on consumer service subscriptions, the service is expected to know how to correctly parse inbound JSON
    private string appliedJsonMessage = string.Empty;
    public string Message
    {
        // Until a DTO has been applied, the raw payload is decoded to a string; the
        // null-conditional steps yield null if the event args or message is missing.
        get => string.IsNullOrEmpty(appliedJsonMessage)
            ? ApplicationMessageReceivedEventArgs?
                .ApplicationMessage?
                .ConvertPayloadToString()
            : appliedJsonMessage;
    }
    public object ResponseDto { get; protected set; }
    public List<IRemoteOpsAdditionalProp> AdditionalProperties { get; protected set; } = new List<IRemoteOpsAdditionalProp>();
    
    public RemoteOpsMessageReceivedArgs(MqttApplicationMessageReceivedEventArgs args)
    {
        ApplicationMessageReceivedEventArgs = args;
        // Unlike the Message getter, this reads args.ApplicationMessage.Topic directly, so args
        // and its message must not be null.
        Topic = new RemoteOpsTopic()
        {
            Topic = args.ApplicationMessage.Topic
        };
    }

    public object ApplyResponseDto(string json, RemoteOpsTopicType remoteOpsTopicType)
    {
        object result = null;
        try
        {
            if (Topic != null)
                Topic.ResponseTopicType = remoteOpsTopicType;
            // If deserializing throws, null is returned and the earlier DTO and stored JSON stay
            // as they were, but the response type set just above remains changed.
            ResponseDto = JsonConvert.DeserializeObject(json, remoteOpsTopicType.DtoType);
            appliedJsonMessage = json;
            result = ResponseDto;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return result;
    }
}
