/*
 * SmtpSink: a stand-in for an SMTP server, written for this project so that e-mailing an invoice
 * works on machines without one. It listens on 127.0.0.1 and saves each received message as an
 * .eml file. Usage: dotnet run --project stubs/SmtpSink -- [port=2525] [folder=./mail]
 */
namespace SmtpSink;

internal static class Program
{
    private static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 2525;
        var folder = args.Length > 1 ? args[1] : "mail";
        var server = new SmtpSinkServer(folder);
        server.Start(port);
        Console.WriteLine($"SmtpSink listening on 127.0.0.1:{server.Port}, saving to {Path.GetFullPath(folder)} (Ctrl+C stops)");
        using var stopped = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
        stopped.Wait();
        server.Stop();
    }
}
