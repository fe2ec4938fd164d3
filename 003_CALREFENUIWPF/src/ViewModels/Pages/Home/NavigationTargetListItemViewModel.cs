/*
 * Holds one home-page tile: its icon key, localized header, the command run on click, and a
 * visibility flag that starts true. Each setter raises a change notification only when the value
 * differs, so bindings see no redundant events.
 */
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.Home
{
	public class NavigationTargetListItemViewModel : ListItemViewModelBase<NavigationTargetListViewModel, NavigationTargetListItemViewModel>
	{
		private string _iconKey;

		public string IconKey
		{
			get => _iconKey;
			set
			{
				if (value == _iconKey)
				{
					return;
				}

				_iconKey = value;
				OnPropertyChanged(nameof(IconKey));
			}
		}

		private bool _isVisible = true;

		public bool IsVisible
		{
			get => _isVisible;
			set
			{
				if (value == _isVisible)
				{
					return;
				}

				_isVisible = value;
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		private LocalizableText _header;

		public LocalizableText Header
		{
			get => _header;
			set
			{
				if (value == _header)
				{
					return;
				}

				_header = value;
				OnPropertyChanged(nameof(Header));
			}
		}

		private ICommand _command;

		public ICommand Command
		{
			get => _command;
			set
			{
				if (value == _command)
				{
					return;
				}

				_command = value;
				OnPropertyChanged(nameof(Command));
			}
		}
	}
}
