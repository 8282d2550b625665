using System;

namespace Setup
{
    /// <summary>
    /// Common folders of the product.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Gets the documents folder of the current user.
        /// </summary>
        public static string DocumentsFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
        }
    }
}
