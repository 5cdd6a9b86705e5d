// Stand-in for the maker's logger: one timestamped line a call, Info to standard output, Error to standard error.
using System;
using System.Text;

namespace Fenlalio.CommonLibrary.Helpers
{
    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        public void Info(string message) => Console.Out.WriteLine($"{DateTime.Now:O} INFO {message}");

        public void Error(string message) => Console.Error.WriteLine($"{DateTime.Now:O} ERROR {message}");

        public void Error(Exception exception) => Error(exception.GetAllMessagesAndStackTrace());
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of its inner ones, then its stack trace.
        /// </summary>
        public static string GetAllMessagesAndStackTrace(this Exception exception)
        {
            var builder = new StringBuilder();
            for (var inner = exception; inner != null; inner = inner.InnerException)
                builder.AppendLine(inner.Message);
            return builder.Append(exception.StackTrace).ToString();
        }
    }
}
