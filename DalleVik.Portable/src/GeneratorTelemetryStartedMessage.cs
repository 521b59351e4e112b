/*
 * No payload; the message type by itself conveys the event.
 */
namespace DalleVik.Portable
{
    public class GeneratorTelemetryStartedMessage
    {
        public GeneratorTelemetryStartedMessage()
        {

        }
    }
}
