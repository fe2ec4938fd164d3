/*
 * Carries a message-box request from the referencing provider to whoever shows it, and carries the
 * operator's answer back in Response. The constructor fixes the caption, message, button code and
 * image code. PrepareButtons must run before the event is raised, to fill ButtonLabels and
 * HelpButton with localized text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;

namespace CALREFEN.Platform.Windows.Toolkit.Process.Referencing
{
    public class MessageBoxEventArgs : EventArgs
    {
        public string[] ButtonLabels { get; set; }

        public string HelpButton { get; set; }

        public readonly string Caption;

        public readonly string Msg;

        public readonly int Button;

        public readonly int Image;

        /// <summary>
        /// The event handler sets this field, and it stays null until then.
        /// </summary>
        public IInputResponse Response;

        public MessageBoxEventArgs(string caption, string msg, int button = 1, int image = 64)
        {
            this.Caption = caption;
            this.Msg = msg;
            this.Button = button;
            this.Image = image;
        }

        public void PrepareButtons(IEnumerable<string> buttons, bool addHelp)
        {
            List<string> stringList = new List<string>();
            // A null or empty list falls back to the Button code: 0 gives Ok, 1 gives Ok and
            // Cancel, 4 gives Yes and No, and 3 gives Yes, No and Cancel. Any other value, such as
            // 2, leaves ButtonLabels empty.
            if (buttons == null || !buttons.Any<string>())
            {
                if (this.Button == 0)
                    stringList.Add("Button_Ok".Localize());
                else if (this.Button == 1)
                {
                    stringList.Add("Button_Ok".Localize());
                    stringList.Add("Button_Cancel".Localize());
                }
                else if (this.Button == 4)
                {
                    stringList.Add("Button_Yes".Localize());
                    stringList.Add("Button_No".Localize());
                }
                else if (this.Button == 3)
                {
                    stringList.Add("Button_Yes".Localize());
                    stringList.Add("Button_No".Localize());
                    stringList.Add("Button_Cancel".Localize());
                }
            }
            else
                stringList = buttons.Select<string, string>(label => label.Localize()).ToList<string>();
            this.HelpButton = addHelp ? "Button_Help".Localize() : "";
            this.ButtonLabels = stringList.ToArray();
        }
    }
}
