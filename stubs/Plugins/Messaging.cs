// Stand-in for Plugin.Messaging: the phone dialer and the email app (what the device opened: StandIns.DeviceState.RecordOpened).
using System;
using System.Collections.Generic;
using System.Net.Mail;
using StandIns;

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface IEmailMessage
    {
        List<string> To { get; }
        List<string> Cc { get; }
        List<string> Bcc { get; }
        string Subject { get; }
        string Message { get; }
    }

    public interface IEmailTask
    {
        void SendEmail(IEmailMessage email);
    }

    public class EmailSettings
    {
        /// <summary>When on, the builder refuses malformed addresses.</summary>
        public bool UseStrictMode { get; set; }
    }

    public class MessagingSettings
    {
        public EmailSettings Email { get; } = new EmailSettings();
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
        IEmailTask EmailMessenger { get; }
        MessagingSettings Settings();
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; set; } = new DeviceMessaging();
    }

    public class EmailMessageBuilder
    {
        private readonly DeviceEmail _email = new DeviceEmail();

        public EmailMessageBuilder To(string to) => AddAddress(_email.To, to);
        public EmailMessageBuilder Cc(string cc) => AddAddress(_email.Cc, cc);
        public EmailMessageBuilder Bcc(string bcc) => AddAddress(_email.Bcc, bcc);

        public EmailMessageBuilder Subject(string subject)
        {
            _email.Subject = subject ?? string.Empty;
            return this;
        }

        public EmailMessageBuilder Body(string body)
        {
            _email.Message = body ?? string.Empty;
            return this;
        }

        public IEmailMessage Build() => _email;

        private EmailMessageBuilder AddAddress(List<string> list, string address)
        {
            if (!string.IsNullOrWhiteSpace(address))
            {
                if (CrossMessaging.Current.Settings().Email.UseStrictMode && !MailAddress.TryCreate(address, out _))
                {
                    throw new ArgumentException("Invalid email address: " + address, nameof(address));
                }
                list.Add(address);
            }
            return this;
        }
    }

    internal class DeviceEmail : IEmailMessage
    {
        public List<string> To { get; } = new List<string>();
        public List<string> Cc { get; } = new List<string>();
        public List<string> Bcc { get; } = new List<string>();
        public string Subject { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
    }

    internal class DeviceMessaging : IMessaging, IPhoneCallTask, IEmailTask
    {
        private readonly MessagingSettings _settings = new MessagingSettings();

        public IPhoneCallTask PhoneDialer => this;
        public IEmailTask EmailMessenger => this;
        public MessagingSettings Settings() => _settings;

        /// <summary>
        /// Always true in this stub, whereas the plugin reports whether the device can actually
        /// place calls, and gives false on one without telephony.
        /// </summary>
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number, string name = null) =>
            DeviceState.RecordOpened(name == null ? "call: " + number : $"call: {number} ({name})");

        public void SendEmail(IEmailMessage email) =>
            DeviceState.RecordOpened($"email: {string.Join(",", email.To)} cc={string.Join(",", email.Cc)} bcc={string.Join(",", email.Bcc)} subject={email.Subject} body={email.Message}");
    }
}
