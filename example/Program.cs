// Plays the MultiMailer host's part: writes the mail settings as the host does, then creates and calls the
// three COM classes. Arguments: mail server and port (default 127.0.0.1 8025).
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

static class Program
{
    /// <summary>
    /// Registry path under HKEY_CURRENT_USER where the mail settings are written before SendMail
    /// and the status values are read back afterwards.
    /// </summary>
    const string SETTINGS = @"Software\ZenveDex\MultiMailer\VerX\SendMailNET";

    static int Main(string[] args)
    {
        string sServer = (args.Length > 0) ? args[0] : "127.0.0.1";
        string sPort = (args.Length > 1) ? args[1] : "8025";
        // CreateDirectory returns the existing folder if it is already there, so a rerun reuses it
        // and overwrites the files in it.
        string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-example")).FullName;

        // DralaRo: a title image
        string sTitle = Path.Combine(sDir, "title.png");
        new DralaRo.DralaRo().CreateGraphicalTitle(sTitle, "MultiMailer News", "DejaVu Sans", 24, 1, 0, 0x000080, 0xFFFFFF);

        // NorriLin: a semicolon list as an Excel file
        string sList = Path.Combine(sDir, "list.txt"), sExcel = Path.Combine(sDir, "list.xlsx");
        // A header line plus two recipient rows, with semicolons between fields.
        File.WriteAllLines(sList, new[] { "E-mail;Name", "anna@example.test;Anna Berg", "bo@example.test;Bo Ek" });
        new NorriLin.NorriLin().ConvertToExcelFile(sList, sExcel, "List", 100);

        // SelnoTia: one HTML mail with the title inline and the Excel file attached
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS))
        {
            key.SetValue("Mail_Server", sServer);
            key.SetValue("Mail_Port", sPort);
            key.SetValue("Mail_DocumentType", "1");
            key.SetValue("Mail_FromName", "MultiMailer");
            key.SetValue("Mail_FromMailAddr", "news@example.test");
            // The counts are stored as DWORDs, and the string values Image1 and Att1 are numbered
            // from 1 up to those counts.
            key.SetValue("NumberOfImages", 1, RegistryValueKind.DWord);
            key.SetValue("Image1", sTitle);
            key.SetValue("NumberOfAttachments", 1, RegistryValueKind.DWord);
            key.SetValue("Att1", sExcel);
        }
        string sBody = Path.Combine(sDir, "body.html");
        // The inline image is referenced by a content id whose domain part is the same string
        // passed as the last argument to SendMail.
        File.WriteAllText(sBody, "<html><body><img src=\"cid:image001@EXAMPLE\"><p>Hello Anna, the list is attached.</p></body></html>");

        SelnoTia.SelnoTia selnoTia = new SelnoTia.SelnoTia();
        ManualResetEvent completed = new ManualResetEvent(false);
        // The handler is attached before SendMail, so a completion raised during or right after
        // that call still sets the event.
        selnoTia.OnSendMailCompleted += () => completed.Set();
        selnoTia.SendMail("anna@example.test", "Anna Berg", "MultiMailer News", sBody, "EXAMPLE");
        // A timeout only prints a note, and the program then reads and reports the status values
        // anyway.
        if (!completed.WaitOne(TimeSpan.FromSeconds(60)))
            Console.WriteLine("No OnSendMailCompleted within 60 s");

        foreach (string sFile in Directory.GetFiles(sDir))
            Console.WriteLine("File: " + sFile + " (" + new FileInfo(sFile).Length + " bytes)");
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SETTINGS))
        {
            foreach (string sName in new[] { "Status", "Status_Code", "Status_Message", "Status_Error_Details", "SizeOf_Message" })
                Console.WriteLine(sName + " = " + key.GetValue(sName));

            // The exit code is 0 only when Status equals "COMPLETED!", and a missing value returns
            // null and gives 1.
            return "COMPLETED!".Equals(key.GetValue("Status")) ? 0 : 1;
        }
    }
}
