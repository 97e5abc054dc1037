using System;
using QuareFen.Core.Contracts.Interfaces;

namespace RecoveryExample
{
    /// <summary>
    /// The logger that the caller hands in: it writes to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public void LogInfo(string message)
        {
            Console.WriteLine("Info: " + message);
        }

        public void LogError(string message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public void LogError(Exception exception)
        {
            Console.Error.WriteLine("Error: " + exception);
        }
    }
}
