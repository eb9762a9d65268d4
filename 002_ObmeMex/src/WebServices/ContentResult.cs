namespace ObmeMex.WebServices
{
    /// <summary>
    /// Represents the data model sent to the client from the web service calls.
    /// </summary>
    public class ContentResult
    {
        /// <summary>
        /// Represents zero or more name/value pairs (i.e. Products, Vendors, or Categories).
        /// </summary>
        public IdNamePair[] Items { get; set; }
    }
}
