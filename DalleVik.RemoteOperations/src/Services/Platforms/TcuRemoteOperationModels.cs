/*
 * Holds the arguments for vehicle command and subscription calls. TcuSubscriptionArgs turns one
 * subscription operation and a set of VINs into per-VIN topic strings. Each topic is tagged with
 * the operation's name and the contract type its messages map to. The list is built on the first
 * read of Topics and cached after that. ParseVehicleVinFromMessage does the reverse: it finds
 * where the "{0}" placeholder sits in the operation's format and reads the segment at the same
 * position in a received topic.
 */
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.RemoteOperations.Services.Platforms
{
    public class TcuCommandCodeArgs : IRemoteOpsCommandCodeArgs
    {
        public string Vin { get; protected set; }

        public IEnumerable<VehicleCommandCodes> CommandCodes { get; protected set; }

        /// <summary>
        /// Both values are stored exactly as passed, with no null or emptiness checks.
        /// </summary>
        public TcuCommandCodeArgs(string vin, IEnumerable<VehicleCommandCodes> commandCodes)
        {
            Vin = vin;
            CommandCodes = commandCodes;
        }
    }

    public class TcuSubscriptionArgs : IRemoteOpsSubscriptionArgs
    {
        /// <summary>
        /// Every member of the enum is listed here, so the Contains checks in Topics and
        /// GetTopicsForVehicleUpdates pass for each defined value; only a value cast from an
        /// undefined integer fails them.
        /// </summary>
        public static readonly List<TcuSubscriptionOperations> VehicleSubscriptionOperations = new List<TcuSubscriptionOperations>
        {
            TcuSubscriptionOperations.Alerts,
            TcuSubscriptionOperations.Location,
            TcuSubscriptionOperations.Rides,
            TcuSubscriptionOperations.Telemetry,
            TcuSubscriptionOperations.RemoteCommandEligibility,
            TcuSubscriptionOperations.RemoteCommandUpdates
        };

        /// <summary>
        /// Telemetry is the first member and so the default, which means an instance built with
        /// only a handler subscribes to the telemetry format unless SubscriptionOperation is set.
        /// </summary>
        public enum TcuSubscriptionOperations
        {
            Telemetry,
            Location,
            Rides,
            Alerts,
            RemoteCommandUpdates,
            RemoteCommandEligibility
        }
        /// <summary>
        /// In each format the placeholder is the whole second slash-separated segment, which is
        /// what ParseVehicleVinFromMessage relies on to locate the VIN.
        /// </summary>
        public const string TopicFormatTelemetry = "vin/{0}/tel";
        public const string TopicFormatLocation = "vin/{0}/loc";
        public const string TopicFormatRides = "vin/{0}/ride/evn";
        public const string TopicFormatAlerts = "vin/{0}/alr";
        public const string TopicFormatRemoteCommandUpdates = "vin/{0}/rc/upd";
        public const string TopicFormatRemoteCommandEligibility = "vin/{0}/rc/elg";
        /// <summary>
        /// Stays null until Topics is first read.
        /// </summary>
        private List<RemoteOpsTopic> topicList;

        /// <summary>
        /// A list of topics that are to be subscribed to/unsubscribed from, dependant on the value of <see cref="SubscriptionOperation"/>
        /// </summary>
        public List<RemoteOpsTopic> Topics
        {
            get
            {
                // The list is built only once, so SubscriptionOperation and Vins must be set
                // first; later changes to either are not reflected. An empty result is cached as
                // well.
                if (topicList == null)
                {
                    var topics = new List<RemoteOpsTopic>();
                    if (VehicleSubscriptionOperations.Contains(SubscriptionOperation))
                        topics.AddRange(
                            GetTopicsForVehicleUpdates(SubscriptionOperation)
                        );
                    topicList = topics;
                }

                return topicList;
            }
        }

        /// <summary>
        /// The specific operation we're performing on Subscribing to Vehicle updates
        /// </summary>
        public TcuSubscriptionOperations SubscriptionOperation { get; set; }

        /// <summary>
        /// A handler instance to handle messages related to this specific operation
        /// </summary>
        public IRemoteOpsMessageHandler OperationMessageHandler { get; set; }

        /// <summary>
        /// A list of vins that we want to base our subscription off of, if applicable
        /// </summary>
        public List<string> Vins { get; set; } = new List<string>();

        public TcuSubscriptionArgs(IRemoteOpsMessageHandler operationsMessageHandler = null)
        {
            OperationMessageHandler = operationsMessageHandler;
        }

        /// <summary>
        /// A null or empty vins sequence leaves Vins as its initial empty list.
        /// </summary>
        public TcuSubscriptionArgs(TcuSubscriptionOperations subscriptionOperation, IEnumerable<string> vins, IRemoteOpsMessageHandler operationsMessageHandler = null) : this(operationsMessageHandler)
        {
            this.SubscriptionOperation = subscriptionOperation;
            if (vins?.Any() == true)
                Vins.AddRange(vins);
        }

        /// <summary>
        /// Helper method to parse out a vehicle vin from a received topic and message
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string ParseVehicleVinFromMessage(RemoteOpsMessageReceivedArgs message)
        {
            var vin = string.Empty;

            // A null message, null topic or empty topic string all yield an empty VIN.
            if (string.IsNullOrEmpty(message?.Topic?.Topic))
                return vin;

            var messageTopic = message.Topic.Topic;

            var outputFormat = "{0}";

            // For example, "vin/ABC123/tel" splits into ["vin","ABC123","tel"] and the Telemetry
            // format splits into ["vin","{0}","tel"], so the placeholder index is 1 and the result
            // is "ABC123". The other segments are not compared, so a topic belonging to another
            // operation still yields its second segment.
            var topicArray = messageTopic.Split('/');

            var formatArray = new string[] { };
            switch (this.SubscriptionOperation)
            {
                case TcuSubscriptionOperations.Telemetry:
                    formatArray = TopicFormatTelemetry.Split('/');
                    break;
                case TcuSubscriptionOperations.Location:
                    formatArray = TopicFormatLocation.Split('/');
                    break;
                case TcuSubscriptionOperations.Rides:
                    formatArray = TopicFormatRides.Split('/');
                    break;
                case TcuSubscriptionOperations.Alerts:
                    formatArray = TopicFormatAlerts.Split('/');
                    break;
                case TcuSubscriptionOperations.RemoteCommandUpdates:
                    formatArray = TopicFormatRemoteCommandUpdates.Split('/');
                    break;
                case TcuSubscriptionOperations.RemoteCommandEligibility:
                    formatArray = TopicFormatRemoteCommandEligibility.Split('/');
                    break;
            }

            // If no case matched, formatArray stays empty, IndexOf returns -1 and the empty string
            // is returned.
            var parseIndex = Array.IndexOf(formatArray, outputFormat);

            // The length check covers topics with too few segments; for example, "vin" alone has
            // no index 1 and yields an empty VIN.
            if (parseIndex >= 0 && topicArray.Length > parseIndex)
                vin = topicArray[parseIndex];

            return vin;
        }

        /// <summary>
        /// Gets the list of topics to subscribe to or unsubscribe from given <paramref name="operation"/>
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        protected IEnumerable<RemoteOpsTopic> GetTopicsForVehicleUpdates(TcuSubscriptionOperations operation)
        {
            var topics = new List<RemoteOpsTopic>();
            // With no VINs there is nothing to format, so an empty list is returned.
            if (!VehicleSubscriptionOperations.Contains(operation) || !Vins.Any())
                return topics;

            var format = string.Empty;
            Type dtoType = null;
            switch (operation)
            {
                case TcuSubscriptionOperations.Telemetry:
                    format = TopicFormatTelemetry;
                    dtoType = typeof(TelemetryUpdateContract);
                    break;
                case TcuSubscriptionOperations.Location:
                    format = TopicFormatLocation;
                    dtoType = typeof(LocationUpdateContract);
                    break;
                // No contract type is set for Rides, so its topics carry a null DtoType.
                case TcuSubscriptionOperations.Rides:
                    format = TopicFormatRides;
                    break;
                case TcuSubscriptionOperations.Alerts:
                    format = TopicFormatAlerts;
                    dtoType = typeof(AlertNotificationContract);
                    break;
                case TcuSubscriptionOperations.RemoteCommandUpdates:
                    format = TopicFormatRemoteCommandUpdates;
                    dtoType = typeof(VehicleCommandUpdateContract);
                    break;
                case TcuSubscriptionOperations.RemoteCommandEligibility:
                    format = TopicFormatRemoteCommandEligibility;
                    dtoType = typeof(VehicleCommandEligibilityContract);
                    break;
            }

            // The format is empty only when no case matched the operation.
            if (string.IsNullOrEmpty(format))
                return topics;


            // One topic is added per VIN in list order, and duplicate VINs give duplicate topics.
            // For Location and VIN "ABC123", this gives OperationKey "Location" and topic
            // "vin/ABC123/loc".
            foreach (var vin in Vins)
                topics.Add(new RemoteOpsTopic
                {
                    ResponseTopicType = new RemoteOpsTopicType { OperationKey = operation.ToString(), DtoType = dtoType },
                    Topic = string.Format(format, vin)
                });

            return topics;
        }
    }
}
