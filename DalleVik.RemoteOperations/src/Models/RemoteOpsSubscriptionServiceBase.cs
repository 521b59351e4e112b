using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DalleVik.RemoteOperations.Models
{
    /// <summary>
    /// Base for services that route incoming TCU or cloud messages to the subscriptions whose topic
    /// lists contain the message topic.
    /// </summary>
    public abstract class RemoteOpsSubscriptionServiceBase
    {
        protected abstract bool showDebugInfo { get; }
        
        //this is called when a message is received from either the TCU or the cloud
        protected void HandleSubscriptionMessageReceived(IEnumerable<IRemoteOpsSubscriptionArgs> currentSubscriptions, RemoteOpsMessageReceivedArgs args, Action<RemoteOpsMessageReceivedArgs> presendProcessArgs = null)
        {
            //finds all subscriptions subscribed to the current event topic 
            //'args.Topic' is the current topic actively. We have to look for it first on the main list of subscriptions
            RemoteOpsTopic topic = args.Topic;
            RemoteOpsTopicType responseTopicType;//looks for 'additional properties' in RequestTopics to generate things like DtoType
            
            // Only the first matching subscription topic that carries a DtoType decides how the
            // message is converted, so every subscriber gets the same Dto.
            IEnumerable<IRemoteOpsSubscriptionArgs> foundSubscriptions = FindAllSubscriptionsContainingTopic(currentSubscriptions , topic.Topic, out responseTopicType);
            if (showDebugInfo)
                Debug.WriteLine($"RemoteOps is handling message: {args.Message} in topic {args.Topic.Topic}.");//debugSwitch
            
            // A null result would skip this return and fail in the foreach below; the finder shown
            // here always returns a list, possibly empty.
            if (foundSubscriptions?.Any() == false)//nothing to respond to, get outta here
                return;
            
            // When no subscription names a DtoType, the message reaches subscribers unconverted.
            if ((responseTopicType?.DtoType) != null)
            {
                if (showDebugInfo)
                    Debug.WriteLine($"Serializing message to Dto: {responseTopicType.DtoType}");//debugSwitch

                //have to convert the message to an expected Dto
                args.ApplyResponseDto(args.Message, responseTopicType);
            }

            // Runs after the Dto is applied and before any subscriber sees the args, so its
            // changes reach every subscription.
            presendProcessArgs?.Invoke(args);
            
            //dump the message to the found subscriptions
            foreach (IRemoteOpsSubscriptionArgs subscription in foundSubscriptions)
                subscription.OperationMessageHandler?.ProcessMessage(args,subscription);

        }

        /// <summary>
        /// Collects every subscription listing the topic, compared by exact, case-sensitive string
        /// equality. The out value is the first non-null ResponseTopicType with a DtoType, in
        /// source order, or null.
        /// </summary>
        protected IEnumerable<T> FindAllSubscriptionsContainingTopic<T>(IEnumerable<T> source, string topic, out RemoteOpsTopicType responseTopicType) where T:IRemoteOpsSubscriptionArgs
        {
            List<T> found = new List<T>();
            RemoteOpsTopicType typeReturn = null;
            
            foreach (var sub in source)
            {
                //'RemoteOpsSubscriptionArgs.Topics' is where subscribed topics are found. 'Topics' can be shared across multiple subscriptions and responses
                if (sub.Topics.Select(a => a.Topic).Contains(topic))
                {
                    //found it!
                    found.Add(sub);

                    if (typeReturn == null)
                        //RemoteOpsTopic.ResponseTopicType is the possible serialization type expected from the incoming messages
                        typeReturn = sub.Topics.FirstOrDefault(a => a.Topic == topic && a.ResponseTopicType?.DtoType != null)
                            ?.ResponseTopicType;
                }
            }

            responseTopicType = typeReturn;
            return found;
        }
        
        /// <summary>
        /// Removes each topic in turn; a subscription left with no topics is dropped from the
        /// source list.
        /// </summary>
        protected void RemoveTopicFromSubscriptions<T>(List<T> source, IEnumerable<string> topics) where T:IRemoteOpsSubscriptionArgs
        {
            foreach(string topic in topics)
                RemoveTopicFromSubscriptions(source,topic);
        }
        
        protected void RemoveTopicFromSubscriptions<T>(List<T> source, string topic) where T:IRemoteOpsSubscriptionArgs
        {
            RemoteOpsTopicType defaultType = null;
            // The out type is not needed here; the finder is reused only for the matching list.
            IEnumerable<T> foundSubscriptions = FindAllSubscriptionsContainingTopic(source, topic, out defaultType);//snag subscriptions containing our topic

            List<T> completelyEmptySubscriptions = new List<T>();

            foreach (T sub in foundSubscriptions)
            {
                // Removes every entry for the topic, including duplicates, in one pass.
                sub.Topics.RemoveAll(a => a.Topic == topic);//remove the topic
                if (!sub.Topics.Any())//we removed the only topic that was left, dump what's left. 
                    completelyEmptySubscriptions.Add(sub);
            }
            
            // Removal is deferred to this second loop because foundSubscriptions is a separate
            // list, and a subscription with no topics could never match again.
            foreach (T S_completelyEmptySubscription in completelyEmptySubscriptions)//remove all subscriptions that are now in an invalid state, if there are any
                source.Remove(S_completelyEmptySubscription);
        }
    }
}
