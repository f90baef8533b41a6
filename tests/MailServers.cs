using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Real servers on 127.0.0.1 for the SelnoTia tests: SMTP (tests/smtpserver.py, Debian's python3-aiosmtpd)
// and DNS (Debian's dnsmasq-base) with MX records for *.test; the Mail.dll stand-in is pointed at them.
public sealed class MailServers : IDisposable
{
    public readonly string sMailDir = Path.Combine(Path.GetTempPath(), "maildir-" + Path.GetRandomFileName());
    public readonly int nSmtpPort = FreeTcpPort(), nSlowSmtpPort = FreeTcpPort();
    readonly Process smtp, dns;

    public MailServers()
    {
        // xUnit builds this fixture once, before any test of the class. So the registry is mended
        // before SendMails opens its key from five threads.
        MonoRegistry.MakeThreadSafe();
        int nDnsPort;
        // dnsmasq answers over UDP, so its free port is found with a UDP socket.
        using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            nDnsPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        smtp = Start("/usr/bin/python3", $"smtpserver.py {sMailDir} {nSmtpPort} {nSlowSmtpPort}");
        // This read blocks until smtpserver.py prints its first line or exits, so no test connects
        // before the script has got that far.
        smtp.StandardOutput.ReadLine();
        dns = Start("/usr/sbin/dnsmasq", $"--keep-in-foreground --conf-file=/dev/null --no-resolv --no-hosts --pid-file= --user=root " +
            $"--listen-address=127.0.0.1 --bind-interfaces --port={nDnsPort} --local=/test/ " +
            "--mx-host=valid.test,mx.valid.test,10 --host-record=mx.valid.test,127.0.0.1 " +
            "--mx-host=noserver.test,mx.noserver.test,10 --host-record=mx.noserver.test,127.0.0.2");
        // dnsmasq gives no ready signal here, so a fixed pause comes before the first query.
        Thread.Sleep(500);

        // The validator reads these variables on every ValidateMX call. They apply to the whole
        // process from here on.
        Environment.SetEnvironmentVariable("MAILDLL_DNS_SERVER", "127.0.0.1:" + nDnsPort);
        Environment.SetEnvironmentVariable("MAILDLL_SMTP_PORT", nSmtpPort.ToString());
    }

    public static int FreeTcpPort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return nPort;
    }

    static Process Start(string sFile, string sArguments)
    {
        // The working directory is the test output folder, so smtpserver.py is found by its bare
        // name.
        ProcessStartInfo info = new ProcessStartInfo(sFile, sArguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
        };
        return Process.Start(info);
    }

    public void Dispose()
    {
        smtp.Kill();
        dns.Kill();
    }
}
