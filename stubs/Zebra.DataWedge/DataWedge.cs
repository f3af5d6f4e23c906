// Stand-in for Zebra's DataWedge service (part of a Zebra device): it answers the DataWedge API intents on the
// broadcast bus (profile list, profile creation and configuration, profile switch, soft trigger) and sends each
// scan with the intent output of the active profile. The host installs it and makes the scanner read through Scan.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Zebra.DataWedge
{
    public static class DataWedgeService
    {
        private const string Api = "com.symbol.datawedge.api.";
        private static Receiver receiver;

        public static HashSet<string> Profiles { get; } = new HashSet<string> { "Profile0 (default)" };
        public static Dictionary<string, string> IntentActions { get; } = new Dictionary<string, string>();
        public static Dictionary<string, string> SelectedScanners { get; } = new Dictionary<string, string>();
        public static List<string> SoftTriggers { get; } = new List<string>();
        public static string ActiveProfile { get; private set; } = "Profile0 (default)";

        public static void Install()
        {
            if (receiver != null) return;
            receiver = new Receiver();
            Android.App.Application.Context.RegisterReceiver(receiver, new IntentFilter(Api + "ACTION"));
        }

        /// <summary>
        /// The scanner reads a code; DataWedge broadcasts it with the active profile's intent action.
        /// </summary>
        public static void Scan(string code, string labelType, string source = "scanner")
        {
            if (!IntentActions.TryGetValue(ActiveProfile, out var action)) return;
            Android.App.Application.Context.SendBroadcast(new Intent(action)
                .PutExtra("com.symbol.datawedge.data_string", code)
                .PutExtra("com.symbol.datawedge.label_type", "LABEL-TYPE-" + labelType)
                .PutExtra("com.symbol.datawedge.source", source));
        }

        private sealed class Receiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.HasExtra(Api + "GET_PROFILES_LIST"))
                {
                    context.SendBroadcast(new Intent(Api + "RESULT_ACTION").PutExtra(Api + "RESULT_GET_PROFILES_LIST", Profiles.ToArray()));
                }

                if (intent.GetBundleExtra(Api + "SET_CONFIG") is { } config)
                {
                    Configure(config);
                }

                if (intent.GetStringExtra(Api + "SWITCH_TO_PROFILE") is { } profile && Profiles.Contains(profile))
                {
                    ActiveProfile = profile;
                }

                if (intent.GetStringExtra(Api + "SOFT_SCAN_TRIGGER") is { } trigger)
                {
                    SoftTriggers.Add(trigger);
                }
            }

            private static void Configure(Bundle config)
            {
                var profile = config.GetString("PROFILE_NAME");
                if (config.GetString("CONFIG_MODE") == "CREATE_IF_NOT_EXIST") Profiles.Add(profile);
                if (!Profiles.Contains(profile)) return;

                var plugin = config.GetBundle("PLUGIN_CONFIG");
                var parameters = plugin?.GetBundle("PARAM_LIST");
                if (plugin?.GetString("PLUGIN_NAME") == "INTENT" && parameters?.GetString("intent_action") is { } action)
                {
                    IntentActions[profile] = action;
                }

                if (plugin?.GetString("PLUGIN_NAME") == "BARCODE" && parameters?.GetString("scanner_selection_by_identifier") is { } scanner)
                {
                    SelectedScanners[profile] = scanner;
                }
            }
        }
    }
}
