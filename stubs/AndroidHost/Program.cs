// Stand-in for the Android device: starts the app and lets a person (or a test) use it through the console.
using System;
using System.IO;
using System.Text.Json;

namespace Evribex.AndroidHost
{
    public static class Program
    {
        /// <summary>
        /// Settings from host.json (app data folder, device maker and model, app settings); arguments
        /// --data, --maker, --model override them. Then one command per input line (help lists them).
        /// </summary>
        public static int Main(string[] args)
        {
            var config = JsonSerializer.Deserialize<HostConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "host.json")));
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") config.AppData = args[i + 1];
                if (args[i] == "--maker") config.Manufacturer = args[i + 1];
                if (args[i] == "--model") config.Model = args[i + 1];
            }
            // When the app closes itself (a restart it asks for), the user opens it again from the launcher.
            bool closed = false;
            Android.App.Activity.Finished += (sender, e) => closed = true;
            var device = DeviceHost.Start(config);
            Console.WriteLine(device.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                Console.WriteLine(device.Command(line));
                if (closed)
                {
                    closed = false;
                    device.Dispose();
                    device = DeviceHost.Start(config);
                    Console.WriteLine("(the app closed; it is opened again)");
                    Console.WriteLine(device.Screen());
                }
            }
            device.Dispose();
            return 0;
        }
    }
}
