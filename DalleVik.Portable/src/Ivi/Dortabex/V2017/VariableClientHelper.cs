using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    /// <summary>
    /// A process-wide cache of the display's variables, as StringClientHelper is of its strings: Refresh stores the
    /// conduit and the device's variable map, Fetch reads every mapped value, SetVariable writes one.
    /// </summary>
    public static class VariableClientHelper
    {
        static readonly Dictionary<int, double> values = new Dictionary<int, double>();
        static List<VariableInfo> variableMaps = new List<VariableInfo>();
        static Dortabex2017IviHandler btconduit;

        sealed class SetVariableMessageHandler : ProtobufferConduitMessage<SetVariableMessage, SetVariableMessageReceipt>
        {
            public SetVariableMessageHandler() : base(PowerVisionProtoBufferTypes.eSetVariableMessage, PowerVisionProtoBufferTypes.eSetVariableMessageReceipt)
            {
                ConnectionTimeout = SendTimeout = ReceiptTimeout = 2500;
            }
        }

        static Task Send(IProtobufferMessageHandler message) =>
            AppIoC.Resolve<IThreadInvocationHelper>().InvokeOnBackgroundThread(() => btconduit.SendProtoMessage(message));

        /// <summary>
        /// Reads the current value of every mapped variable; false when the display did not answer.
        /// </summary>
        public static async Task<bool> Fetch()
        {
            var message = new GetVariableMessageHandler();
            message.SendMessage.UseVariableList = true;
            message.SendMessage.VariableList.AddRange(variableMaps.Select(v => v.Key));
            await Send(message);
            if (message.ReceiptMessage?.Status != MessageStatus.Success)
                return false;
            foreach (var value in message.ReceiptMessage.CurrentValues.Where(v => v.IsValid))
                values[value.Key] = value.Value;
            return true;
        }

        /// <summary>
        /// The fetched values of the named variables, in the order asked; empty while one of them has no value.
        /// </summary>
        public static double[] GetVariables(params string[] names)
        {
            var found = names.Select(n => variableMaps.Find(v => v.Name == n)).Select(v => v != null && values.TryGetValue(v.Key, out var value) ? value : (double?)null).ToList();
            return found.All(v => v.HasValue) ? found.Select(v => v.Value).ToArray() : new double[0];
        }

        /// <summary>
        /// Writes a variable on the display; true when the display took it.
        /// </summary>
        public static async Task<bool> SetVariable(string name, double value)
        {
            var variable = variableMaps.Find(v => v.Name == name);
            if (variable == null || btconduit == null)
                return false;
            var message = new SetVariableMessageHandler();
            message.SendMessage.VariableList.Add(new VariableNewValue { Key = variable.Key, Value = value });
            await Send(message);
            if (message.ReceiptMessage?.Status != MessageStatus.Success)
                return false;
            values[variable.Key] = value;
            return true;
        }

        internal static void Refresh(Dortabex2017IviHandler conduit)
        {
            btconduit = conduit;
            values.Clear();
            variableMaps = conduit.DeviceInfo.VariableMap.ToList();
        }
    }
}
