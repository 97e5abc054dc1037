/*
 * Holds string constants naming three main-window stages and one category label for time
 * measurement.
 */
namespace QuareFen.Modules.Analytics
{
    public static class PerformanceAction
    {
        public const string ACTION_MAIN_WINDOW_INITIALIZED = "MainWindowInitialized";
        public const string ACTION_MAIN_WINDOW_CREATING = "MainWindowCreating";
        public const string ACTION_MAIN_WINDOW_OPENED = "MainWindowOpened";

        public const string CATEGORY_TIME_MEASUREMENT = "Time measurement";

    }
}
