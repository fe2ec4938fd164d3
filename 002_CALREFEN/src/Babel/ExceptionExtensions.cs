namespace CALREFEN.Babel
{
    using System;
    using System.Text;
    using Common;

    /// <summary>
    /// Extends Exception class with methods to get translated messages.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Gets the appropriate localizable exception message for the given exception.
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        /// <remarks>Static to avoid NullReferenceException if ex instance is null.</remarks>
        public static object GetLocalizableMessage(this Exception me)
        {
            // An AggregateException is reduced to the message of its first inner exception only.
            var exceptionAsAggregateException = me as AggregateException;
            if (exceptionAsAggregateException != null)
                return exceptionAsAggregateException.GetUnwrappedLocalizableMessage();

            var exceptionAsReflectionException = me as System.Reflection.ReflectionTypeLoadException;
            if (exceptionAsReflectionException != null)
            {
                var sb = new StringBuilder();
                sb.AppendLine(me.Message);
                // Each loader message is added only if no earlier loader exception had the same
                // text, so duplicates are listed once; a null LoaderExceptions array adds nothing.
                for (var i = 0; i < exceptionAsReflectionException.LoaderExceptions?.Length; i++)
                {
                    var unique = false;
                    var message = exceptionAsReflectionException.LoaderExceptions[i].Message;
                    for (var j = 0; j < i && !unique; j++)
                        unique = string.Compare(message, exceptionAsReflectionException.LoaderExceptions[j].Message) == 0;
                    if (!unique)
                        sb.AppendLine(message);
                }
                return sb.ToString();
            }

            // The result is the LocalizableText object itself when the text is encoded, otherwise
            // a string, which is why the return type is object.
            return (me as LocalizableException)?.LocalizedMessage?.LocalizedValue ?? me.Message;
        }

        public static LazyLocalizationString GetLazyLocalizableMessage(this Exception me)
        {
            return (me as LocalizableException)?.LocalizedMessage ?? new LazyLocalizationString(me.Message);
        }

        /// <summary>
        /// Gets the appropriate localizable exception message for the given exception.
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        /// <remarks>Static to avoid NullReferenceException if ex instance is null.</remarks>
        public static string GetLocalizableMessageString(this Exception me)
        {
            // Falls back to the plain Message when the lazy value is a string and not a
            // LocalizableText.
            var localizableText = (me as LocalizableException)?.LocalizedMessage?.LocalizedValue as LocalizableText;
            return (object)localizableText == null ? me.Message : (string)localizableText;
        }

        /// <summary>
        /// Gets the appropriate localizable exception message for the given exception.
        /// If the AggregateException has only 1 inner exception, we automatically unwrap it.
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        /// <remarks>Static to avoid NullReferenceException if ex instance is null.</remarks>
        public static object GetUnwrappedLocalizableMessage(this AggregateException me)
        {
            return me.InnerException.GetLocalizableMessage();
        }
    }
}
