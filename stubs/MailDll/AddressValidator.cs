// Stand-in for Limilabs Mail.dll (not served here): checks addresses with MimeKit, DnsClient and SMTP.
// MAILDLL_DNS_SERVER (ip or ip:port) points the MX look-up at a DNS server, else the system's resolver;
// MAILDLL_SMTP_PORT sets the port of the MX host's SMTP server, else 25. No Limilabs code.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DnsClient;
using MimeKit;

namespace Limilabs.Mail.Tools
{
    public enum AddressValidationResult
    {
        Valid,
        InvalidFormat,
        NoDnsRecord,
        NoServer,
        NoRecipient
    }

    public class AddressValidator
    {
        internal static bool IsWellFormed(string sAddress)
        {
            return MailboxAddress.TryParse(sAddress, out MailboxAddress box)
                && box.Address == sAddress && box.LocalPart.Length > 0 && box.Domain.Length > 0;
        }

        public AddressValidationResult ValidateFormat(string sAddress)
        {
            return IsWellFormed(sAddress) ? AddressValidationResult.Valid : AddressValidationResult.InvalidFormat;
        }

        // The domain's MX record, then SMTP to the MX host up to RCPT TO
        public AddressValidationResult ValidateMX(string sAddress)
        {
            if (!IsWellFormed(sAddress))
                return AddressValidationResult.InvalidFormat;

            string sDnsServer = Environment.GetEnvironmentVariable("MAILDLL_DNS_SERVER");
            string[] sServerParts = (sDnsServer ?? "").Split(':');
            LookupClient lookup = string.IsNullOrEmpty(sDnsServer) ? new LookupClient()
                : new LookupClient(new IPEndPoint(IPAddress.Parse(sServerParts[0]), sServerParts.Length > 1 ? int.Parse(sServerParts[1]) : 53));

            string sDomain = sAddress.Substring(sAddress.LastIndexOf('@') + 1);
            var mx = lookup.Query(sDomain, QueryType.MX).Answers.MxRecords().OrderBy(record => record.Preference).FirstOrDefault();
            if (mx == null)
                return AddressValidationResult.NoDnsRecord;

            string sHost = mx.Exchange.Value.TrimEnd('.');
            IPAddress ip = lookup.Query(sHost, QueryType.A).Answers.ARecords().Select(record => record.Address).FirstOrDefault();
            if (!int.TryParse(Environment.GetEnvironmentVariable("MAILDLL_SMTP_PORT"), out int nPort))
                nPort = 25;

            using (TcpClient tcp = new TcpClient { ReceiveTimeout = 30000, SendTimeout = 30000 })
            {
                try
                {
                    if (ip != null)
                        tcp.Connect(ip, nPort);
                    else
                        tcp.Connect(sHost, nPort);
                }
                catch (SocketException)
                {
                    return AddressValidationResult.NoServer;
                }

                StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.ASCII);
                StreamWriter writer = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                if (ReplyClass(reader) != 2)
                    return AddressValidationResult.NoServer;

                writer.WriteLine("HELO " + Dns.GetHostName());
                ReplyClass(reader);
                writer.WriteLine("MAIL FROM:<>");
                ReplyClass(reader);
                writer.WriteLine("RCPT TO:<" + sAddress + ">");
                int nRcptReply = ReplyClass(reader);
                writer.WriteLine("QUIT");

                return (nRcptReply == 2) ? AddressValidationResult.Valid : AddressValidationResult.NoRecipient;
            }
        }

        // Reads one reply, its continuation lines too, and returns the first digit of its code
        static int ReplyClass(StreamReader reader)
        {
            string sLine;
            do
                sLine = reader.ReadLine();
            while (sLine != null && sLine.Length > 3 && sLine[3] == '-');

            return (sLine == null || sLine.Length == 0) ? 0 : sLine[0] - '0';
        }
    }
}
