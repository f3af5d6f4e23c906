namespace Evribex.Tracking.Contract
{
    /// <summary>
    /// Fixed URN prefixes. The last two end with a colon, ready to take an appended value;
    /// SystemCode does not.
    /// </summary>
    public static class UriPrefixes
    {
        /// <summary>
        /// Gets urn schema prefix
        /// </summary>
        public static readonly string SystemCode = "urn:evribex:be:sc";

        /// <summary>
        /// Gets urn tobacco schema prefix
        /// </summary>
        public static readonly string SystemCodeTobacco = "urn:evribex:tobacco:be:sc:";

        /// <summary>
        /// Gets urn sgln schema prefix
        /// </summary>
        public static readonly string Sgln = "urn:evribex:be:sgln:";
    }
}
