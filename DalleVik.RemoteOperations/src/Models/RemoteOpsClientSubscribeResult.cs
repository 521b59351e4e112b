/*
 * Holds the outcome of an MQTT subscribe call: either the server's result or the exception it
 * raised, each set by its own constructor and read-only outside subclasses.
 */
using System;
using MQTTnet;

namespace DalleVik.RemoteOperations.Models;

public class RemoteOpsClientSubscribeResult
{
    public MqttClientSubscribeResult ServerResult { get; protected set; }
    public Exception Exception { get; protected set; }
    
    public RemoteOpsClientSubscribeResult() { }
    
    public RemoteOpsClientSubscribeResult(MqttClientSubscribeResult serverResult) : this()
    {
        ServerResult = serverResult;
    }
    
    public RemoteOpsClientSubscribeResult(Exception exception) : this()
    {
        Exception = exception;
    }
}
