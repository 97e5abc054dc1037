/*
 * Declares the analytics calls for the AI assistant: one for showing its view, plus a clicked and
 * result pair each for paraphrasing and grammar fixing.
 */
namespace OfficeSuite.AIAssistant
{
    public interface IAIAssistantAnalytics
    {
        void TrackAIAssistantViewShown();

        void TrackAIAssistantParaphraseClicked(string language, int wordCount, int tokenCount);

        void TrackAIAssistantParaphraseResult(bool success, string errorMessage, string lang);

        void TrackAIAssistantFixGrammarClicked(string language, int wordCount, int tokenCount);

        void TrackAIAssistantFixGrammarResult(bool success, string errorMessage, string lang);
    }
}
