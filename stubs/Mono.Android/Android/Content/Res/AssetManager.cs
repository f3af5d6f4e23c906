// Stand-in for Mono.Android's Android.Content.Res.AssetManager: the app's assets, read from a folder on this machine.
using System.IO;
using System.Linq;

namespace Android.Content.Res
{
    public class AssetManager
    {
        /// <summary>The folder that holds the assets; the host sets it.</summary>
        public static string Folder { get; set; } = Path.Combine(System.AppContext.BaseDirectory, "Assets");

        public string[] List(string path)
        {
            var folder = Path.Combine(Folder, path);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Folder, fileName));
    }
}
