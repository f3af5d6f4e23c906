// Stand-in for Mono.Android's Android.Content.Context: the app's environment on this machine, with the broadcasts
// of the device delivered in-process.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Android.Content
{
    public abstract class Context
    {
        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public Android.Content.PM.ContentResolver ContentResolver { get; } = new Android.Content.PM.ContentResolver();

        /// <summary>The app's package name; the host sets it.</summary>
        public string PackageName { get; set; }

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers = new();
        private static readonly Dictionary<string, Intent> sticky = new();
        private static Task delivered = Task.CompletedTask;

        /// <summary>Completes when every broadcast sent so far has been delivered.</summary>
        public static Task BroadcastsDelivered
        {
            get { lock (receivers) return delivered; }
        }

        /// <summary>
        /// Registers the receiver for the filter's actions; answers the last sticky broadcast of those actions.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((receiver, filter, this));
                return filter.Actions.Select(a => sticky.GetValueOrDefault(a)).FirstOrDefault(i => i != null);
            }
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // Removing a receiver that was never registered does nothing here, while Android
            // throws IllegalArgumentException.
            lock (receivers) receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// Delivers the intent later, in order, to the receivers registered for its action at delivery time.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            lock (receivers)
            {
                // Receivers run on a thread-pool thread, one broadcast after another, unlike
                // Android, which calls OnReceive on the app's main thread.
                delivered = delivered.ContinueWith(_ =>
                {
                    List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> targets;
                    lock (receivers) targets = receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList();
                    foreach (var target in targets) target.Receiver.OnReceive(target.Context, intent);
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// A broadcast that stays for the receivers registered later, as the battery state does.
        /// </summary>
        public void SendStickyBroadcast(Intent intent)
        {
            // Needs no permission here, while Android throws a SecurityException unless the app
            // holds the BROADCAST_STICKY permission.
            lock (receivers) sticky[intent.Action] = intent;
            SendBroadcast(intent);
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        public IntentFilter()
        {
        }

        public IntentFilter(string action) => AddAction(action);

        public List<string> Actions { get; } = new List<string>();
        public List<string> Categories { get; } = new List<string>();

        public void AddAction(string action) => Actions.Add(action);

        public void AddCategory(string category) => Categories.Add(category);
    }

    public class Intent
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public string Action { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, Android.OS.Bundle value) => Put(name, value);

        public bool HasExtra(string name) => extras.ContainsKey(name);

        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;

        public string[] GetStringArrayExtra(string name) => extras.GetValueOrDefault(name) as string[];

        public Android.OS.Bundle GetBundleExtra(string name) => extras.GetValueOrDefault(name) as Android.OS.Bundle;

        public int GetIntExtra(string name, int defaultValue) => extras.GetValueOrDefault(name) is int value ? value : defaultValue;

        private Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }
    }
}
