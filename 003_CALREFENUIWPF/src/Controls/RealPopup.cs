/*
 * Popup that opens its view model on a right-click over the element given as OpenContext. A
 * right-button press outside any SciChartSurfaceBase opens it at once; a press over a chart only
 * records the pointer position, and the popup opens on release only if the pointer is exactly
 * there, so a right-button drag over a chart does not open it. Escape is bound to a command at the
 * path CancelCommand.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Abt.Controls.SciChart.Visuals;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Controls;

public class RealPopup : Popup
{
	public static readonly DependencyProperty OpenContextProperty = DependencyProperty.Register(@"OpenContext", typeof(FrameworkElement), typeof(RealPopup), new PropertyMetadata(null, OpenContextPropertyChangedCallback));
	/// <summary>
	/// Pointer position relative to OpenContext from a right-button press over a chart; null makes
	/// the next release do nothing.
	/// </summary>
	private Point? _clickMousePos;

	static RealPopup()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(RealPopup), new FrameworkPropertyMetadata(typeof(RealPopup)));
	}

	public RealPopup()
	{
		var cancelKeyBinding = new KeyBinding { Key = Key.Escape };
		BindingOperations.SetBinding(cancelKeyBinding, InputBinding.CommandProperty, new Binding(@"CancelCommand"));
		InputBindings.Add(cancelKeyBinding);
	}

	public FrameworkElement? OpenContext
	{
		get => (FrameworkElement?)GetValue(OpenContextProperty);
		set => SetValue(OpenContextProperty, value);
	}

	/// <summary>
	/// Moves both mouse handlers from the old element to the new one, so only the current
	/// OpenContext can open this popup.
	/// </summary>
	private static void OpenContextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var popup = (RealPopup)d;

		if (e.OldValue is FrameworkElement oldOpenContext)
		{
			oldOpenContext.MouseRightButtonDown -= popup.OnOpenContextMouseRightButtonDown;
			oldOpenContext.MouseRightButtonUp -= popup.OnOpenContextMouseRightButtonUp;
		}

		if (e.NewValue is FrameworkElement newOpenContext)
		{
			newOpenContext.MouseRightButtonDown += popup.OnOpenContextMouseRightButtonDown;
			newOpenContext.MouseRightButtonUp += popup.OnOpenContextMouseRightButtonUp;
		}
	}

	private void OnOpenContextMouseRightButtonDown(object? sender, MouseButtonEventArgs e)
	{
		if (DataContext is PopupViewModelBase viewModel && OpenContext != null)
		{
			var sciChart = (e.OriginalSource as DependencyObject).EnumerateAncestorsAndSelf().OfType<SciChartSurfaceBase>().FirstOrDefault();
			if (sciChart != null)
			{
				_clickMousePos = e.GetPosition(OpenContext);
			}
			else
			{
				_clickMousePos = null;
				// Open is called when the view model is already visible or its OpenCommand can
				// run; otherwise the click is ignored.
				if (viewModel.IsVisible || viewModel.OpenCommand.CanExecute(null))
				{
					viewModel.Open(null);
				}
			}
		}
	}

	private void OnOpenContextMouseRightButtonUp(object? sender, MouseButtonEventArgs e)
	{
		if (DataContext is PopupViewModelBase viewModel && _clickMousePos != null && OpenContext != null)
		{
			var lastMousePos = Mouse.GetPosition(OpenContext);
			// Point values are compared exactly, so any movement between press and release, such
			// as (120, 40) then (121, 40), keeps the popup closed.
			if (lastMousePos == _clickMousePos)
			{
				if (viewModel.IsVisible || viewModel.OpenCommand.CanExecute(null))
				{
					viewModel.Open(null);
				}
			}
		}
	}
}
