/*
 * Result of CrashDump.Create: the zip's path, size and MD5, plus the dump folder that Delete
 * removes.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    public class CrashDumpInfo
    {
        public long ZipSize { get; set; }
        public string ZipPath { get; set; }
        public byte[] ZipMd5 { get; set; }
        public string DumpFolder { get; set; }
    }
}
