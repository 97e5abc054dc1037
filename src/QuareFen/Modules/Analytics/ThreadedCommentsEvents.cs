/*
 * Holds one event-name constant whose identifier and string value are identical.
 */
namespace QuareFen.Modules.Analytics
{
    public static class ThreadedCommentsEvents
    {
        public const string loaded_file_with_rich_text_in_comments = "loaded_file_with_rich_text_in_comments";
    }
}
