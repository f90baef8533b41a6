/*
 * Sends mail over SMTP for COM clients, either one message or a batch of five at once, reading its
 * settings, sender data and image and attachment paths from the current user's registry. SendMail
 * and SendMails start background tasks and return immediately. Each task rereads the registry,
 * builds a plain-text or HTML message with MailBuilder, connects, can upgrade to TLS, logs in and
 * sends, then reports the outcome through StatusMessage, and the OnSendMailCompleted event fires
 * when the work ends. Mail settings are static fields shared by every instance and task, while
 * image and attachment paths are thread-static. Helper methods validate addresses, probe a URL,
 * search a body file for text and convert a file from ANSI to UTF-8.
 */
using System;
using System.IO;
using System.Net;
using Limilabs.Client.SMTP;
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using Limilabs.Mail.Tools;
using Microsoft.Win32;
using SmtpComponent_MessageID;
using SmtpComponent_StatusMessages;
using SmtpComponent_WordTagsCleaner;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;


namespace SelnoTia
{
    /// <summary>
    /// Exposed to COM with a fixed GUID and an AutoDispatch class interface, so late-bound clients
    /// can call it by name; COM sinks receive OnSendMailCompleted through IMyEvents. Methods
    /// returning int mostly use -1 for success and 0 for failure.
    /// </summary>
    [ComVisible(true)]
    [Guid("29C962FF-C8D3-4FF5-955E-74A5773247D9")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComSourceInterfaces(typeof(IMyEvents))]
    public class SelnoTia
        {
        // The public event that clients can subscribe to
        public event MyEventHandler OnSendMailCompleted;

        /// <summary>
        /// Sends up to five messages in parallel, passing thread numbers 1 to 5 so each send writes
        /// its size and status to its own slot. The document type is read once here, and each send
        /// then rereads all other settings itself. A slot with an empty address, subject or body
        /// path returns 0 straight away, so callers can leave unused slots empty. If the document
        /// type is neither "0" nor "1", no task starts and the returned task completes at once.
        /// </summary>
        public async Task SendMailsX(
                string sMail_ToMailAddr1,
                string sMail_ToName1,
                string sMail_Subject1,
                string sMail_Body_FilePath1,
                string sMail_ToMailAddr2,
                string sMail_ToName2,
                string sMail_Subject2,
                string sMail_Body_FilePath2,
                string sMail_ToMailAddr3,
                string sMail_ToName3,
                string sMail_Subject3,
                string sMail_Body_FilePath3,
                string sMail_ToMailAddr4,
                string sMail_ToName4,
                string sMail_Subject4,
                string sMail_Body_FilePath4,
                string sMail_ToMailAddr5,
                string sMail_ToName5,
                string sMail_Subject5,
                string sMail_Body_FilePath5,
                string sMessageDataID)
        {

            // Only the document type is needed to pick between the text and HTML paths; the full
            // settings are loaded later inside each send.
            ReadMailDocumentTypeFromRegistry();

                if (sMail_DocumentType == "0")
                {
                    // Task.Run runs each send on a thread-pool thread, so the thread-static image
                    // and attachment arrays belong to that pool thread while the send is running.
                    Task<int> task1 = Task.Run(() => SendMail_Text(sMail_ToMailAddr1, sMail_ToName1, sMail_Subject1, sMail_Body_FilePath1, 1));
                    Task<int> task2 = Task.Run(() => SendMail_Text(sMail_ToMailAddr2, sMail_ToName2, sMail_Subject2, sMail_Body_FilePath2, 2));
                    Task<int> task3 = Task.Run(() => SendMail_Text(sMail_ToMailAddr3, sMail_ToName3, sMail_Subject3, sMail_Body_FilePath3, 3));
                    Task<int> task4 = Task.Run(() => SendMail_Text(sMail_ToMailAddr4, sMail_ToName4, sMail_Subject4, sMail_Body_FilePath4, 4));
                    Task<int> task5 = Task.Run(() => SendMail_Text(sMail_ToMailAddr5, sMail_ToName5, sMail_Subject5, sMail_Body_FilePath5, 5));

                    // WhenAll waits for every send; each one catches its own exceptions and
                    // returns 0, so a failure in one slot does not stop the other four.
                    await Task.WhenAll(task1, task2, task3, task4, task5);
                }

                // Both checks run one after the other, but a single value can match only one of
                // them, so at most one group of tasks is started.
                if (sMail_DocumentType == "1")
                {
                    Task<int> taskh1 = Task.Run(() => SendMail_HTML(sMail_ToMailAddr1, sMail_ToName1, sMail_Subject1, sMail_Body_FilePath1, sMessageDataID, 1));
                    Task<int> taskh2 = Task.Run(() => SendMail_HTML(sMail_ToMailAddr2, sMail_ToName2, sMail_Subject2, sMail_Body_FilePath2, sMessageDataID, 2));
                    Task<int> taskh3 = Task.Run(() => SendMail_HTML(sMail_ToMailAddr3, sMail_ToName3, sMail_Subject3, sMail_Body_FilePath3, sMessageDataID, 3));
                    Task<int> taskh4 = Task.Run(() => SendMail_HTML(sMail_ToMailAddr4, sMail_ToName4, sMail_Subject4, sMail_Body_FilePath4, sMessageDataID, 4));
                    Task<int> taskh5 = Task.Run(() => SendMail_HTML(sMail_ToMailAddr5, sMail_ToName5, sMail_Subject5, sMail_Body_FilePath5, sMessageDataID, 5));

                    await Task.WhenAll(taskh1, taskh2, taskh3, taskh4, taskh5);
                }
   
        }


        const bool FROM_METHOD = false;
        const bool FROM_CALLBACK = true;
        /// <summary>
        /// Caps the attachment count and is also added as spare length whenever the image or
        /// attachment arrays are sized.
        /// </summary>
        const int MAX_NR_ATTACHMENTS = 10;
        /// <summary>
        /// Upper limit on inline images read from the registry; a larger NumberOfImages value is
        /// cut down to this.
        /// </summary>
        const int MAX_NR_IMAGES = 250;

        /// <summary>
        /// These settings are static, so all instances and all parallel sends share them. Every
        /// send overwrites them from the registry before it uses them.
        /// </summary>
        static string sLanguage;
        static string sMail_Server;
        static string sMail_Port;
        static int iMail_Port;
        static string sMail_Username;
        static string sMail_Password;
        static int iMail_UseSSL;
        static bool bMail_UseSSL;
        static int iMail_UseTLS;
        static bool bMail_UseTLS;
        static string sMail_LoginMailAddr;
        static string sMail_Charset;
        static string sMail_TransferEncoding;
        static bool bMail_TransferEncoding_QP;
        static string sMail_DocumentType;
        static string sMail_FromName;
        static string sMail_FromMailAddr;
        static string sMail_ReplyToName;
        static string sMail_ReplyToMailAddr;
        static string sMail_ListUnsubscribe;
        static int iMail_Priority;
        static int iMail_ReadReceipt;
        static string sMail_XMailer;

        // Each send thread reads and keeps its own image and attachment paths (SendMails runs five at once)
        [ThreadStatic] static private int iNumberOfImages;
        /// <summary>
        /// Both path arrays are filled from index 1, so index 0 is never set. Each one keeps the
        /// length given by the last resize on the current thread.
        /// </summary>
        [ThreadStatic] static private string[] sImagePath;
        [ThreadStatic] static private int iNumberOfAttachments;
        [ThreadStatic] static private string[] sAttachmentPath;

        /// <summary>
        /// Set by CancelMailDelivery on the caller's thread and read by the worker threads just
        /// before they send; volatile makes those reads see the latest value. SendMail and
        /// SendMails reset it to false.
        /// </summary>
        static volatile bool bCancelMailDelivery;

        /// <summary>
        /// Filled by ValidateEMailAddressesX and copied into the out parameters by
        /// ValidateEMailAddresses once the wait is over.
        /// </summary>
        static int nValidationResult1;
        static int nValidationResult2;
        static int nValidationResult3;
        static int nValidationResult4;
        static int nValidationResult5;


        /// <summary>
        /// Resets the shared static settings to defaults. Because they are static, creating any new
        /// instance also resets the values that other instances see.
        /// </summary>
        public SelnoTia()
            {
            sLanguage = "ENG";
                sMail_Server = "";
                sMail_Port = "25";
                iMail_Port = 25;
                sMail_Username = "";
                sMail_Password = "";
                iMail_UseSSL = 0;
                bMail_UseSSL = false;
                iMail_UseTLS = 0;
                bMail_UseTLS = false;
                sMail_LoginMailAddr = "";
                sMail_Charset = "";
                sMail_TransferEncoding = "1";
                bMail_TransferEncoding_QP = true;
                sMail_DocumentType = "";
                sMail_FromName = "";
                sMail_FromMailAddr = "";
                sMail_ReplyToName = "";
                sMail_ReplyToMailAddr = "";
                sMail_ListUnsubscribe = "";
                iMail_Priority = 0;
                iMail_ReadReceipt = 0;
                sMail_XMailer = "";
            }


        /// <summary>
        /// Removes the characters * &lt; &gt; ( and ) from the server name, so "&lt;abc&gt;"
        /// becomes "abc"; every other character is kept.
        /// </summary>
        private static string CleanServerName(string sServerName)
        {
            return sServerName.Replace("*", "").Replace("<", "").Replace(">", "").Replace("(", "").Replace(")", "");
        }


        /// <summary>
        /// Decodes a value of the form "UNICODE:" followed by semicolon-separated byte numbers as
        /// UTF-16LE text. Substring(8) drops the 8-character prefix that callers have already
        /// checked for. Example: "UNICODE:72;0;105;0;" becomes "72;0;105;0", which gives the bytes
        /// 72,0,105,0 and decodes to "Hi". Any number that cannot be parsed or is above 255 becomes
        /// byte 0.
        /// </summary>
        private static string ConvertStringWithIntegersToUnicodeString(string sStringWithIntegers)
            {
                string sChar;
                string[] sNumbers;
                byte[] bNumbers;

                sChar = sStringWithIntegers.Substring(8);

                // TrimEnd removes every trailing semicolon, so Split does not produce an empty
                // final entry that would turn into a stray zero byte.
                if (sChar.EndsWith(";"))
                    sChar = sChar.TrimEnd(new char[] { ';' });

                sNumbers = sChar.Split(new char[] { ';' });

                bNumbers = new byte[sNumbers.Length];

                for (int i = 0; i < sNumbers.Length; i++)
                {
                    if (!byte.TryParse(sNumbers[i], out bNumbers[i]))
                        bNumbers[i] = 0;
                }

                return System.Text.Encoding.Unicode.GetString(bNumbers);
            }


        /// <summary>
        /// Loads connection and message settings into the static fields. If the key does not exist,
        /// each field keeps its earlier value, which the empty checks below then fill in. The order
        /// at the end matters: the port is parsed after the empty check, and TLS is resolved after
        /// the SSL flag has been set.
        /// </summary>
        private static void ReadMailSettingsFromRegistry()
            {
                RegistryKey rkSettings;

                rkSettings = Registry.CurrentUser.OpenSubKey("Software\\ZenveDex\\MultiMailer\\VerX\\SendMailNET");

                if (rkSettings != null)
                {
                    sLanguage = (string)rkSettings.GetValue("Language", "ENG");

                    sMail_Server = (string)rkSettings.GetValue("Mail_Server", "");
                    sMail_Server = CleanServerName(sMail_Server);

                    sMail_Port = (string)rkSettings.GetValue("Mail_Port", "25");
                    sMail_Username = (string)rkSettings.GetValue("Mail_Username", "");
                    sMail_Password = (string)rkSettings.GetValue("Mail_Password", "");
                    // The direct int casts need DWORD registry values; a value stored as a string
                    // would throw InvalidCastException, which the calling send reports as a
                    // general exception.
                    iMail_UseSSL = (int)rkSettings.GetValue("Mail_UseSSL", 0);
                    iMail_UseTLS = (int)rkSettings.GetValue("Mail_UseTLS", 0);
                    sMail_LoginMailAddr = (string)rkSettings.GetValue("Mail_LoginMailAddr", "");

                    sMail_Charset = (string)rkSettings.GetValue("Mail_Charset", "iso-8859-1");
                    sMail_TransferEncoding = (string)rkSettings.GetValue("Mail_TransferEncoding", "1");
                    sMail_DocumentType = (string)rkSettings.GetValue("Mail_DocumentType", "0");

                    sMail_ListUnsubscribe = (string)rkSettings.GetValue("Mail_ListUnsubscribe", "");
                    iMail_Priority = (int)rkSettings.GetValue("Mail_Priority", 0);
                    iMail_ReadReceipt = (int)rkSettings.GetValue("Mail_ReadReceipt", 0);
                    sMail_XMailer = (string)rkSettings.GetValue("Mail_XMailer", "");

                    rkSettings.Close();
                }

                // Trimming before the length check in the send methods means a value made only of
                // spaces adds no List-Unsubscribe header.
                sMail_ListUnsubscribe = sMail_ListUnsubscribe.Trim();

                if (sLanguage.Length == 0)
                    sLanguage = "ENG";

                if (sMail_Charset.Length == 0)
                    sMail_Charset = "iso-8859-1";

                if (sMail_TransferEncoding.Length == 0)
                    sMail_TransferEncoding = "1";

                if (sMail_DocumentType.Length == 0)
                    sMail_DocumentType = "0";

                if (sMail_Port.Length == 0)
                    sMail_Port = "25";

                // TryParse sets the port to 0 when it fails, so for example "abc" ends up as 25
                // through this branch or the zero check below, while "587" gives 587.
                if (!int.TryParse(sMail_Port, out iMail_Port))
                    iMail_Port = 25;

                bMail_UseSSL = (iMail_UseSSL == 1 ? true : false);
                bMail_UseTLS = (iMail_UseTLS == 1 ? true : false);

                // Quoted-printable is chosen only when the stored value is exactly "1"; any other
                // value turns it off.
                bMail_TransferEncoding_QP = (sMail_TransferEncoding == "1" ? true : false);

                if (iMail_Port == 0)
                    iMail_Port = 25;

                // When both flags are set, TLS wins: the connection opens without implicit SSL and
                // is then upgraded with StartTLS.
                if (bMail_UseTLS)
                    bMail_UseSSL = false;
            }


        /// <summary>
        /// Refreshes only the document type, which decides the format: "0" means plain text and "1"
        /// means HTML. A missing key keeps the previous value, and an empty value becomes "0".
        /// </summary>
        private static void ReadMailDocumentTypeFromRegistry()
            {
                RegistryKey rkSettings;

                rkSettings = Registry.CurrentUser.OpenSubKey("Software\\ZenveDex\\MultiMailer\\VerX\\SendMailNET");

                if (rkSettings != null)
                {
                    sMail_DocumentType = (string)rkSettings.GetValue("Mail_DocumentType", "0");

                    rkSettings.Close();
                }

                if (sMail_DocumentType.Length == 0)
                    sMail_DocumentType = "0";
            }


        /// <summary>
        /// Loads the From and Reply-To data. If the key is missing, the earlier values are kept,
        /// and these are empty strings after construction.
        /// </summary>
        private static void ReadSenderDataFromRegistry()
            {
                RegistryKey rkSettings;

                rkSettings = Registry.CurrentUser.OpenSubKey("Software\\ZenveDex\\MultiMailer\\VerX\\SendMailNET");

                if (rkSettings != null)
                {
                    // The From Name must NOT be null, but it is allowed to be empty
                    sMail_FromName = (string)rkSettings.GetValue("Mail_FromName", "");

                    // A From name with the UNICODE: prefix is stored as byte numbers so that
                    // characters outside the registry's usual text can be kept; it is decoded
                    // here.
                    if (sMail_FromName.StartsWith("UNICODE:"))
                        sMail_FromName = ConvertStringWithIntegersToUnicodeString(sMail_FromName);

                    sMail_FromMailAddr = (string)rkSettings.GetValue("Mail_FromMailAddr", "");

                    sMail_ReplyToName = (string)rkSettings.GetValue("Mail_ReplyToName", "");
                    sMail_ReplyToMailAddr = (string)rkSettings.GetValue("Mail_ReplyToMailAddr", "");

                    rkSettings.Close();
                }
            }


        /// <summary>
        /// Fills the current thread's image path array from the values Image1 to ImageN, with N
        /// capped at MAX_NR_IMAGES. Example: with NumberOfImages = 3 the array is resized to length
        /// 13 and paths go into indexes 1 to 3. A missing key leaves the count and paths from this
        /// thread's last call unchanged.
        /// </summary>
        private static void GetImagePathsFromRegistry(int nThreadNr)
            {
                try
                {
                    RegistryKey reg;
                    reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\ZenveDex\\MultiMailer\\VerX\\SendMailNET");

                    if (reg != null)
                    {
                        object val;
                        val = reg.GetValue("NumberOfImages", 0);

                        if (val != null)
                        {
                            iNumberOfImages = (int) val;

                            if (iNumberOfImages > MAX_NR_IMAGES)
                                iNumberOfImages = MAX_NR_IMAGES;

                            // Array.Resize keeps existing entries and creates the array when it is
                            // null, so the first call on a pool thread also works.
                            Array.Resize(ref sImagePath, iNumberOfImages + MAX_NR_ATTACHMENTS);

                            for (int i = 1; i <= iNumberOfImages; i++)
                            {
                                string sValueName;

                                sValueName = "Image" + i.ToString();

                                val = reg.GetValue(sValueName, "");

                                if (val != null)
                                    sImagePath[i] = (string)val;
                                else
                                    sImagePath[i] = "";
                            }
                        }
                    }
                }
                catch (Exception)
                    {
                        // Any failure, such as a non-DWORD count, is reported as an image file
                        // error for this thread's slot. The count may already have been updated
                        // before the failure.
                        StatusMessage.WriteSendStatusToRegistry_FileError(sLanguage, StatusMessage.FILETYPE_IMAGE, nThreadNr);
                    }
            }


        /// <summary>
        /// Works like GetImagePathsFromRegistry but reads NumberOfAttachments and the values Att1
        /// to AttN, capped at MAX_NR_ATTACHMENTS, into the thread's attachment array.
        /// </summary>
        private static void GetAttachmentPathsFromRegistry(int nThreadNr)
            {
                try
                {
                    RegistryKey reg;
                    reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\ZenveDex\\MultiMailer\\VerX\\SendMailNET");

                    if (reg != null)
                    {
                        object val;
                        val = reg.GetValue("NumberOfAttachments", 0);

                        if (val != null)
                        {
                            iNumberOfAttachments = (int)val;

                            if (iNumberOfAttachments > MAX_NR_ATTACHMENTS)
                                iNumberOfAttachments = MAX_NR_ATTACHMENTS;

                            Array.Resize(ref sAttachmentPath, iNumberOfAttachments + MAX_NR_ATTACHMENTS);

                            for (int i = 1; i <= iNumberOfAttachments; i++)
                            {
                                string sValueName;

                                sValueName = "Att" + i.ToString();

                                val = reg.GetValue(sValueName, "");

                                if (val != null)
                                    sAttachmentPath[i] = (string)val;
                                else
                                    sAttachmentPath[i] = "";
                            }
                        }
                    }
                }
                catch (Exception)
                    {
                        // Reported as an attachment file error for the same thread slot, and the
                        // send then goes on with whatever count and paths were read.
                        StatusMessage.WriteSendStatusToRegistry_FileError(sLanguage, StatusMessage.FILETYPE_ATTACHMENT, nThreadNr);
                    }
            }


        /// <summary>
        /// Records the estimated message size so the caller can read it from the registry. The key
        /// is opened for writing, and nothing is written if it does not exist.
        /// </summary>
        private void WriteSizeOfMessageToRegistry(long nDataSize, int nThreadNr)
            {
                RegistryKey reg;
                reg = Registry.CurrentUser.OpenSubKey("Software\\ZenveDex\\MultiMailer\\VerX\\SendMailNET", true);

                if (reg != null)
                {
                    // Thread 0 (a single send) writes SizeOf_Message, and batch slot 3, for
                    // example, writes SizeOf_Message3.
                    if (nThreadNr == 0)
                        reg.SetValue("SizeOf_Message", nDataSize, RegistryValueKind.DWord);
                    else
                        reg.SetValue("SizeOf_Message" + (nThreadNr).ToString(), nDataSize, RegistryValueKind.DWord);

                    reg.Close();
                }
            }


        /// <summary>
        /// Returns "" for an empty path, the file text on success, or null after a read failure
        /// that has already been reported. Callers check for null to stop the send without writing
        /// a second status.
        /// </summary>
        private static string ReadMailBodyFromFile(string sFilePath, int nThreadNr)
            {
                string sFileText = "";

                if (sFilePath == "")
                    return "";

                try
                {
                    // ISO-8859-1 maps each byte to exactly one character, so any byte sequence
                    // reads without decoding errors.
                    using (StreamReader sr = new StreamReader(sFilePath, System.Text.Encoding.GetEncoding("iso-8859-1")))
                    {
                        sFileText = sr.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    StatusMessage.WriteSendStatusToRegistry_FileError(sLanguage, StatusMessage.FILETYPE_BODY, nThreadNr);
                    return null;
                }

                return sFileText;
            }




        /// <summary>
        /// Builds and sends one HTML message with a plain-text part, inline images and attachments,
        /// and returns -1 on success or 0 otherwise. The flow is: reload settings and paths, check
        /// the inputs, build the message, write its size, connect and authenticate, check for
        /// cancellation, send, and report the outcome through StatusMessage. nErrorPos records the
        /// last stage reached so a general exception can report where it happened.
        /// </summary>
        int SendMail_HTML(string sMail_ToMailAddr,
                    string sMail_ToName,
                    string sMail_Subject,
                    string sMail_Body_FilePath,
                    string sMessageDataID,
                    int nThreadNr)
        {
                long nSizeOfMessage = 0;
                int  nErrorPos = 0;
                Boolean bBadMailAddress = false;

                // All four reads come before anything else so that this send uses the current
                // registry state, including paths written after an earlier send on the same
                // thread.
                ReadMailSettingsFromRegistry();
                ReadSenderDataFromRegistry();
                GetImagePathsFromRegistry(nThreadNr);
                GetAttachmentPathsFromRegistry(nThreadNr);

                // Clears the size slot first, so an early return leaves 0 there and not a size
                // from an earlier send.
                WriteSizeOfMessageToRegistry(0, nThreadNr);

                // These early returns write no send status; only the size slot has been reset.
                if (sMail_ToMailAddr.Length == 0)
                    return 0;

                if (sMail_Subject.Length == 0)
                    return 0;

                if (sMail_Body_FilePath.Length == 0)
                    return 0;

                // An empty display name falls back to the address itself.
                if (sMail_ToName.Length == 0)
                    sMail_ToName = sMail_ToMailAddr;

                try
                    {
                        nErrorPos = 11;
                        var builder = new MailBuilder();

                        nErrorPos = 12;
                        // The flag is true only while the mailboxes are created, so an exception
                        // in that range is reported as a bad address rather than a general error.
                        bBadMailAddress = true;

                        builder.From.Clear();
                        builder.From.Add(new MailBox(sMail_FromMailAddr, sMail_FromName));

                        builder.To.Clear();
                        builder.To.Add(new MailBox(sMail_ToMailAddr, sMail_ToName));

                        if (sMail_ReplyToMailAddr.Length > 0)
                        {
                            builder.ReplyTo.Clear();
                            // The Reply-To address is also used as its display name; the stored
                            // Reply-To name is not used here.
                            builder.ReplyTo.Add(new MailBox(sMail_ReplyToMailAddr, sMail_ReplyToMailAddr));
                        }

                        nErrorPos = 13;
                        bBadMailAddress = false;

                        // The subject may use the same UNICODE: byte-number encoding as the From
                        // name.
                        if (sMail_Subject.StartsWith("UNICODE:"))
                            builder.Subject = ConvertStringWithIntegersToUnicodeString(sMail_Subject);
                        else
                            builder.Subject = sMail_Subject;

                        nErrorPos = 14;
                        string sHtml = ReadMailBodyFromFile(sMail_Body_FilePath, nThreadNr);
                        // A body read error has already been written as a file error, so the send
                        // ends here with 0.
                        if (sHtml == null)
                            return (0);

                        builder.Html = sHtml;

                        // The library creates the plain-text alternative from the HTML.
                        builder.CreatePlainTextAutomatically = true;

                        nErrorPos = 15;
                        if (sMail_XMailer.Length > 0)
                            builder.AddCustomHeader("X-Mailer", sMail_XMailer);
                        else
                            builder.AddCustomHeader("X-Mailer", "ZenveDex Mailing System");

                        if (sMail_ListUnsubscribe.Length > 0)
                            builder.AddCustomHeader("List-Unsubscribe", sMail_ListUnsubscribe);

                        // The Message-ID is built from the domain of the first From address, so
                        // the From mailbox must be added before this line.
                        var sMessageID = MessageID.CreateMessageID_NoBrackets(builder.From[0].DomainPart);
                        builder.MessageID = sMessageID;

                        nErrorPos = 16;
                        if (iMail_Priority == 1)
                            builder.PriorityHigh();
                        else
                            builder.Priority = MimePriority.Normal;

                        nErrorPos = 17;
                        if (iMail_ReadReceipt == 1)
                            builder.RequestReadReceipt();

                        nErrorPos = 18;
                        // Images are added from index 1. The array gets spare length so that index
                        // iNumberOfImages is still inside it.
                        MimeData[] aImage = new MimeData[iNumberOfImages + MAX_NR_ATTACHMENTS];

                        for (int i = 1; i <= iNumberOfImages; i++)
                        {
                            aImage[i] = builder.AddVisual(sImagePath[i]);

                            // Each image gets a Content-ID made from a three-digit counter and the
                            // caller's message data ID, for example image007@ followed by
                            // sMessageDataID for the seventh image, so the HTML can refer to it.
                            aImage[i].ContentId = "image" + i.ToString("D3") + "@" + sMessageDataID;

                            aImage[i].ContentTransferEncoding = MimeEncoding.Base64;
                        }

                        nErrorPos = 19;
                        MimeData[] aAttachment = new MimeData[iNumberOfAttachments + MAX_NR_ATTACHMENTS];

                        for (int i = 1; i <= iNumberOfAttachments; i++)
                        {
                            // AddAttachment loads the file at the stored path. A bad path throws
                            // and is reported as a general exception with nErrorPos 19.
                            aAttachment[i] = builder.AddAttachment(sAttachmentPath[i]);

                            aAttachment[i].ContentTransferEncoding = MimeEncoding.Base64;
                        }

                        nErrorPos = 20;
                        IMail email = builder.Create();

                        var mail = SmtpMail.CreateFrom(email);

                        // A login address replaces only the SMTP envelope sender; the From header
                        // built above stays the same.
                        if (sMail_LoginMailAddr.Length > 0)
                            mail.From = sMail_LoginMailAddr;

                        nErrorPos = 21;
                        // The size is estimated and stored before connecting, so it is available
                        // even when the connection later fails.
                        nSizeOfMessage = email.EstimateTransportSize();
                        WriteSizeOfMessageToRegistry(nSizeOfMessage, nThreadNr);

                        nErrorPos = 22;

                        using (Smtp smtp = new Smtp())
                        {
                            // Only TLS 1.2 is allowed for both implicit SSL and StartTLS.
                            smtp.SSLConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;

                            // This repeats the TLS-over-SSL rule, because the shared flags may
                            // have been changed by another thread since the settings were read.
                            if (bMail_UseTLS)
                                bMail_UseSSL = false;

                            smtp.Connect(sMail_Server, iMail_Port, bMail_UseSSL);

                            // Upgrading before logging in means the credentials are sent over the
                            // encrypted channel.
                            if (bMail_UseTLS)
                                smtp.StartTLS();

                            // Authentication happens only when both a username and a password are
                            // set; otherwise the server is used without logging in.
                            if (sMail_Username.Length > 0 && sMail_Password.Length > 0)
                                smtp.UseBestLogin(sMail_Username, sMail_Password);

                            TimeSpan TimeoutTimer = new TimeSpan(0, 0, 30);
                            smtp.SendTimeout = TimeoutTimer;
                            smtp.ReceiveTimeout = TimeoutTimer;

                            // Cancellation is checked only here, after connecting and logging in,
                            // so a send already in progress is not interrupted. Leaving the using
                            // block disposes the connection.
                            if (bCancelMailDelivery)
                                {
                                StatusMessage.WriteSendStatusToRegistry_Cancel(nThreadNr);
                                return (0);
                                }

                            var status = smtp.SendMessage(mail);

                            smtp.Close();

                            // -1 means success here. The status is written before returning so the
                            // client sees it when the completion event fires.
                            if (status.Status == SendMessageStatus.Success)
                                {
                                StatusMessage.WriteSendStatusToRegistry_OK(nThreadNr);
                                    return (-1);
                                }

                            // Any non-success result is reported using the text form of the
                            // status.
                            StatusMessage.WriteSendStatusToRegistry_Error_SendMessageFailed(sLanguage, status.ToString(), nThreadNr);
                                return (0);
                            }
                        }
                    catch (SmtpResponseException ex)
                        {
                            // SMTP errors returned by the server are caught first so they are
                            // reported separately from other exceptions.
                            StatusMessage.WriteSendStatusToRegistry_Error_ResponseException(sLanguage, ex.Message, nThreadNr);
                            return (0);
                        }
                    catch (Exception ex)
                        {
                            // Exceptions from mailbox creation are reported as bad addresses; all
                            // others include nErrorPos to show the stage.
                            if (bBadMailAddress)
                                StatusMessage.WriteSendStatusToRegistry_Error_BadMailAddress(sLanguage, ex.Message, nThreadNr);
                            else
                                StatusMessage.WriteSendStatusToRegistry_Error_GeneralException(sLanguage, ex.Message, nErrorPos, nThreadNr);

                            return (0);
                        }
            }


        /// <summary>
        /// Builds and sends one plain-text message with attachments, and returns -1 on success or 0
        /// otherwise. It follows the same steps and reports as SendMail_HTML, but has no images.
        /// Its nErrorPos values are one lower from attachments onward: 18 for attachments, 19 for
        /// creating the message, 20 for sizing, 21 for SMTP.
        /// </summary>
        int SendMail_Text(string sMail_ToMailAddr,
                    string sMail_ToName,
                    string sMail_Subject,
                    string sMail_Body_FilePath,
                    int nThreadNr)
        {
                long nSizeOfMessage = 0;
                int  nErrorPos = 0;
                Boolean bBadMailAddress = false;

                ReadMailSettingsFromRegistry();
                ReadSenderDataFromRegistry();
                // Image paths are read here too and can report an image file error, even though
                // this method never uses them.
                GetImagePathsFromRegistry(nThreadNr);
                GetAttachmentPathsFromRegistry(nThreadNr);

                WriteSizeOfMessageToRegistry(0, nThreadNr);

                if (sMail_ToMailAddr.Length == 0)
                    return 0;

                if (sMail_Subject.Length == 0)
                    return 0;

                if (sMail_Body_FilePath.Length == 0)
                    return 0;

                if (sMail_ToName.Length == 0)
                    sMail_ToName = sMail_ToMailAddr;

                try
                {
                    nErrorPos = 11;
                    var builder = new MailBuilder();

                    nErrorPos = 12;
                    bBadMailAddress = true;

                    builder.From.Clear();
                    builder.From.Add(new MailBox(sMail_FromMailAddr, sMail_FromName));

                    builder.To.Clear();
                    builder.To.Add(new MailBox(sMail_ToMailAddr, sMail_ToName));

                    if (sMail_ReplyToMailAddr.Length > 0)
                        {
                        builder.ReplyTo.Clear();
                        builder.ReplyTo.Add(new MailBox(sMail_ReplyToMailAddr, sMail_ReplyToMailAddr));
                    }

                    nErrorPos = 13;
                    bBadMailAddress = false;

                    if (sMail_Subject.StartsWith("UNICODE:"))
                        builder.Subject = ConvertStringWithIntegersToUnicodeString(sMail_Subject);
                    else
                        builder.Subject = sMail_Subject;

                    nErrorPos = 14;
                    // Automatic text creation is turned off and the HTML is cleared, so the
                    // message contains only the text part set below.
                    builder.CreatePlainTextAutomatically = false;
                    builder.Html = "";

                    string sText = ReadMailBodyFromFile(sMail_Body_FilePath, nThreadNr);
                    if (sText == null)
                        return (0);

                    builder.Text = sText;

                    nErrorPos = 15;
                    if (sMail_XMailer.Length > 0)
                        builder.AddCustomHeader("X-Mailer", sMail_XMailer);
                    else
                        builder.AddCustomHeader("X-Mailer", "ZenveDex Mailing System");

                    if (sMail_ListUnsubscribe.Length > 0)
                        builder.AddCustomHeader("List-Unsubscribe", sMail_ListUnsubscribe);

                    var sMessageID = MessageID.CreateMessageID_NoBrackets(builder.From[0].DomainPart);
                    builder.MessageID = sMessageID;

                    nErrorPos = 16;
                    if (iMail_Priority == 1)
                        builder.PriorityHigh();
                    else
                        builder.Priority = MimePriority.Normal;

                    nErrorPos = 17;
                    if (iMail_ReadReceipt == 1)
                        builder.RequestReadReceipt();

                    nErrorPos = 18;

                    // Attachments go into indexes 1 to iNumberOfAttachments, just as in the HTML
                    // path.
                    MimeData[] aAttachment = new MimeData[iNumberOfAttachments + MAX_NR_ATTACHMENTS];

                    for (int i = 1; i <= iNumberOfAttachments; i++)
                    {
                        aAttachment[i] = builder.AddAttachment(sAttachmentPath[i]);

                        aAttachment[i].ContentTransferEncoding = MimeEncoding.Base64;
                    }

                    nErrorPos = 19;
                    IMail email = builder.Create();

                    var mail = SmtpMail.CreateFrom(email);

                    // Only the envelope sender changes; the From header keeps the registry sender.
                    if (sMail_LoginMailAddr.Length > 0)
                        mail.From = sMail_LoginMailAddr;

                    nErrorPos = 20;
                    nSizeOfMessage = email.EstimateTransportSize();
                    WriteSizeOfMessageToRegistry(nSizeOfMessage, nThreadNr);

                    nErrorPos = 21;

                    using (Smtp smtp = new Smtp())
                    {
                        smtp.SSLConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;

                        // The same TLS-over-SSL rule is applied again just before connecting, as
                        // in the HTML path.
                        if (bMail_UseTLS)
                            bMail_UseSSL = false;

                        smtp.Connect(sMail_Server, iMail_Port, bMail_UseSSL);

                        if (bMail_UseTLS)
                                smtp.StartTLS();

                        if (sMail_Username.Length > 0 && sMail_Password.Length > 0)
                            smtp.UseBestLogin(sMail_Username, sMail_Password);

                        TimeSpan TimeoutTimer = new TimeSpan(0, 0, 30);
                        smtp.SendTimeout = TimeoutTimer;
                        smtp.ReceiveTimeout = TimeoutTimer;

                        // Cancellation is checked after login and before sending, as in the HTML
                        // path.
                        if (bCancelMailDelivery)
                            {
                            StatusMessage.WriteSendStatusToRegistry_Cancel(nThreadNr);
                            return (0);
                            }

                        var status = smtp.SendMessage(mail);

                        smtp.Close();

                        if (status.Status == SendMessageStatus.Success)
                            {
                            StatusMessage.WriteSendStatusToRegistry_OK(nThreadNr);
                            return (-1);
                            }

                        StatusMessage.WriteSendStatusToRegistry_Error_SendMessageFailed(sLanguage, status.ToString(), nThreadNr);
                        return (0);
                    }
                }
                catch (SmtpResponseException ex)
                    {
                        StatusMessage.WriteSendStatusToRegistry_Error_ResponseException(sLanguage, ex.Message, nThreadNr);
                        return (0);
                    }
                catch (Exception ex)
                    {
                        if (bBadMailAddress)
                            StatusMessage.WriteSendStatusToRegistry_Error_BadMailAddress(sLanguage, ex.Message, nThreadNr);
                        else
                            StatusMessage.WriteSendStatusToRegistry_Error_GeneralException(sLanguage, ex.Message, nErrorPos, nThreadNr);

                        return (0);
                    }
            }




        /// <summary>
        /// Starts one send on a background task with thread number 0 and returns -1 at once, before
        /// delivery finishes. The real outcome is written by StatusMessage, and OnSendMailCompleted
        /// fires when the task ends. If the document type is neither "0" nor "1", it returns 0 and
        /// does not start a task or raise the event.
        /// </summary>
        [ComVisible(true)]
        public int SendMail(string sMail_ToMailAddr,
                        string sMail_ToName,
                        string sMail_Subject,
                        string sMail_Body_FilePath,
                        string sMessageDataID)
        {
            // Copy delegate (thread-safe)
            var handler = OnSendMailCompleted;
            // Clearing the flag here means a cancellation from an earlier batch does not stop this
            // send.
            bCancelMailDelivery = false;

                // The type is read on the calling thread to choose the path; the task then reads
                // the full settings itself.
                ReadMailDocumentTypeFromRegistry();

                if (sMail_DocumentType == "0")
                {
                    // The handler copied above is invoked, so handlers added after this call are
                    // not called for this send.
                    Task.Run(() => SendMail_Text(sMail_ToMailAddr, sMail_ToName, sMail_Subject, sMail_Body_FilePath, 0))
                     .ContinueWith(x => { handler.Invoke(); });

                    return (-1);
                }

                if (sMail_DocumentType == "1")
                {
                    Task.Run(() => SendMail_HTML(sMail_ToMailAddr, sMail_ToName, sMail_Subject, sMail_Body_FilePath, sMessageDataID, 0))
                     .ContinueWith(x => { handler.Invoke(); });

                    return (-1);
                }

                return 0;
            }



        /// <summary>
        /// Starts the five-slot batch through SendMailsX and returns 0 without waiting.
        /// OnSendMailCompleted fires once, after all five sends have finished. Per-slot outcomes
        /// are available only through the registry.
        /// </summary>
        [ComVisible(true)]
        public int SendMails(
             string sMail_ToMailAddr1,
             string sMail_ToName1,
             string sMail_Subject1,
             string sMail_Body_FilePath1,

             string sMail_ToMailAddr2,
             string sMail_ToName2,
             string sMail_Subject2,
             string sMail_Body_FilePath2,

             string sMail_ToMailAddr3,
             string sMail_ToName3,
             string sMail_Subject3,
             string sMail_Body_FilePath3,

             string sMail_ToMailAddr4,
             string sMail_ToName4,
             string sMail_Subject4,
             string sMail_Body_FilePath4,

             string sMail_ToMailAddr5,
             string sMail_ToName5,
             string sMail_Subject5,
             string sMail_Body_FilePath5,

             string sMessageDataID)
        {
            // Copy delegate (thread-safe)
            var handler = OnSendMailCompleted;
            // Resets cancellation before the batch starts, so CancelMailDelivery affects only
            // sends that have not yet reached their cancellation check.
            bCancelMailDelivery = false;

            // call the Async method
            SendMailsX(
                    sMail_ToMailAddr1,
                    sMail_ToName1,
                    sMail_Subject1,
                    sMail_Body_FilePath1,
                    sMail_ToMailAddr2,
                    sMail_ToName2,
                    sMail_Subject2,
                    sMail_Body_FilePath2,
                    sMail_ToMailAddr3,
                    sMail_ToName3,
                    sMail_Subject3,
                    sMail_Body_FilePath3,
                    sMail_ToMailAddr4,
                    sMail_ToName4,
                    sMail_Subject4,
                    sMail_Body_FilePath4,
                    sMail_ToMailAddr5,
                    sMail_ToName5,
                    sMail_Subject5,
                    sMail_Body_FilePath5,
                    sMessageDataID)
                    .ContinueWith(x => { handler.Invoke(); });

            // The 0 result says nothing about delivery; the batch is still running when this
            // returns.
            return (0);
        }



        /// <summary>
        /// Asks the running sends to stop. Each send checks the flag after connecting and before
        /// sending, writes a cancel status and returns 0. Sends that have already passed that check
        /// are not affected.
        /// </summary>
        public void CancelMailDelivery()
            {
                bCancelMailDelivery = true;
            }


        /// <summary>
        /// Checks only the address format, with no network lookup. Returns -1 if it is valid and 0
        /// if it is empty, invalid, or the check throws; for example, null throws on Length and
        /// returns 0.
        /// </summary>
        [ComVisible(true)]
        public int ValidateEMailAddressSyntax(string sEMailAddress)
            {
                try
                {
                    if (sEMailAddress.Length == 0)
                        return 0;

                    var validator = new AddressValidator();

                    if (validator.ValidateFormat(sEMailAddress) == AddressValidationResult.Valid)
                        return -1;

                    return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }


        /// <summary>
        /// Checks the format first and then the MX records. Return codes: 0 when the MX check
        /// reports no problem covered here, 1 for a bad format, 2 when there is no DNS record, 3
        /// when there is no recipient, 4 when there is no server, 5 on an exception. An empty
        /// string returns 0 without any lookup.
        /// </summary>
        [ComVisible(true)]
        public int ValidateEMailAddress(string sEMailAddress)
            {
                try
                {
                    if (sEMailAddress.Length == 0)
                        return 0;

                    var validator = new AddressValidator();

                    AddressValidationResult result = validator.ValidateFormat(sEMailAddress);

                    if (result == AddressValidationResult.Valid)
                    {
                        result = validator.ValidateMX(sEMailAddress);

                        // InvalidFormat from ValidateMX also maps to 1, the same code as a failed
                        // format check below.
                        if (result == AddressValidationResult.InvalidFormat)
                            return 1;

                        if (result == AddressValidationResult.NoDnsRecord)
                            return 2;

                        if (result == AddressValidationResult.NoRecipient)
                            return 3;

                        if (result == AddressValidationResult.NoServer)
                            return 4;

                        return 0;
                    }

                    return 1;
                }
                catch (Exception)
                {
                    return 5;
                }
            }


        /// <summary>
        /// Validates five addresses at the same time and blocks the caller until all five finish,
        /// returning each code from ValidateEMailAddress through the out parameters. The return
        /// value is always 0.
        /// </summary>
        [ComVisible(true)]
        public int ValidateEMailAddresses(
                        string sEMailAddress1,
                        string sEMailAddress2,
                        string sEMailAddress3,
                        string sEMailAddress4,
                        string sEMailAddress5,
                        out int result1,
                        out int result2,
                        out int result3,
                        out int result4,
                        out int result5)
        {
            nValidationResult1 = 0;
            nValidationResult2 = 0;
            nValidationResult3 = 0;
            nValidationResult4 = 0;
            nValidationResult5 = 0;

            result1 = 0;
            result2 = 0;
            result3 = 0;
            result4 = 0;
            result5 = 0;

            // call the Async method
            ValidateEMailAddressesX(sEMailAddress1, sEMailAddress2, sEMailAddress3, sEMailAddress4, sEMailAddress5).Wait();

            // These copies are made after Wait has returned, so they read the results the tasks
            // have stored; the shared fields mean two overlapping calls could overwrite each
            // other's results.
            result1 = nValidationResult1;
            result2 = nValidationResult2;
            result3 = nValidationResult3;
            result4 = nValidationResult4;
            result5 = nValidationResult5;

            return 0;
        }


        /// <summary>
        /// Runs ValidateEMailAddress for each address on the thread pool and, after all five
        /// finish, stores the codes in the static result fields. Each validation catches its own
        /// exceptions, so WhenAll does not fail because of one address.
        /// </summary>
        public async Task ValidateEMailAddressesX(
            string sEMailAddress1,
            string sEMailAddress2,
            string sEMailAddress3,
            string sEMailAddress4,
            string sEMailAddress5)
        {
            var t1 = Task.Run(() => ValidateEMailAddress(sEMailAddress1));
            var t2 = Task.Run(() => ValidateEMailAddress(sEMailAddress2));
            var t3 = Task.Run(() => ValidateEMailAddress(sEMailAddress3));
            var t4 = Task.Run(() => ValidateEMailAddress(sEMailAddress4));
            var t5 = Task.Run(() => ValidateEMailAddress(sEMailAddress5));

            await Task.WhenAll(t1, t2, t3, t4, t5);

            nValidationResult1 = t1.Result;
            nValidationResult2 = t2.Result;
            nValidationResult3 = t3.Result;
            nValidationResult4 = t4.Result;
            nValidationResult5 = t5.Result;
        }


        /// <summary>
        /// Sends an HTTP HEAD request to the given URL and returns -1 if any response arrives, or 0
        /// on any exception. The argument must be a full URL that WebRequest.Create accepts,
        /// including the scheme.
        /// </summary>
        [ComVisible(true)]
        public int ValidateDomainAddress(string sDomainAddress)
        {
            try
            {
                // A bare domain name with no scheme is not a valid URI here, so it throws and
                // returns 0.
                var request = (HttpWebRequest)WebRequest.Create(sDomainAddress);
                request.Timeout = 3000; // 3 seconds
                // Redirects are not followed, and only the headers are requested, which keeps the
                // probe short within the 3-second timeout.
                request.AllowAutoRedirect = false;
                request.Method = "HEAD";

                // Error statuses such as 404, timeouts and name resolution failures make
                // GetResponse throw, which leads to 0. The response is disposed as soon as it is
                // received.
                using (var response = request.GetResponse())
                {
                    return -1;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// Passes the HTML straight to WordTagsCleaner and returns its result unchanged.
        /// </summary>
        [ComVisible(true)]
        public string CleanHtml(string sHTML)
            {
                return WordTagsCleaner.CleanHtml(sHTML);
            }


        /// <summary>
        /// Passes the HTML straight to WordTagsCleaner and returns its int result unchanged.
        /// </summary>
        [ComVisible(true)]
        public int HtmlContainsWordTags(string sHTML)
            {
                return WordTagsCleaner.HtmlContainsWordTags(sHTML);
            }


        /// <summary>
        /// Rewrites a file from the system's default encoding to UTF-8. Returns -1 on success, or 0
        /// if the source file does not exist or reading or writing fails. An existing target file
        /// is overwritten.
        /// </summary>
        [ComVisible(true)]
        public int ConvertFile_AnsiToUtf8(string sAnsiFilePath, string sUtf8FilePath)
            {
                try
                {
                    if (File.Exists(sAnsiFilePath))
                    {
                        // Encoding.Default decodes the bytes with the machine's current code page,
                        // so the same file can give different text on systems with different
                        // settings.
                        string ansiText = File.ReadAllText(sAnsiFilePath, Encoding.Default);
                        File.WriteAllText(sUtf8FilePath, ansiText, Encoding.UTF8);

                        return (-1);
                    }

                    return 0;
                }
                catch (Exception)
                {
                    return (0);
                }
            }


        /// <summary>
        /// Searches a body file for text, ignoring case. Returns 1 if found and 0 if not found, or
        /// if either input is empty or the file cannot be read. Unlike most methods here, it uses 1
        /// rather than -1 for a positive result.
        /// </summary>
        [ComVisible(true)]
        public int BodyContainsThisText(string sSearchString, string sMail_Body_FilePath, int iDocumentType)
            {
                string sMailBody = "";
                string sSearchStringLC = "";

                if (sSearchString.Length == 0)
                    return 0;

                if (sMail_Body_FilePath.Length == 0)
                    return 0;

                // Both the search string and the body are lowercased, so "Offer" matches "OFFER".
                sSearchStringLC = sSearchString.ToLower();

                try
                {
                    using (StreamReader sr = new StreamReader(sMail_Body_FilePath, System.Text.Encoding.GetEncoding("iso-8859-1")))
                    {
                        sMailBody = sr.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    return 0;
                }

                // Only 0 is treated as plain text; any other document type is searched as HTML.
                if (iDocumentType == 0) // Text
                    {
                    if (sMailBody.ToLower().IndexOf(sSearchStringLC) >= 0)
                        return 1;

                    return 0;
                }

                // HTML

                var builder = new MailBuilder();

                // The message is built only so that GetTextFromHtml can extract the visible text.
                // Its fixed addresses are never used to send anything.
                builder.From.Clear();
                builder.From.Add(new MailBox("info@sender.example", "Info"));

                builder.To.Clear();
                builder.To.Add(new MailBox("support@sender.example", "support"));

                builder.Html = sMailBody;

                IMail email = builder.Create();

                // The search runs on the extracted text, so tag names and attribute values in the
                // markup do not produce matches.
                string sText = email.GetTextFromHtml();

                if (sText.ToLower().IndexOf(sSearchStringLC) >= 0)
                    return 1;

                return 0;
            }


        /// <summary>
        /// Returns the mail library's license status enum converted to int, so COM clients can
        /// check it without referring to the library's types.
        /// </summary>
        public int GetMailDllLicenseStatus()
        {
            return ((int)Limilabs.Mail.Licensing.LicenseHelper.GetLicenseStatus());
        }


    }
}
