namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    internal static class QuaviZoConstants
    {
        public const string CLIENT_ID = "PriraTor";

        // "documentId" instead of "Document_ID" because filter fields are case sensitive
        public const string DOCUMENT_ID = "documentId";

        /// <summary>
        /// Separator for multi-valued fields; the desktop pickers join with it and the upload splits
        /// on it.
        /// </summary>
        internal const string MULTIPLE_DELIMITER = " || ";

    }
}
