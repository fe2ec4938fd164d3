using System;
using System.Text;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Extension methods for exceptions.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Writes the exception with its type, message and stack trace, followed by its inner
        /// exceptions (all those of an AggregateException), each indented one level deeper.
        /// </summary>
        public static string GetWellFormatedExceptionTree(this Exception exception)
        {
            var builder = new StringBuilder();
            AppendException(builder, exception, 0);
            return builder.ToString();
        }

        private static void AppendException(StringBuilder builder, Exception exception, int level)
        {
            if (exception == null)
                return;
            string indent = new string(' ', level * 2);
            builder.Append(indent).Append(exception.GetType().FullName).Append(": ").AppendLine(exception.Message);
            if (exception.StackTrace != null)
            {
                foreach (var line in exception.StackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                    builder.Append(indent).AppendLine(line);
            }

            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                    AppendException(builder, inner, level + 1);
            }
            else
            {
                AppendException(builder, exception.InnerException, level + 1);
            }
        }
    }
}
