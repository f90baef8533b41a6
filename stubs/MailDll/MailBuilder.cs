// Stand-in for Limilabs Mail.dll (not served here): builds the message with MimeKit. No Limilabs code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using MimeKit;
using MimeKit.IO;
using MimeKit.Text;

namespace Limilabs.Mail
{
    public interface IMail
    {
        long EstimateTransportSize();
        string GetTextFromHtml();
    }

    internal class Mail : IMail
    {
        internal readonly MimeMessage Message;

        internal Mail(MimeMessage message)
        {
            Message = message;
        }

        // The size of the message as it goes over SMTP: CRLF line ends, 7-bit transfer encodings
        public long EstimateTransportSize()
        {
            FormatOptions options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Dos;
            Message.Prepare(EncodingConstraint.SevenBit);
            using (MeasuringStream stream = new MeasuringStream())
            {
                Message.WriteTo(options, stream);
                return stream.Length;
            }
        }

        public string GetTextFromHtml()
        {
            return MailBuilder.HtmlToText(Message.HtmlBody ?? "");
        }
    }

    public class MailBuilder
    {
        readonly BodyBuilder body = new BodyBuilder();
        readonly List<KeyValuePair<string, string>> customHeaders = new List<KeyValuePair<string, string>>();
        bool bReadReceipt;

        public List<MailBox> From { get; } = new List<MailBox>();
        public List<MailBox> To { get; } = new List<MailBox>();
        public List<MailBox> ReplyTo { get; } = new List<MailBox>();
        public string Subject { get; set; } = "";
        public string Html { get; set; } = "";
        public string Text { get; set; }
        public bool CreatePlainTextAutomatically { get; set; }
        public string MessageID { get; set; }
        public MimePriority Priority { get; set; } = MimePriority.Normal;

        public void AddCustomHeader(string sName, string sValue)
        {
            customHeaders.Add(new KeyValuePair<string, string>(sName, sValue));
        }

        public void PriorityHigh()
        {
            Priority = MimePriority.High;
        }

        public void RequestReadReceipt()
        {
            bReadReceipt = true;
        }

        // An inline image of the HTML part (multipart/related)
        public MimeData AddVisual(string sPath)
        {
            return new MimeData(body.LinkedResources.Add(sPath));
        }

        public MimeData AddAttachment(string sPath)
        {
            return new MimeData(body.Attachments.Add(sPath));
        }

        public IMail Create()
        {
            MimeMessage message = new MimeMessage();
            message.From.AddRange(From.Select(box => box.Address));
            message.To.AddRange(To.Select(box => box.Address));
            message.ReplyTo.AddRange(ReplyTo.Select(box => box.Address));
            message.Subject = Subject;
            if (!string.IsNullOrEmpty(MessageID))
                message.MessageId = MessageID;
            foreach (KeyValuePair<string, string> header in customHeaders)
                message.Headers.Add(header.Key, header.Value);
            if (Priority == MimePriority.High)
            {
                message.Importance = MessageImportance.High;
                message.XPriority = XMessagePriority.High;
            }
            if (bReadReceipt && From.Count > 0)
                message.Headers.Add(HeaderId.DispositionNotificationTo, From[0].Address.ToString());

            bool bHtml = !string.IsNullOrEmpty(Html);
            body.HtmlBody = bHtml ? Html : null;
            body.TextBody = (bHtml && CreatePlainTextAutomatically) ? HtmlToText(Html) : Text;
            message.Body = body.ToMessageBody();
            return new Mail(message);
        }

        // The text of an HTML document: no tags, scripts, styles or title; whitespace runs made one space
        internal static string HtmlToText(string sHtml)
        {
            StringBuilder text = new StringBuilder();
            HtmlTokenizer tokenizer = new HtmlTokenizer(new StringReader(sHtml));
            bool bSkip = false;

            while (tokenizer.ReadNextToken(out HtmlToken token))
            {
                if (token is HtmlTagToken tag)
                {
                    if (tag.Id == HtmlTagId.Script || tag.Id == HtmlTagId.Style || tag.Id == HtmlTagId.Title)
                        bSkip = !tag.IsEndTag;
                    else if (tag.Id == HtmlTagId.Br || tag.Id == HtmlTagId.P || tag.Id == HtmlTagId.Div || tag.Id == HtmlTagId.TR || tag.Id == HtmlTagId.LI)
                        text.Append("\r\n");
                }
                else if (token is HtmlDataToken data && !bSkip)
                {
                    text.Append(Regex.Replace(data.Data, @"\s+", " "));
                }
            }
            return Regex.Replace(text.ToString(), @" *\r\n *", "\r\n").Trim();
        }
    }
}

namespace Limilabs.Mail.Headers
{
    public class MailBox
    {
        internal readonly MailboxAddress Address;

        // Refuses a malformed address
        public MailBox(string sAddress, string sName)
        {
            if (!Tools.AddressValidator.IsWellFormed(sAddress))
                throw new ArgumentException("Invalid e-mail address: '" + sAddress + "'");
            Address = new MailboxAddress(sName, sAddress);
        }

        public string DomainPart => Address.Domain;
    }
}

namespace Limilabs.Mail.MIME
{
    public enum MimeEncoding
    {
        Base64
    }

    public enum MimePriority
    {
        Normal,
        High
    }

    // A part of the message that the builder made, whose headers the caller sets afterwards
    public class MimeData
    {
        readonly MimeEntity entity;

        internal MimeData(MimeEntity entity)
        {
            this.entity = entity;
        }

        public string ContentId
        {
            get => entity.ContentId;
            set => entity.ContentId = value;
        }

        public MimeEncoding ContentTransferEncoding
        {
            set => ((MimePart)entity).ContentTransferEncoding = ContentEncoding.Base64;
        }
    }
}
