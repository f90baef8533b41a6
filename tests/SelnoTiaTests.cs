using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using MimeKit;
using Xunit;

/// <summary>
/// One set of servers serves the whole class.
/// </summary>
public class SelnoTiaTests : IClassFixture<MailServers>
{
    const string SETTINGS = @"Software\ZenveDex\MultiMailer\VerX\SendMailNET";
    static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
    readonly MailServers servers;
    readonly string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "selnotia-" + Path.GetRandomFileName())).FullName;
    readonly SelnoTia.SelnoTia selnoTia = new SelnoTia.SelnoTia();

    public SelnoTiaTests(MailServers servers)
    {
        this.servers = servers;
        // This runs before every test. It wipes the settings and statuses left by an earlier test,
        // then writes the defaults: document type 0 and the fast SMTP port.
        Registry.CurrentUser.DeleteSubKeyTree(SETTINGS, false);
        WriteSettings("0", servers.nSmtpPort, "sender@valid.test");
    }

    // The mail settings, as the host writes them
    static void WriteSettings(string sDocumentType, int nPort, string sFromMailAddr, params string[] sImagesAndAttachment)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS))
        {
            key.SetValue("Mail_Server", "127.0.0.1");
            key.SetValue("Mail_Port", nPort.ToString());
            key.SetValue("Mail_DocumentType", sDocumentType);
            key.SetValue("Mail_FromName", "Sender");
            key.SetValue("Mail_FromMailAddr", sFromMailAddr);
            key.SetValue("Mail_XMailer", "BackEnd Test");
            // The last file is the attachment and the ones before it are images. Three files give
            // NumberOfImages 2 and NumberOfAttachments 1; no files give 0 and 0.
            key.SetValue("NumberOfImages", Math.Max(sImagesAndAttachment.Length - 1, 0), RegistryValueKind.DWord);
            key.SetValue("NumberOfAttachments", Math.Min(sImagesAndAttachment.Length, 1), RegistryValueKind.DWord);
            for (int i = 1; i < sImagesAndAttachment.Length; i++)
                key.SetValue("Image" + i, sImagesAndAttachment[i - 1]);
            if (sImagesAndAttachment.Length > 0)
                key.SetValue("Att1", sImagesAndAttachment.Last());
        }
    }

    static object Status(string sName)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SETTINGS))
            return key.GetValue(sName);
    }

    string WriteFile(string sName, string sText)
    {
        string sPath = Path.Combine(sDir, sName);
        File.WriteAllText(sPath, sText, Latin1);
        return sPath;
    }

    // Starts a delivery the way the host does and waits for OnSendMailCompleted
    void SendAndWait(Func<int> start, int nExpected = -1)
    {
        using (ManualResetEventSlim completed = new ManualResetEventSlim())
        {
            // The handler is added before the send starts, so a delivery that completes at once
            // still sets the event.
            selnoTia.OnSendMailCompleted += () => completed.Set();
            // A single SendMail is expected to return -1. SendMails passes 0 for nExpected.
            Assert.Equal(nExpected, start());
            // The 30-second limit makes a lost completion fail the test instead of hanging it.
            Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
        }
    }

    MimeMessage Arrived(string sSubject)
    {
        string sNew = Path.Combine(servers.sMailDir, "new");
        // All tests share one mail directory. A message is found by its subject, so every subject
        // carries a new GUID.
        string sFile = Directory.Exists(sNew) ? Directory.GetFiles(sNew).FirstOrDefault(f => File.ReadAllText(f).Contains(sSubject)) : null;
        return (sFile == null) ? null : MimeMessage.Load(sFile);
    }

    [Fact]
    public void SendMail_Text_Delivers()
    {
        string sSubject = "Text " + Guid.NewGuid();
        SendAndWait(() => selnoTia.SendMail("anna@valid.test", "Anna", sSubject, WriteFile("body.txt", "Hej Åsa!"), "ID1"));

        Assert.Equal("COMPLETED!", Status("Status"));
        Assert.Equal(0, Status("Status_Code"));
        Assert.True((int)Status("SizeOf_Message") > 0);
        MimeMessage message = Arrived(sSubject);
        Assert.Equal("Hej Åsa!", message.TextBody.Trim());
        Assert.Null(message.HtmlBody);
        Assert.Equal("BackEnd Test", message.Headers["X-Mailer"]);
        Assert.Equal("anna@valid.test", message.To.Mailboxes.Single().Address);
    }

    [Fact]
    public void SendMail_Html_WithImagesAndAttachment()
    {
        WriteSettings("1", servers.nSmtpPort, "sender@valid.test",
            WriteFile("logo.png", "png-1"), WriteFile("photo.jpg", "jpg-2"), WriteFile("price list.txt", "Pris: 10 kr"));
        string sSubject = "Html " + Guid.NewGuid();
        // Images are expected under content IDs of the form imageNNN@ followed by the last
        // SendMail argument. The second image gets image002@MSG42.
        string sBody = WriteFile("body.html", "<html><body><p>Hello <b>Åsa</b></p><img src=\"cid:image001@MSG42\"></body></html>");

        SendAndWait(() => selnoTia.SendMail("anna@valid.test", "Anna", sSubject, sBody, "MSG42"));

        Assert.Equal("COMPLETED!", Status("Status"));
        Assert.True((int)Status("SizeOf_Message") > 0);
        MimeMessage message = Arrived(sSubject);
        Assert.Contains("Hello <b>Åsa</b>", message.HtmlBody);
        // The plain-text part is made from the HTML, with its tags dropped.
        Assert.Contains("Hello Åsa", message.TextBody);
        Assert.Equal("BackEnd Test", message.Headers["X-Mailer"]);
        // Content IDs follow the order of Image1, Image2.
        Assert.Equal(new[] { "image001@MSG42", "image002@MSG42" }, message.BodyParts.Where(p => p.ContentId != null).Select(p => p.ContentId));
        MimePart attachment = (MimePart)message.Attachments.Single();
        Assert.Equal("price list.txt", attachment.FileName);
        // Even a plain-text attachment is expected in Base64.
        Assert.Equal(ContentEncoding.Base64, attachment.ContentTransferEncoding);
    }

    [Fact]
    public void SendMails_FiveAtOnce_TextAndHtml()
    {
        string sBody = WriteFile("body.txt", "Hej!");
        string SendFive()
        {
            string sTag = Guid.NewGuid().ToString();
            // Statuses go to Status1 through Status5, one for each mail.
            SendAndWait(() => selnoTia.SendMails(
                "a1@valid.test", "", "1 " + sTag, sBody, "a2@valid.test", "", "2 " + sTag, sBody,
                "a3@valid.test", "", "3 " + sTag, sBody, "a4@valid.test", "", "4 " + sTag, sBody,
                "a5@valid.test", "", "5 " + sTag, sBody, "ID5"), 0);
            for (int i = 1; i <= 5; i++)
            {
                Assert.Equal("COMPLETED!", Status("Status" + i));
                Assert.Equal("a" + i + "@valid.test", Arrived(i + " " + sTag).To.Mailboxes.Single().Address);
            }
            return sTag;
        }

        SendFive();

        // Each of the five threads reads the images and the attachment for its own mail
        WriteSettings("1", servers.nSmtpPort, "sender@valid.test",
            WriteFile("a.png", "1"), WriteFile("b.png", "2"), WriteFile("c.png", "3"), WriteFile("d.png", "4"), WriteFile("list.txt", "x"));
        string sHtmlTag = SendFive();
        for (int i = 1; i <= 5; i++)
        {
            MimeMessage message = Arrived(i + " " + sHtmlTag);
            // With five files, each mail carries four images and the one attachment.
            Assert.Equal(4, message.BodyParts.Count(p => p.ContentId != null));
            Assert.Equal("list.txt", ((MimePart)message.Attachments.Single()).FileName);
        }
    }

    [Fact]
    public void CancelMailDelivery_StopsHeldDelivery_NextSendGoesOut()
    {
        // The slow server holds the delivery, so it is still running when the cancel comes a
        // second later.
        WriteSettings("0", servers.nSlowSmtpPort, "sender@valid.test");
        string sSubject = "Cancelled " + Guid.NewGuid(), sBody = WriteFile("body.txt", "x");
        SendAndWait(() =>
        {
            int iRc = selnoTia.SendMail("anna@valid.test", "", sSubject, sBody, "ID");
            Thread.Sleep(1000);
            selnoTia.CancelMailDelivery();
            return iRc;
        });

        Assert.Equal("CANCELLED!", Status("Status"));
        // Nothing of the cancelled mail may reach the mail directory.
        Assert.Null(Arrived(sSubject));

        WriteSettings("0", servers.nSmtpPort, "sender@valid.test");
        // A send after a cancel must go out, so the cancel must not outlast its delivery.
        SendAndWait(() => selnoTia.SendMail("anna@valid.test", "", "After " + sSubject, sBody, "ID"));
        Assert.Equal("COMPLETED!", Status("Status"));
    }

    [Fact]
    public void SendMail_RecipientRefusedByServer()
    {
        // The test expects the SMTP server to refuse this recipient with 550.
        SendAndWait(() => selnoTia.SendMail("refused@valid.test", "", "Refused", WriteFile("body.txt", "x"), "ID"));

        Assert.Equal("FAILED!", Status("Status"));
        Assert.Equal("ResponseException", Status("Status_Type"));
        // The reply code is stored as a DWORD, not as text.
        Assert.Equal(550, Status("Status_ServerResponseCode"));
    }

    [Fact]
    public void SendMail_BadSenderAddress()
    {
        // A sender with no "@" is a format error found before any SMTP exchange. The stored text
        // is "BAD_MAIL_ADRESS" as spelled.
        WriteSettings("0", servers.nSmtpPort, "sender.valid.test");
        SendAndWait(() => selnoTia.SendMail("anna@valid.test", "", "Bad sender", WriteFile("body.txt", "x"), "ID"));

        Assert.Equal("FormatError", Status("Status_Type"));
        Assert.Equal("BAD_MAIL_ADRESS", Status("Status_ExtraInfo"));
    }

    [Fact]
    public void SendMail_UnreadableBodyFile_ReportsFileError_SendsNothing()
    {
        // Both document types, 0 and 1, must fail the same way when the body file is missing.
        foreach (string sDocumentType in new[] { "0", "1" })
        {
            WriteSettings(sDocumentType, servers.nSmtpPort, "sender@valid.test");
            string sSubject = "No body " + Guid.NewGuid();
            SendAndWait(() => selnoTia.SendMail("anna@valid.test", "", sSubject, Path.Combine(sDir, "missing.txt"), "ID"));

            Assert.Equal("FAILED!", Status("Status"));
            // Code 20005 marks the unreadable body file, and no mail is sent.
            Assert.Equal(20005, Status("Status_Code"));
            Assert.EndsWith("body text file", (string)Status("Status_Message"));
            Assert.Null(Arrived(sSubject));
        }
    }

    [Fact]
    public void ValidateEMailAddressSyntax()
    {
        // The syntax check returns -1 for a valid address and 0 otherwise, including an empty
        // string.
        Assert.Equal(-1, selnoTia.ValidateEMailAddressSyntax("anna.berg@valid.test"));
        Assert.Equal(0, selnoTia.ValidateEMailAddressSyntax("anna.berg.valid.test"));
        Assert.Equal(0, selnoTia.ValidateEMailAddressSyntax(""));
    }

    [Fact]
    public void ValidateEMailAddresses_EachResult()
    {
        // Here 0 means valid.
        Assert.Equal(0, selnoTia.ValidateEMailAddress("anna@valid.test"));

        selnoTia.ValidateEMailAddresses("anna@valid.test", "not an address", "anna@nomx.test", "refused@valid.test", "anna@noserver.test",
            out int result1, out int result2, out int result3, out int result4, out int result5);

        // 0 is valid, 1 bad format, 2 no MX record, 3 recipient refused and 4 MX host not
        // answering. This is not the order of AddressValidationResult, where NoServer comes before
        // NoRecipient.
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, new[] { result1, result2, result3, result4, result5 });
    }

    [Fact]
    public void ValidateDomainAddress()
    {
        HttpListener listener = new HttpListener();
        string sAddress = "http://127.0.0.1:" + MailServers.FreeTcpPort() + "/";
        listener.Prefixes.Add(sAddress);
        listener.Start();
        // The listener answers one request only, so ValidateDomainAddress must reach the address
        // with a single request.
        listener.BeginGetContext(result => listener.EndGetContext(result).Response.Close(), null);

        // -1 means the address answered.
        Assert.Equal(-1, selnoTia.ValidateDomainAddress(sAddress));
        listener.Close();
        // Once the listener is closed the connection fails, which gives 0.
        Assert.Equal(0, selnoTia.ValidateDomainAddress(sAddress));
    }

    [Fact]
    public void CleanHtml_AndHtmlContainsWordTags()
    {
        string sWordHtml = "<html xmlns:o=\"urn:schemas-microsoft-com:office:office\"><head><meta name=Generator content=\"Microsoft Word 15\">" +
            "<title>Nyhetsbrev</title><style><!-- p.MsoNormal {margin:0cm} --></style></head><body lang=SV>\r\n<div class=WordSection1>" +
            "<p class=MsoNormal><b style='mso-bidi-font-weight:normal'>Hej</b> <span style='color:red'>Åsa</span><o:p></o:p></p></div></body></html>";

        Assert.Equal(-1, selnoTia.HtmlContainsWordTags(sWordHtml));
        string sClean = selnoTia.CleanHtml(sWordHtml);
        // Word's wrappers, classes, mso styles and o:p tags go. A colour span becomes a font tag
        // with that colour.
        Assert.Equal("<p><b>Hej</b> <font color=red>Åsa</font></p>", sClean.Trim());
        Assert.Equal(0, selnoTia.HtmlContainsWordTags(sClean));

        // A colour span left unclosed, alone or around a closed one, keeps its text
        Assert.Equal("<p>Hej Åsa</p>", selnoTia.CleanHtml("<p>Hej <span style='color:red'>Åsa</p>"));
        Assert.Equal("<p>Hej Åsa</p>", selnoTia.CleanHtml("<p><span style='color:red'>Hej <span style='color:blue'>Åsa</span></p>"));
    }

    [Fact]
    public void ConvertFile_AnsiToUtf8()
    {
        string sAnsi = Path.Combine(sDir, "ansi.txt"), sUtf8 = Path.Combine(sDir, "utf8.txt");
        byte[] bAnsi = Encoding.Default.GetBytes("Räksmörgås");       // Mono's ANSI code page: the locale's charset
        File.WriteAllBytes(sAnsi, bAnsi);

        Assert.Equal(-1, selnoTia.ConvertFile_AnsiToUtf8(sAnsi, sUtf8));
        // The expected output is the UTF-8 preamble followed by the text decoded with the same
        // ANSI code page, so the check holds for any locale charset.
        Assert.Equal(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(Encoding.Default.GetString(bAnsi))), File.ReadAllBytes(sUtf8));
        Assert.Equal(0, selnoTia.ConvertFile_AnsiToUtf8(Path.Combine(sDir, "missing.txt"), sUtf8));
    }

    [Fact]
    public void BodyContainsThisText_TextAndHtml()
    {
        string sText = WriteFile("body.txt", "Hej Åsa, välkommen!"), sHtml = WriteFile("body.html", "<p>Hello <b>Big</b>\r\n  World &amp; all</p>");

        // Type 0 is a text body. The match ignores case, Swedish letters included.
        Assert.Equal(1, selnoTia.BodyContainsThisText("åsa, VÄLKOMMEN", sText, 0));
        Assert.Equal(0, selnoTia.BodyContainsThisText("Anna", sText, 0));
        // Type 1 is HTML: tags are dropped, whitespace runs count as one space and &amp; is read
        // as "&", so tag text itself never matches.
        Assert.Equal(1, selnoTia.BodyContainsThisText("hello big world & all", sHtml, 1));
        Assert.Equal(0, selnoTia.BodyContainsThisText("<b>", sHtml, 1));
        // A missing body file gives 0.
        Assert.Equal(0, selnoTia.BodyContainsThisText("Hej", Path.Combine(sDir, "missing.txt"), 0));
    }

    [Fact]
    public void GetMailDllLicenseStatus_HasNoLicence()
    {
        Assert.Equal((int)Limilabs.Mail.Licensing.LicenseStatus.NoLicense, selnoTia.GetMailDllLicenseStatus());
    }
}
