/*
 * Turns one or more ResultType values into a localizable icon caption. ResultTypes accepts a
 * single ResultType or a ResultType array, its change callback rebuilds DefaultText, and Text
 * follows DefaultText through a binding.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;

namespace CALREFEN.UI.WPF.Controls;

public class ResultTypeIcon : Control
{
	public static readonly DependencyProperty ResultTypesProperty = DependencyProperty.Register(@"ResultTypes", typeof(object), typeof(ResultTypeIcon), new PropertyMetadata(OnResultTypesPropertyChanged));
	public static readonly DependencyProperty TextProperty = DependencyProperty.Register(@"Text", typeof(string), typeof(ResultTypeIcon));
	public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(@"DefaultText", typeof(LocalizableText), typeof(ResultTypeIcon));

	public ResultTypeIcon()
	{
		DefaultStyleKey = typeof(ResultTypeIcon);

		// The binding's source is the control itself; assigning Text directly replaces this
		// binding, after which ResultTypes changes no longer reach Text.
		SetBinding(TextProperty, new Binding(@"DefaultText") { Source = this });
	}
		
	private static void OnResultTypesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var control = (ResultTypeIcon)d;

		// A single ResultType is wrapped into a one-element array; any other value, including null
		// or an empty array, clears DefaultText.
		var resultTypes = e.NewValue as ResultType[] ?? (e.NewValue is ResultType resultType ? new[] { resultType } : null);
		if (resultTypes != null && resultTypes.Any())
		{
			if (resultTypes.Length == 1)
			{
				// One type uses its own label key, e.g. a value X gives the key X_IconLabel.
				control.DefaultText = new LocalizableText(resultTypes[0] + @"_IconLabel");
			}
			else
			{
				// For n types the pattern is {0} / {1} / ... / {n-1}: three types give "{0} / {1}
				// / {2}", with slot i filled by the _IconLabel text of type i.
				var formatString = new StringBuilder(@"{0}");
				var parameters = resultTypes.Select(x => new LocalizableText(x + @"_IconLabel")).ToArray();

				// ReSharper disable once ForCanBeConvertedToForeach - performance
				for (var i = 1; i < resultTypes.Length; i++)
				{
					formatString.Append(@" / {" + i + @"}");
				}
				control.DefaultText = new LocalizableText(false, formatString.ToString(), parameters.ToArray());
			}
		}
		else
		{
			control.DefaultText = null;
		}
	}

	public object ResultTypes
    {
	    get => GetValue(ResultTypesProperty);
	    set => SetValue(ResultTypesProperty, value);
    }

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}
		
	public LocalizableText DefaultText
	{
		get => (LocalizableText)GetValue(DefaultTextProperty);
		set => SetValue(DefaultTextProperty, value);
	}
}
