/*
 * Holds the outcome of an MQTT unsubscribe call: either the server's result or the exception it
 * raised, each set by its own constructor and read-only outside subclasses.
 */
using System;
using MQTTnet;

namespace DalleVik.RemoteOperations.Models;

public class RemoteOpsClientUnsubscribeResult
{
    public MqttClientUnsubscribeResult ServerResult { get; protected set; }
    public Exception Exception { get; protected set; }
    
    public RemoteOpsClientUnsubscribeResult() { }
    
    public RemoteOpsClientUnsubscribeResult(MqttClientUnsubscribeResult serverResult) : this()
    {
        ServerResult = serverResult;
    }
    
    public RemoteOpsClientUnsubscribeResult(Exception exception) : this()
    {
        Exception = exception;
    }
}
