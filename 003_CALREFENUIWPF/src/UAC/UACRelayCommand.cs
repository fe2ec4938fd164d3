/*
 * A relay command that runs only for the user held in the static AuthenticatedUser, which every
 * instance shares: both CanExecute and Execute ask that account whether it may perform ActionID,
 * and with no user set both refuse.
 */
using System;
using CALREFEN.Toolkit.Authentication.Model;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.UAC;

public class UACRelayCommand : RelayCommand, IUACCommand
{
	public static UserAccount AuthenticatedUser { get; set; }

	public UACRelayCommand(string actionId, Action execute)
		: base(execute)
	{
		ActionID = actionId;
	}

	public UACRelayCommand(string actionId, Action<object> execute)
		: base(execute)
	{
		ActionID = actionId;
	}

	public UACRelayCommand(string actionId, Action execute, Func<bool> canExecute)
		: base(execute, canExecute)
	{
		ActionID = actionId;
	}

	public string ActionID { get; protected set; }

	public override bool CanExecute(object parameter)
	{
		return (AuthenticatedUser?.CanExecute(ActionID) ?? false) && base.CanExecute(parameter);
	}

	public override void Execute(object parameter)
	{
		// Checked again here so that a direct Execute call with no permitted user does nothing.
		if (AuthenticatedUser?.CanExecute(ActionID) != true)
		{
			return;
		}

		base.Execute(parameter);
	}

	public void Execute()
	{
		Execute(null);
	}

	void IUACCommand.Update()
	{
		Update();
	}
}
