/*
 * Pairs a value with a bindable checked flag. IsChecked notifies on every assignment, even an
 * unchanged one, and ToString returns the value's own text.
 */
using System;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Measurement;

public class CheckableType<T> : ViewModelBase
{
	private bool _isChecked;
	public bool IsChecked
	{
		get => _isChecked;
		set
		{
			_isChecked = value;
			OnPropertyChanged(nameof(IsChecked));
		}
	}

	public T Type { get; private set; }

	public CheckableType(T type)
	{
		Type = type;
	}

	public override string? ToString()
	{
		return Type.ToString();
	}
}
