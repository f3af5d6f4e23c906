// Stand-in for a Zebra label printer on the network: it listens on 127.0.0.1, answers the ~HS host status query
// (ready: no paper out, pause, buffer full, head or ribbon fault) and saves each label (^XA ... ^XZ) it receives to a file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Evribex.PrinterStandIn
{
    public sealed class PrinterDevice : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string labelFolder;
        private int labelCount;

        public PrinterDevice(int port, string labelFolder)
        {
            this.labelFolder = Directory.CreateDirectory(labelFolder).FullName;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }

                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var pending = new StringBuilder();
                var buffer = new byte[4096];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    var text = pending.ToString();
                    if (text.Contains("~HS"))
                    {
                        // The same reply every time, whatever has been received, unlike a real
                        // printer, whose reply follows its current state.
                        var status = "\x02" + "030,0,0,1245,000,0,0,0,000,0,0,0\x03\r\n\x02" + "001,0,0,0,1,2,6,0,00000000,1,000\x03\r\n\x02" + "1234,0\x03\r\n";
                        stream.Write(Encoding.ASCII.GetBytes(status));
                        text = text.Replace("~HS", string.Empty);
                    }

                    int start, end;
                    while ((start = text.IndexOf("^XA", StringComparison.Ordinal)) >= 0 && (end = text.IndexOf("^XZ", start, StringComparison.Ordinal)) >= 0)
                    {
                        var label = text.Substring(start, end + 3 - start);
                        // Writes the format's text to a numbered file and prints nothing, where a
                        // Zebra printer would render the label.
                        File.WriteAllText(Path.Combine(labelFolder, $"label-{Interlocked.Increment(ref labelCount):D4}.zpl"), label);
                        text = text.Substring(end + 3);
                    }

                    pending.Clear().Append(text);
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
