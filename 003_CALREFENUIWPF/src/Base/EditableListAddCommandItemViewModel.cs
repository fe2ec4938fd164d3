/*
 * Models the extra "add" entry shown after a list's regular items. It carries the owning list as a
 * plain object, the command that adds an item, and optional details content. IsSelected raises
 * both a property change and IsSelectedChanged, and the owning list uses that event to keep its
 * combined selection in step.
 */
using System;
using System.Windows.Input;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base
{
	public class EditableListAddCommandItemViewModel : ViewModelBase
	{
		public object List { get; private set; }

		private ViewModelBase _details;
		///
		/// Represents the view model for the details of an editable list.
		///
		public ViewModelBase Details
		{
			get => _details;
			// Internal setter: code in this assembly, such as the editable list base, pushes its
			// AddItemDetails here.
			internal set
			{
				if (value == _details)
					return;

				_details = value;
				OnPropertyChanged();
			}
		}

		public event EventHandler IsSelectedChanged;
		private bool _iSelected;
		public bool IsSelected
		{
			get => _iSelected;
			set
			{
				if (value == _iSelected)
					return;

				_iSelected = value;
				OnPropertyChanged();
				InvokeIsSelectedChanged();
			}
		}

		private void InvokeIsSelectedChanged()
		{
			IsSelectedChanged?.Invoke(this, EventArgs.Empty);
		}

		public ICommand Command { get; private set; }

		private bool _showSeparator;
		public bool ShowSeparator
		{
			get => _showSeparator;
			set
			{
				if (value == _showSeparator)
					return;

				_showSeparator = value;
				OnPropertyChanged();
			}
		}

		private ICommand _leftDoubleClickCommand;
		public ICommand LeftDoubleClickCommand
		{
			get => _leftDoubleClickCommand;
			set
			{
				if (value == _leftDoubleClickCommand)
					return;

				_leftDoubleClickCommand = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Plain auto-properties without change notification, so bindings do not see later
		/// assignments.
		/// </summary>
		public bool HasErrors { get; set; }
		public bool HasWarnings { get; set; }

		#region Constructor

		///
		/// Initializes a new instance of the <see cref="EditableListAddCommandItemViewModel"/> class.
		///
		/// <param name="list">The list.</param>
		/// <param name="command">The command.</param>
		public EditableListAddCommandItemViewModel(object list, ICommand command)
		{
			List = list;
			Command = command;
		}

		#endregion
	}
}
