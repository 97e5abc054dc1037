// Stand-in for the maker's QuareFen.Core.Contracts library: only the logger members that src/ calls.
using System;

namespace QuareFen.Core.Contracts.Interfaces
{
    /// <summary>
    /// The logger that the library's caller hands in.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);
        void LogError(string message);
        void LogError(Exception exception);
    }
}
