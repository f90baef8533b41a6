// Stand-in for Limilabs Mail.dll (not served here): sends over SMTP with MailKit. No Limilabs code.
using System;
using System.Linq;
using System.Security.Authentication;
using Limilabs.Mail;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Limilabs.Client.SMTP
{
    public enum SendMessageStatus
    {
        Success
    }

    public class SendMessageResult
    {
        public SendMessageStatus Status { get; internal set; }
    }

    // A server's refusal; the message starts with the server's three-digit reply code
    public class SmtpResponseException : Exception
    {
        public SmtpResponseException(string sMessage) : base(sMessage)
        {
        }
    }

    public class SSLConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; }
    }

    // The message and its envelope
    public class SmtpMail
    {
        internal MimeMessage Message;

        // The envelope sender (MAIL FROM)
        public string From { get; set; }

        public static SmtpMail CreateFrom(IMail mail)
        {
            MimeMessage message = ((Mail.Mail)mail).Message;
            return new SmtpMail { Message = message, From = message.From.Mailboxes.First().Address };
        }
    }

    public class Smtp : IDisposable
    {
        readonly SmtpClient client = new SmtpClient();
        string sHost;
        int nPort;

        public SSLConfiguration SSLConfiguration { get; } = new SSLConfiguration();

        /// <summary>
        /// Both timeouts set MailKit's single Timeout, so whichever is set last applies to sending
        /// and receiving alike. Mail.dll keeps the two timeouts apart.
        /// </summary>
        public TimeSpan SendTimeout
        {
            set => client.Timeout = (int)value.TotalMilliseconds;
        }

        public TimeSpan ReceiveTimeout
        {
            set => client.Timeout = (int)value.TotalMilliseconds;
        }

        public void Connect(string sHost, int nPort, bool bUseSsl)
        {
            this.sHost = sHost;
            this.nPort = nPort;
            client.SslProtocols = SSLConfiguration.EnabledSslProtocols;
            client.Connect(sHost, nPort, bUseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        // MailKit takes STARTTLS only while it connects: connect again with it
        public void StartTLS()
        {
            client.Disconnect(true);
            client.Connect(sHost, nPort, SecureSocketOptions.StartTls);
        }

        public void UseBestLogin(string sUser, string sPassword)
        {
            client.Authenticate(sUser, sPassword);
        }

        public SendMessageResult SendMessage(SmtpMail mail)
        {
            try
            {
                client.Send(mail.Message, MailboxAddress.Parse(mail.From), mail.Message.To.Mailboxes);
                return new SendMessageResult { Status = SendMessageStatus.Success };
            }
            catch (SmtpCommandException ex)
            {
                throw new SmtpResponseException((int)ex.StatusCode + " " + ex.Message);
            }
        }

        public void Close()
        {
            client.Disconnect(true);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
