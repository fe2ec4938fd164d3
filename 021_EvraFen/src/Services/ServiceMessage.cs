/*
 * A single timestamped service message with a type, text and write attempt count, formatted as one
 * tab-separated log line.
 */
using EvraFen.Utilities;
using System;

// ReSharper disable once CheckNamespace
namespace EvraFen.Services
{
    public class ServiceMessage
    {
        public ServiceMessageType Type { get; set; }
        /// <summary>
        /// Set when the object is created, in local time.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now;
        public int WriteAttempt { get; set; }
        public string Text { get; set; }

        public ServiceMessage(ServiceMessageType type, string message)
        {
            Type = type;
            Text = message;
        }

        public override string ToString()
        {
            // The suffix appears only from the second attempt on. WriteAttempt 3 gives " (#3)",
            // while 0 or 1 gives nothing.
            var attempt = WriteAttempt > 1 ? $" (#{WriteAttempt})" : string.Empty;
            return $"{DateTimeUtility.GetReadableTimeStamp(Date)}\t{Type.ToString().ToUpper()}\t{Text}{attempt}";
        }
    }

}
