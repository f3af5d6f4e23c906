namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public static class DocumentKeyHelper
    {
        /// <summary>
        /// The longest document number the app keeps (the document field's limit).
        /// </summary>
        public const int MaxDocumentNumberLength = 50;

        /// <summary>
        /// Shortens a document number that is too long: the part up to keepIndex stays whole and the rest keeps its
        /// last characters; a negative keepIndex keeps no prefix.
        /// </summary>
        public static string TruncateDocumentNumber(this string documentNumber, int keepIndex)
        {
            if (documentNumber == null || documentNumber.Length <= MaxDocumentNumberLength)
                return documentNumber;
            string prefix = keepIndex >= 0 ? documentNumber.Substring(0, keepIndex + 1) : string.Empty;
            int tailLength = MaxDocumentNumberLength - prefix.Length;
            return prefix + documentNumber.Substring(documentNumber.Length - tailLength);
        }
    }
}
