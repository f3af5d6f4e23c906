// Stand-in for a Zebra label printer on the network: started with its settings (printer.json: Port, LabelFolder).
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using Evribex.PrinterStandIn;

var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "printer.json"))).RootElement;
var port = args.Length > 0 ? int.Parse(args[0]) : settings.GetProperty("Port").GetInt32();
using var printer = new PrinterDevice(port, settings.GetProperty("LabelFolder").GetString());
printer.Start();
Console.WriteLine($"Printer stand-in on 127.0.0.1:{printer.Port}, labels saved to {Path.GetFullPath(settings.GetProperty("LabelFolder").GetString())}");
Thread.Sleep(Timeout.Infinite);
