namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    internal static class QuaviZoConstants
    {
        public const string CLIENT_ID = "PriraTor";

        // "documentId" instead of "Document_ID" because filter fields are case sensitive
        public const string DOCUMENT_ID = "documentId";

        /// <summary>
        /// Separator for multi-valued fields; the provider uses the same literal when splitting and
        /// joining.
        /// </summary>
        internal const string MULTIPLE_DELIMITER = " || ";

    }
}
