/*
 * One message log entry: the time stamp, text and code flag are fixed at construction, and only
 * IsSelected can change afterwards.
 */
using System;

namespace Tool.CenServiceTool.ViewModels
{
    public class MessageViewModel
    {
        public MessageViewModel(DateTime timestamp, string content, bool isCode = false)
        {
            TimeStamp = timestamp;
            Content = content;
            IsCode = isCode;
        }

        public bool IsCode { get; private set; }

        public string Content { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public bool IsSelected { get; set; }
    }
}
