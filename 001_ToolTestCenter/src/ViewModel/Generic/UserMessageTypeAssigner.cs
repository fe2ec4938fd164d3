/*
 * Turns a UserMessageType into the three buttons of a user message dialog, giving each a
 * visibility function, a localized tooltip, an icon and, for some types, enablement or colours.
 * UserMessageViewModel calls it and then adds commands that map the first, second and third button
 * to ButtonResult.ButtonOk, Button2 and Button3. A caller therefore learns which position was
 * pressed, not which label that position showed.
 */
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.UI.WPF.Resources.Icons;

namespace Tool.TestCenter.ViewModel.Generic
{
	public static class UserMessageTypeAssigner
	{
		/// <summary>
		/// New buttons are built on every call, so nothing is shared between dialogs. A type
		/// missing from the switch leaves the buttons with only the white foreground set.
		/// </summary>
		public static void SetButtonBasedOnUserMessageType(UserMessageType userMessageType,
		                                                   out GenericButtonViewModel button1,
		                                                   out GenericButtonViewModel button2,
		                                                   out GenericButtonViewModel button3)
		{
			button1 = new GenericButtonViewModel();
			button2 = new GenericButtonViewModel();
			button3 = new GenericButtonViewModel();
			button1.ForegroundColor = Brushes.White;
			// Buttons two and three take button1's brush, so all three start with white text.
			button2.ForegroundColor = button1.ForegroundColor;
			button3.ForegroundColor = button1.ForegroundColor;
			switch (userMessageType)
			{
				case UserMessageType.Ok:
					// Only the first button is visible, labelled Ok.
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => false;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Ok"));
					button1.Icon = KnownGlyphIcon.Ok;
					break;
				// Ok on the first button and Retry on the second; the third stays hidden and gets
				// no tooltip or icon.
				case UserMessageType.OkRetry:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Ok"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Retry"));
					button1.Icon = KnownGlyphIcon.Ok;
					button2.Icon = KnownGlyphIcon.Retry;
					break;
				// Yes and No on the first two buttons; the third stays hidden.
				case UserMessageType.YesNo:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Yes"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_No"));
					button1.Icon = KnownGlyphIcon.Yes;
					button2.Icon = KnownGlyphIcon.No;
					break;
				// Ok and Cancel on the first two buttons; the third stays hidden.
				case UserMessageType.OkCancel:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Ok"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Cancel"));
					button1.Icon = KnownGlyphIcon.Ok;
					button2.Icon = KnownGlyphIcon.Cancel;
					break;

				// The third button gets the Fixed tooltip and Service icon but stays hidden, so
				// only Ok and Nok show; the Nok button uses the No icon.
				case UserMessageType.OkNok:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Ok"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Nok"));
					button3.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Fixed"));
					button1.Icon = KnownGlyphIcon.Ok;
					button2.Icon = KnownGlyphIcon.No;
					button3.Icon = KnownGlyphIcon.Service;
					break;
				// Same labels and icons as OkNok, but the third button is shown and each button
				// gets its own background: green for Ok, red for Nok and yellow for Fixed.
				case UserMessageType.OkNokFixed:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => true;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Ok"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Nok"));
					button3.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Fixed"));
					button1.Icon = KnownGlyphIcon.Ok;
					button2.Icon = KnownGlyphIcon.No;
					button3.Icon = KnownGlyphIcon.Service;
					button1.BackgroundColor = Brushes.LightGreen;
					button2.BackgroundColor = Brushes.Red;
					button3.BackgroundColor = Brushes.Yellow;

					// Black text replaces the white set above on all three coloured buttons.
					button1.ForegroundColor = Brushes.Black;
					button2.ForegroundColor = button1.ForegroundColor;
					button3.ForegroundColor = button1.ForegroundColor;
					break;
				// Retry on the first button and Cancel on the second, so a press on Retry reports
				// ButtonResult.ButtonOk.
				case UserMessageType.RetryCancel:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Retry"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Cancel"));
					button1.Icon = KnownGlyphIcon.Retry;
					button2.Icon = KnownGlyphIcon.Cancel;
					break;
				// All three buttons are hidden, though they still get the Ok, Nok and Fixed
				// tooltips and icons.
				case UserMessageType.UnKnown:
					button1.IsVisibleFunc = () => false;
					button2.IsVisibleFunc = () => false;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Ok"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Nok"));
					button3.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Fixed"));
					button1.Icon = KnownGlyphIcon.Ok;
					button2.Icon = KnownGlyphIcon.No;
					button3.Icon = KnownGlyphIcon.Service;
					break;
				// Here the positions differ from their labels: the first button is Back with the
				// Decrease icon, the second is Continue with FastForward, and the third is Skip
				// with the Ok icon. A press on Back therefore reports ButtonResult.ButtonOk.
				case UserMessageType.ContinueGoBackSkip:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => true;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Back"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Continue"));
					button3.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Skip"));
					button1.Icon = KnownGlyphIcon.Decrease;
					button2.Icon = KnownGlyphIcon.FastForward;
					button3.Icon = KnownGlyphIcon.Ok;
					break;
				// As ContinueGoBackSkip, but the Back button is shown disabled through
				// IsEnabledFunc.
				case UserMessageType.ContinueNoGoBackSkip:
					button1.IsVisibleFunc = () => true;
					button1.IsEnabledFunc = () => false;
					button2.IsVisibleFunc = () => true;
					button3.IsVisibleFunc = () => true;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Back"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Continue"));
					button3.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Skip"));
					button1.Icon = KnownGlyphIcon.Decrease;
					button2.Icon = KnownGlyphIcon.FastForward;
					button3.Icon = KnownGlyphIcon.Ok;
					break;
				// As ContinueGoBackSkip, but the Continue button is shown disabled.
				case UserMessageType.NoContinueGoBackSkip:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => true;
					button2.IsEnabledFunc = () => false;
					button3.IsVisibleFunc = () => true;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Back"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Continue"));
					button3.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Skip"));
					button1.Icon = KnownGlyphIcon.Decrease;
					button2.Icon = KnownGlyphIcon.FastForward;
					button3.Icon = KnownGlyphIcon.Ok;
					break;
				// Back and Continue are both shown but disabled; Skip gets no enablement function
				// here.
				case UserMessageType.NoContinueNoGoBackSkip:
					button1.IsVisibleFunc = () => true;
					button1.IsEnabledFunc = () => false;
					button2.IsVisibleFunc = () => true;
					button2.IsEnabledFunc = () => false;
					button3.IsVisibleFunc = () => true;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Back"));
					button2.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Continue"));
					button3.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Skip"));
					button1.Icon = KnownGlyphIcon.Decrease;
					button2.Icon = KnownGlyphIcon.FastForward;
					button3.Icon = KnownGlyphIcon.Ok;
					break;
				// Only the first button shows, labelled Restart with the Restart icon.
				case UserMessageType.Restart:
					button1.IsVisibleFunc = () => true;
					button2.IsVisibleFunc = () => false;
					button3.IsVisibleFunc = () => false;
					button1.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Restart"));
					button1.Icon = KnownGlyphIcon.Restart;
					break;
			}
		}
	}
}
