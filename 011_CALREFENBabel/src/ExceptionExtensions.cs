using System;
using System.Reflection;

namespace CALREFEN.Babel
{
    /// <summary>
    /// Class ExceptionExtensions.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Gets the localizable message.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>System.Object.</returns>
        public static object GetLocalizableMessage(this Exception me)
        {
            // An AggregateException is reported by its first inner exception only, so the
            // wrapper's own generic message never reaches the caller.
            if (me is AggregateException e)
            {
                return e.GetUnwrappedLocalizableMessage();
            }

            // Loader failures often repeat the same message for many types; this branch lists the
            // outer message and then each distinct loader message once.
            if (me is ReflectionTypeLoadException l)
            {
                var b = new System.Text.StringBuilder();
                b.AppendLine(me.Message);

                // LoaderExceptions may be null, which the length guard treats as an empty list.
                for (var i = 0; i < (l.LoaderExceptions?.Length ?? 0); i++)
                {
                    var found = false;
                    var m = l.LoaderExceptions[i].Message;

                    // Quadratic scan over earlier entries keeps first-seen order without a set;
                    // fine for the small lists loaders produce.
                    for (var j = 0; j < i && !found; j++)
                    {
                        found = string.Compare(m, l.LoaderExceptions[j].Message, StringComparison.Ordinal) == 0;
                    }

                    if (!found)
                    {
                        b.AppendLine(m);
                    }
                }
                return b.ToString();
            }

            // Returns a LocalizableText object rather than a string when the message is
            // localizable, so callers can still translate it later.
            return (me as LocalizableException)?.LocalizedMessage?.LocalizedValue ?? me.Message;
        }

        /// <summary>
        /// Gets the lazy localizable message.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>LazyLocalizationString.</returns>
        public static LazyLocalizationString GetLazyLocalizableMessage(this Exception me)
        {
            return (me as LocalizableException)?.LocalizedMessage ?? new LazyLocalizationString(me.Message);
        }

        /// <summary>
        /// Gets the localizable message string.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>System.String.</returns>
        public static string GetLocalizableMessageString(this Exception me)
        {
            // Produces the encoded "://L/" form so the message can be stored and translated later;
            // plain exceptions fall back to Message.
            return ((me as LocalizableException)?.LocalizedMessage?.LocalizedValue as LocalizableText)?.Encode() ?? me.Message;
        }

        /// <summary>
        /// Gets the localizable message.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>System.Object.</returns>
        public static object GetUnwrappedLocalizableMessage(this AggregateException me)
        {
            // InnerException is assumed present; an AggregateException with no inner exception
            // would fail here.
            return (me ?? throw new ArgumentNullException(nameof(me))).InnerException.GetLocalizableMessage();
        }

        /// <summary>
        /// Gets the innermost exception message.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>System.String.</returns>
        public static string GetInnermostExceptionMessage(this Exception me)
        {
            // Recurses down the InnerException chain and returns the deepest message, for example
            // the third message of a three-level chain.
            return (me ?? throw new ArgumentNullException(nameof(me))).InnerException == null ? me.Message : me.InnerException.GetInnermostExceptionMessage();
        }
    }
}
