/*
 * Carries an analytics action name together with a sender name, taken either directly as a string
 * or from the sender object's runtime type.
 */
using Lotz.Xam.Messaging;

namespace DalleVik.Portable
{
	public class AnalyticsTrackedMessage
	{
		string analyticsAction;
		string messageSenderName;

		public string AnalyticsAction { get { return analyticsAction; } set { analyticsAction = value; } }
		public string MessageSenderName { get { return messageSenderName; } set { messageSenderName = value; } }

		public AnalyticsTrackedMessage(object sender, string actionName)
		{
			// Uses the runtime type, so a subclass instance reports its own full type name; sender
			// must be non-null.
			var t = sender.GetType();
			MessageSenderName = t.ToString();
			AnalyticsAction = actionName;
		}

		public AnalyticsTrackedMessage(string senderName, string actionName)
		{
			MessageSenderName = senderName;
			AnalyticsAction = actionName;
		}
	}
}
