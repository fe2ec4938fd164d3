/*
 * Keeps a newest-first log of messages for display and offers commands that copy the selected or
 * all message texts to the clipboard or clear the log. Every insert goes to index 0, so the
 * collection runs from newest to oldest, and both copy commands join each Content in that order,
 * one line per message. Each command body swallows any exception, so a clipboard or collection
 * error never reaches the caller.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using Tool.CenServiceTool.Commands;
using System.Windows;
using System.Windows.Input;

namespace Tool.CenServiceTool.ViewModels
{
    public sealed class MessagesViewModel : ViewModelBase
    {
        public ObservableCollection<MessageViewModel> Messages { get; }

        public void AddMessage(string content, bool isCode = false)
        {
            // Timestamp comes from CalrefenDateTime.Now at insertion time, not from when the message
            // was produced.
            Messages.Insert(0, new MessageViewModel(CalrefenDateTime.Now, content, isCode));
        }

        /// <summary>
        /// The caller's timestamp is stored as given, but the message still goes to the top. The
        /// list is therefore ordered by insertion, not by timestamp, and an older timestamp added
        /// later appears first.
        /// </summary>
        public void AddMessage(DateTime timestamp, string content, bool isCode = false)
        {
            Messages.Insert(0, new MessageViewModel(timestamp, content, isCode));
        }

        public ICommand CopyToClipboardCommand { get; private set; }
        public ICommand CopyAllToClipboardCommand { get; private set; }
        public ICommand ClearMsgCommand { get; private set; }

        private void ClearMsg()
        {
            try
            {
                Messages.Clear();
            }
            catch (Exception) { }

        }
        private void CopyToClipboard()
        {
            try
            {
                // Selection comes from each item's IsSelected flag, and ToArray takes a snapshot.
                // For example, with three messages where the two oldest are selected, two lines
                // are copied, the newer one first.
                var selMsgs = Messages.Where(m => m.IsSelected).ToArray();

                if (selMsgs.Any())
                {
                    // The capacity of 10 characters per message is only a starting size; the
                    // builder grows as needed.
                    var sb = new StringBuilder(selMsgs.Length * 10);
                    selMsgs.ForEach(m => sb.AppendLine(m.Content));
                    Clipboard.SetText(sb.ToString());
                }
            }
            catch (Exception) { }
        }

        private void CopyAllToClipboard()
        {
            try
            {
                // An empty log leaves the clipboard unchanged.
                if (Messages.Any())
                {
                    var sb = new StringBuilder(Messages.Count * 10);
                    Messages.ForEach(m => sb.AppendLine(m.Content));
                    Clipboard.SetText(sb.ToString());
                }
            }
            catch (Exception) { }
        }


        public MessagesViewModel()
        {
            CopyToClipboardCommand = new DelegateCommand(CopyToClipboard);
            CopyAllToClipboardCommand = new DelegateCommand(CopyAllToClipboard);
            ClearMsgCommand = new DelegateCommand(ClearMsg);
            Messages = new ObservableCollection<MessageViewModel>();
        }
    }
}
