/*
 * Holds event-name string constants. Each constant's identifier matches its string value exactly,
 * so the name in code is the literal text.
 */
namespace QuareFen.Modules.Analytics
{
    public static class SystemEvents
    {
        public const string page_view = "page_view";
        public const string app_start = "app_start";

        /// <summary>
        /// The cust_ prefix is part of the string value, not only of the constant name.
        /// </summary>
        public const string cust_first_open = "cust_first_open";

        public const string cust_app_update = "cust_app_update";
        public const string cust_user_engagement = "cust_user_engagement";

        public const string update_found = "update_found";

        public const string upgrade_to_64 = "upgrade_to_64";

        public const string select_content = "select_content";

        public const string microsoft_office_addin = "microsoft_office_addin";

    }
}
