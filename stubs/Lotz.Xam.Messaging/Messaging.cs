// Stand-in for Lotz.Xam.Messaging (Xam.Plugins.Messaging): an email that would be sent is written to the console.
using System;

namespace Lotz.Xam.Messaging
{
    public interface IEmailMessage
    {
        string To { get; }
        string Subject { get; }
        string Message { get; }
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(IEmailMessage email);
    }

    public static class MessagingPlugin
    {
        public static IEmailTask EmailMessenger { get; } = new ConsoleEmailTask();

        private sealed class ConsoleEmailTask : IEmailTask
        {
            /// <summary>
            /// Always true here; the plugin reports whether the device can send email.
            /// </summary>
            public bool CanSendEmail => true;

            public void SendEmail(IEmailMessage email) => Console.WriteLine($"[EMAIL] to {email.To}: {email.Subject}\n{email.Message}");
        }
    }

    public class EmailMessageBuilder
    {
        private readonly Email email = new Email();

        public EmailMessageBuilder To(string to)
        {
            email.To = string.IsNullOrEmpty(email.To) ? to : email.To + ";" + to;
            return this;
        }

        public EmailMessageBuilder Subject(string subject)
        {
            email.Subject = subject;
            return this;
        }

        public EmailMessageBuilder Body(string body)
        {
            email.Message = body;
            return this;
        }

        public IEmailMessage Build() => email;

        private sealed class Email : IEmailMessage
        {
            public string To { get; set; }
            public string Subject { get; set; }
            public string Message { get; set; }
        }
    }
}
