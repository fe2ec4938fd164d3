/*
 * Backs a message dialog: three localizable texts, an optional image and up to three buttons laid
 * out by UserMessageTypeAssigner. The caller sets texts and parameters, calls SetUserMessageType
 * to build the buttons and the wizard navigation, and registers a callback with SetCallBack. A
 * button press stores its position in ResultValue and then runs the callback, which can read that
 * value.
 */
using System;
using System.Windows.Input;
using Tool.TestCenter.ViewModel.Component;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.Generic
{
	public class UserMessageViewModel : ViewModelBase, IGenericContent
	{
		private string _message;
		private Action callBack;
		private string _info;
		private string _info2;

		private bool _imageIsVisible;
		private string _imageFullPath;

		private bool _isErrorMessage;

		public string Message
		{
			get
			{
				// The raw value is shown when localization yields nothing or yields text that
				// still contains the raw value; otherwise the text localized from _message and
				// MessageParameters is shown. Info and Info2 follow the same rule with their own
				// parameters.
				var localizedMessage = new LocalizableText(_message, MessageParameters).Localize();
				return string.IsNullOrEmpty(localizedMessage) || localizedMessage.Contains(_message) ? _message : localizedMessage;
			}
			set
			{
				_message = value;
				OnPropertyChanged(nameof(Message));
			}
		}

		public string Info
		{
			get
			{
				var localizedInfo = new LocalizableText(_info, InfoParameters).Localize();
				return string.IsNullOrEmpty(localizedInfo) || localizedInfo.Contains(_info) ? _info : localizedInfo;
			}
			set
			{
				_info = value;
				OnPropertyChanged(nameof(Info));
			}
		}

		public string Info2
		{
			get
			{
				var localizedInfo2 = new LocalizableText(_info2, Info2Parameters).Localize();
				return string.IsNullOrEmpty(localizedInfo2) || localizedInfo2.Contains(_info2) ? _info2 : localizedInfo2;
			}
			set
			{
				_info2 = value;
				OnPropertyChanged(nameof(Info2));
			}
		}

		public GenericButtonViewModel Button1
		{
			get;
			private set;
		}

		public GenericButtonViewModel Button2
		{
			get;
			private set;
		}

		public GenericButtonViewModel Button3
		{
			get;
			private set;
		}

		public bool ImageIsVisible
		{
			get
			{
				return _imageIsVisible;
			}

			private set
			{
				if (Equals(_imageIsVisible, value))
				{
					return;
				}

				_imageIsVisible = value;

				OnPropertyChanged(nameof(ImageIsVisible));
			}
		}

		public string ImageFullPath
		{
			get
			{
				return _imageFullPath;
			}

			set
			{
				if (Equals(_imageFullPath, value))
				{
					return;
				}

				_imageFullPath = value;

				OnPropertyChanged(nameof(ImageFullPath));

				// An empty or null path hides the image and any other path shows it, so
				// ImageIsVisible follows this property and has no public setter.
				if (string.IsNullOrEmpty(_imageFullPath))
				{
					ImageIsVisible = false;
				}
				else
				{
					ImageIsVisible = true;
				}
			}
		}

		public bool IsErrorMessage
		{
			get
			{
				return _isErrorMessage;
			}

			set
			{
				if (Equals(_isErrorMessage, value))
				{
					return;
				}

				_isErrorMessage = value;

				OnPropertyChanged(nameof(IsErrorMessage));
			}
		}

		/// <summary>
		/// Reset to UnKnown by SetUserMessageType and set by a button press just before the
		/// callback runs, so the callback can read which button was pressed; with no callback set,
		/// a press only records the value.
		/// </summary>
		public ButtonResult ResultValue
		{
			get;
			private set;
		}

		public ICommand OkCommand
		{
			get;
		}

		public ICommand Command2
		{
			get;
			private set;
		}

		public ICommand Command3
		{
			get;
			private set;
		}

		/// <summary>
		/// These arrays are read on each access to Message, Info and Info2; setting them raises no
		/// change notification.
		/// </summary>
		public string[] MessageParameters
		{
			get;
			internal set;
		}

		public string[] InfoParameters
		{
			get;
			internal set;
		}

		public string[] Info2Parameters
		{
			get;
			internal set;
		}

		public WizardNavigationViewModel WizardNavigation
		{
			get;
			private set;
		}

		public UserMessageViewModel()
		{
			// IsErrorMessage already defaults to false, so this raises nothing; Info = _info
			// assigns null back and raises a notification for Info, since its setter has no
			// equality check.
			IsErrorMessage = false;
			Info = _info;
		}

		public void SetCallBack(Action callBack)
		{
			this.callBack = callBack;
		}

		private void ButtonOkPressed()
		{
			ResultValue = ButtonResult.ButtonOk;
			callBack?.Invoke();
		}

		private void Button2Pressed()
		{
			ResultValue = ButtonResult.Button2;
			callBack?.Invoke();
		}

		private void Button3Pressed()
		{
			ResultValue = ButtonResult.Button3;
			callBack?.Invoke();
		}

		/// <summary>
		/// Must be called before Button1, Button2, Button3 and WizardNavigation are used, as they
		/// stay null until then; each call replaces all of them. A defaultButtonIndex of 0, 1 or 2
		/// marks that button as default and returns ButtonOk, Button2 or Button3; any other index,
		/// such as 5, returns ButtonOk yet marks no button as default.
		/// </summary>
		public void SetUserMessageType(UserMessageType userMessageType,
		                               out ButtonResult defaultButtonResult,
		                               uint defaultButtonIndex = 0)
		{
			UserMessageTypeAssigner.SetButtonBasedOnUserMessageType(userMessageType,
			                                                        out GenericButtonViewModel button1,
			                                                        out GenericButtonViewModel button2,
			                                                        out GenericButtonViewModel button3);

			ResultValue = ButtonResult.UnKnown;

			switch (defaultButtonIndex)
			{
				case 1:
					defaultButtonResult = ButtonResult.Button2;
					break;
				case 2:
					defaultButtonResult = ButtonResult.Button3;
					break;
				default:
					defaultButtonResult = ButtonResult.ButtonOk;
					break;
			}

			button1.IsDefault = defaultButtonIndex == 0;
			button2.IsDefault = defaultButtonIndex == 1;
			button3.IsDefault = defaultButtonIndex == 2;

			button1.Command = new RelayCommand(ButtonOkPressed);
			button2.Command = new RelayCommand(Button2Pressed);
			button3.Command = new RelayCommand(Button3Pressed);

			Button1 = button1;
			Button2 = button2;
			Button3 = button3;

			WizardNavigation = new WizardNavigationViewModel();

			// Buttons join the navigation in order one, two, three.
			WizardNavigation.AddCustomButton(Button1);
			WizardNavigation.AddCustomButton(Button2);
			WizardNavigation.AddCustomButton(Button3);
		}
	}
}
