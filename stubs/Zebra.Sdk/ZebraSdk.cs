// Stand-in for the Zebra printer SDK: a TCP connection really opens the printer's address and port; a Bluetooth
// printer is one the host lists (BluetoothDiscoverer.HostPrinters), reached at the TCP endpoint the host gives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Comm
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public interface Connection
    {
        bool Connected { get; }
        void Open();
        void Close();
        void Write(byte[] data);

        /// <summary>
        /// Reads what the printer sent, waiting up to the timeout for its first bytes.
        /// </summary>
        byte[] Read(int timeoutMilliseconds = 2000);
    }

    public class TcpConnection : Connection
    {
        private readonly string address;
        private readonly int port;
        private TcpClient client;

        public TcpConnection(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        public bool Connected => client?.Connected == true;

        public void Open()
        {
            try
            {
                client = new TcpClient();
                if (!client.ConnectAsync(address, port).Wait(TimeSpan.FromSeconds(5)))
                    throw new ConnectionException($"Could not connect to {address}:{port}: timed out");
            }
            catch (Exception e) when (e is SocketException or AggregateException)
            {
                throw new ConnectionException($"Could not connect to {address}:{port}: {e.GetBaseException().Message}", e);
            }
        }

        public void Close()
        {
            client?.Dispose();
            client = null;
        }

        public void Write(byte[] data)
        {
            if (!Connected) throw new ConnectionException("The connection is not open");
            client.GetStream().Write(data, 0, data.Length);
            client.GetStream().Flush();
        }

        public byte[] Read(int timeoutMilliseconds = 2000)
        {
            if (!Connected) throw new ConnectionException("The connection is not open");
            var stream = client.GetStream();
            var result = new MemoryStream();
            var buffer = new byte[4096];
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < deadline && result.Length == 0 || stream.DataAvailable)
            {
                if (!stream.DataAvailable)
                {
                    Thread.Sleep(20);
                    continue;
                }
                var read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0) break;
                result.Write(buffer, 0, read);
                Thread.Sleep(20);
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// A connection to a Bluetooth printer the host lists.
    /// </summary>
    public class BluetoothConnection : TcpConnection
    {
        /// <summary>
        /// Throws ConnectionException already when the address is not among the host's printers,
        /// and the link is TCP; the real BluetoothConnection only stores the address here and opens
        /// a Bluetooth socket in Open.
        /// </summary>
        public BluetoothConnection(string macAddress) : base(Endpoint(macAddress).host, Endpoint(macAddress).port)
        {
            MacAddress = macAddress;
        }

        public string MacAddress { get; }

        private static (string host, int port) Endpoint(string macAddress)
        {
            var printer = BluetoothDiscoverer.HostPrinters.FirstOrDefault(p => string.Equals(p.Address, macAddress, StringComparison.OrdinalIgnoreCase))
                          ?? throw new ConnectionException($"No Bluetooth printer {macAddress} in range");
            return (printer.Host, printer.Port);
        }
    }
}

namespace Zebra.Sdk.Printer
{
    using Zebra.Sdk.Comm;

    public class PrinterStatus
    {
        public bool isReadyToPrint;
        public bool isHeadCold;
        public bool isHeadOpen;
        public bool isHeadTooHot;
        public bool isPaperOut;
        public bool isPartialFormatInProgress;
        public bool isPaused;
        public bool isReceiveBufferFull;
        public bool isRibbonOut;
    }

    public interface ZebraPrinter
    {
        PrinterStatus GetCurrentStatus();
        void SendCommand(string command);
    }

    public static class ZebraPrinterFactory
    {
        /// <summary>
        /// Always a ZPL printer in this stub; the real factory asks the printer for its control
        /// language and may return a CPCL printer.
        /// </summary>
        public static ZebraPrinter GetInstance(Connection connection) => new ZplPrinter(connection);

        /// <summary>
        /// A ZPL printer: the status comes from the ~HS host status query.
        /// </summary>
        private sealed class ZplPrinter : ZebraPrinter
        {
            private readonly Connection connection;

            public ZplPrinter(Connection connection) => this.connection = connection;

            public void SendCommand(string command) => connection.Write(Encoding.UTF8.GetBytes(command));

            /// <summary>
            /// ~HS answers three framed lines: the first holds the paper out (2nd field), pause (3rd), buffer full (6th)
            /// and partial format (8th) flags and the under and over temperature flags (11th, 12th); the second the
            /// head up (3rd) and ribbon out (4th) flags.
            /// </summary>
            public PrinterStatus GetCurrentStatus()
            {
                connection.Write(Encoding.ASCII.GetBytes("~HS"));
                var lines = Encoding.ASCII.GetString(connection.Read()).Split('\x03')
                    .Select(l => l.Trim('\x02', '\r', '\n', ' ')).Where(l => l.Length > 0).Select(l => l.Split(',')).ToList();
                if (lines.Count < 2 || lines[0].Length < 12 || lines[1].Length < 4)
                    throw new ConnectionException("The printer gave no valid status");
                static bool Flag(string[] fields, int index) => fields[index].Trim() == "1";
                var status = new PrinterStatus
                {
                    isPaperOut = Flag(lines[0], 1),
                    isPaused = Flag(lines[0], 2),
                    isReceiveBufferFull = Flag(lines[0], 5),
                    isPartialFormatInProgress = Flag(lines[0], 7),
                    isHeadCold = Flag(lines[0], 10),
                    isHeadTooHot = Flag(lines[0], 11),
                    isHeadOpen = Flag(lines[1], 2),
                    isRibbonOut = Flag(lines[1], 3)
                };
                status.isReadyToPrint = !(status.isPaperOut || status.isPaused || status.isReceiveBufferFull || status.isHeadTooHot
                                          || status.isHeadOpen || status.isRibbonOut);
                return status;
            }
        }
    }
}

namespace Zebra.Sdk.Printer.Discovery
{
    public interface DiscoveryHandler
    {
        void DiscoveryError(string message);
        void DiscoveryFinished();
        void FoundPrinter(DiscoveredPrinter printer);
    }

    public class DiscoveredPrinter
    {
        public DiscoveredPrinter(string address, IDictionary<string, string> discoveryDataMap)
        {
            Address = address;
            DiscoveryDataMap = discoveryDataMap;
        }

        public string Address { get; }

        public IDictionary<string, string> DiscoveryDataMap { get; }
    }

    /// <summary>
    /// Finds the Bluetooth printers in range: those the host lists.
    /// </summary>
    public static class BluetoothDiscoverer
    {
        public sealed record HostPrinter(string Address, string FriendlyName, string Host, int Port);

        public static List<HostPrinter> HostPrinters { get; } = new List<HostPrinter>();

        public static void FindPrinters(object context, DiscoveryHandler handler)
        {
            // Runs with the context ignored and only the friendly name in the discovery data; the
            // real discoverer scans for nearby Bluetooth devices.
            foreach (var printer in HostPrinters.ToList())
                handler.FoundPrinter(new DiscoveredPrinter(printer.Address, new Dictionary<string, string> { ["FRIENDLY_NAME"] = printer.FriendlyName }));
            handler.DiscoveryFinished();
        }
    }
}
