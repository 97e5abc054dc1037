/*
 * Declares the translation analytics calls and two enums. TranslateModeOut takes both enums, one
 * for how translate mode was closed and one for its outcome, along with a translated page count.
 */
namespace QuareFen.Translation
{
    public interface ITranslationAnalytics
    {
        void TrackTranslateViewShown();

        void TrackTranslateClicked(int wordCount, long fileSizeBytes, bool overLimit);

        void TrackTranslateResult(bool success, string errorCode, int chargedCharacters, int exceededWords, bool exceededLimit);

        /// <summary>
        /// This overload omits exceededWords and exceededLimit, and every implementer must provide
        /// both overloads.
        /// </summary>
        void TrackTranslateResult(bool success, string errorCode, int chargedCharacters);

        void TranslateModeIn(string sourceLang, string destLang, bool reloaded);
        void TranslateModeOut(TranslateClose translateClose, int translatedPages, TranslateResult result);
    }

    public enum TranslateClose
    {
        BackToOriginalDocument,
        WindowClose
    }

    public enum TranslateResult
    {
        /// <summary>
        /// None is listed first, so it is this enum's default value (0).
        /// </summary>
        None,
        Success,
        ServerError,
        ClientError
    }
}
