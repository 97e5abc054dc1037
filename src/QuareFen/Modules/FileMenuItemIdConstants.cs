/*
 * Holds string identifiers for file menu items, each value identical to its constant name,
 * including Separator, which sits among the item ids as a value of its own.
 */
namespace QuareFen.Modules
{  
    /// <summary>
    /// The constants are reached through the type name; an instance gives access to nothing more.
    /// </summary>
    public class FileMenuItemIdConstants
    {
        public const string Info = "Info";
        public const string Account = "Account";
        public const string New = "New";
        public const string Open = "Open";
        public const string Save = "Save";
        public const string Sync = "Sync";
        public const string SaveAs = "SaveAs";
        public const string Print = "Print";
        public const string Share = "Share";
        public const string ExportToPDF = "ExportToPDF";
        public const string Close = "Close";
        public const string Settings = "Settings";
        public const string ContactSupport = "ContactSupport";
        public const string About = "About";
        public const string Import = "Import";
        public const string Home = "Home";
        public const string Separator = "Separator";
    }
}
