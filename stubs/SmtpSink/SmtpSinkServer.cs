/*
 * Part of SmtpSink, the stand-in for an SMTP server written for this project: the listener. Plain
 * SMTP without TLS or AUTH, enough for System.Net.Mail.SmtpClient (EHLO/HELO, MAIL FROM, RCPT TO,
 * DATA, RSET, NOOP, QUIT). Clients are served concurrently; each message is written, dot-unstuffed
 * but otherwise verbatim, to one .eml file before DATA is answered, so a sender that got 250 finds
 * its file in the folder. Tests start it in-process with Start(0).
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SmtpSink;

/// <summary>A local SMTP server that stores every received message as an .eml file in a folder.</summary>
public sealed class SmtpSinkServer(string folder) : IDisposable
{
    private readonly CancellationTokenSource _stop = new();
    private TcpListener? _listener;
    private int _count;

    /// <summary>The folder the .eml files are written to; created on Start.</summary>
    public string Folder { get; } = Path.GetFullPath(folder);

    /// <summary>The port listened on; the chosen free port when Start was given 0.</summary>
    public int Port => ((IPEndPoint)_listener!.LocalEndpoint).Port;

    /// <summary>Listens on 127.0.0.1:<paramref name="port"/> (0 picks a free port) and serves clients in the background.</summary>
    public void Start(int port = 0)
    {
        Directory.CreateDirectory(Folder);
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoopAsync(_listener);
    }

    /// <summary>Stops listening and ends the open sessions.</summary>
    public void Stop()
    {
        _stop.Cancel();
        _listener?.Stop();
    }

    public void Dispose() => Stop();

    private async Task AcceptLoopAsync(TcpListener listener)
    {
        try
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync(_stop.Token);
                _ = Task.Run(() => ServeAsync(client));
            }
        }
        catch (Exception) when (_stop.IsCancellationRequested) { }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        // Latin-1 maps bytes to chars one to one, so the message is saved byte for byte.
        var stream = client.GetStream();
        using var reader = new StreamReader(stream, Encoding.Latin1);
        using var writer = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
        string? from = null;
        var recipients = new List<string>();
        try
        {
            await writer.WriteLineAsync("220 127.0.0.1 SmtpSink ready");
            while (await reader.ReadLineAsync(_stop.Token) is { } line)
            {
                var verb = (line.Length >= 4 ? line[..4] : line).ToUpperInvariant();
                switch (verb)
                {
                    case "EHLO" or "HELO":
                        await writer.WriteLineAsync("250 127.0.0.1 SmtpSink");
                        break;
                    case "MAIL":
                        from = Argument(line);
                        recipients.Clear();
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "RCPT":
                        recipients.Add(Argument(line));
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "DATA" when from is null || recipients.Count == 0:
                        await writer.WriteLineAsync("503 MAIL FROM and RCPT TO first");
                        break;
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CRLF>.<CRLF>");
                        var path = await SaveAsync(reader);
                        Console.WriteLine($"Saved {path} from {from} to {string.Join(", ", recipients)}");
                        from = null;
                        recipients.Clear();
                        await writer.WriteLineAsync("250 OK message saved");
                        break;
                    case "RSET":
                        from = null;
                        recipients.Clear();
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "NOOP":
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "QUIT":
                        await writer.WriteLineAsync("221 Bye");
                        return;
                    default:
                        await writer.WriteLineAsync("502 Command not implemented");
                        break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or OperationCanceledException or ObjectDisposedException) { }
    }

    private static string Argument(string line) => line[(line.IndexOf(':') + 1)..].Trim();

    private async Task<string> SaveAsync(StreamReader reader)
    {
        var text = new StringBuilder();
        while (await reader.ReadLineAsync(_stop.Token) is { } line && line != ".")
            text.Append(line.StartsWith('.') ? line[1..] : line).Append("\r\n");
        var name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _count)}.eml";
        var path = Path.Combine(Folder, name);
        await File.WriteAllTextAsync(path, text.ToString(), Encoding.Latin1);
        return path;
    }
}
