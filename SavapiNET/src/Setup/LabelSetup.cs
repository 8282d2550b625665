namespace Setup
{
    /// <summary>
    /// The label of the product, used in its registry key and its log folder.
    /// </summary>
    public static class LabelSetup
    {
        /// <summary>
        /// The name of the company.
        /// </summary>
        public const string CompanyName = "Security";

        /// <summary>
        /// The name of the product label.
        /// </summary>
        public const string LabelName = "Security";
    }
}
