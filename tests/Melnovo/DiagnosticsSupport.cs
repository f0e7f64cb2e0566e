namespace Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.Win32;

    /// <summary>Sets registry values (Mono's file-backed registry) and puts back what was there on Dispose.</summary>
    internal sealed class RegistrySeed : IDisposable
    {
        private readonly List<Action> undo = new List<Action>();

        public RegistrySeed Set(RegistryKey root, string path, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            // The first key of the path that is not there yet is removed with all below it at the end.
            var parts = path.Split('\\');
            // For "A\B\C" this checks "A", then "A\B", then "A\B\C" and keeps the first missing
            // one. The result is null when the whole path already exists.
            var created = Enumerable.Range(1, parts.Length).Select(n => string.Join("\\", parts.Take(n)))
                .FirstOrDefault(p => { using (var k = root.OpenSubKey(p)) { return k == null; } });
            using (var key = root.CreateSubKey(path))
            {
                var old = key.GetValue(name);
                // When there was no old value, oldKind is never used.
                var oldKind = old == null ? kind : key.GetValueKind(name);
                key.SetValue(name, value, kind);
                // Flushing puts the value into the backing file before the program reads it from
                // another process.
                key.Flush();
                this.undo.Add(() =>
                {
                    // Deleting the key this call created also removes every value set beneath it
                    // later.
                    if (created != null)
                    {
                        root.DeleteSubKeyTree(created, false);
                        return;
                    }

                    using (var k = root.CreateSubKey(path))
                    {
                        if (old == null)
                        {
                            k.DeleteValue(name, false);
                        }
                        else
                        {
                            k.SetValue(name, old, oldKind);
                        }

                        k.Flush();
                    }
                });
            }

            return this;
        }

        public void Dispose()
        {
            // Undo runs last-set-first, so a value set twice ends at the value it had before the
            // first Set.
            this.undo.Reverse();
            this.undo.ForEach(a => a());
        }
    }

    /// <summary>A TCP listener on 127.0.0.1 that answers every request with one fixed HTTP response.</summary>
    internal sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, read back through Port after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public LoopbackServer(string status, string body = "")
        {
            this.listener.Start();
            // Stop in Dispose makes the pending accept throw, which ends this loop.
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await this.listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    // Each client is answered on its own task, so a slow client does not hold up
                    // the next accept.
                    _ = Task.Run(() => this.Answer(client, status, body));
                }
            });
        }

        public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

        /// <summary>The first line of each request received.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public void Dispose() => this.listener.Stop();

        private void Answer(TcpClient client, string status, string body)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                // A client that drops mid-exchange only ends its own exchange.
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var line = reader.ReadLine();
                    // Null means the client closed without sending anything.
                    if (line == null)
                    {
                        return;
                    }

                    this.Requests.Enqueue(line);
                    // Reads the headers up to the blank line, or the end of the stream, before
                    // answering.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }

                    var bytes = Encoding.UTF8.GetBytes(body);
                    // Content-Length and Connection: close mark the end of the body. The default
                    // empty body gives Content-Length: 0.
                    var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
