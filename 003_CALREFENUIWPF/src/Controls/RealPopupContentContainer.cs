/*
 * ContentControl whose only behavior is taking its default style from the theme style keyed by its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls;

public class RealPopupContentContainer : ContentControl
{
	static RealPopupContentContainer()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(RealPopupContentContainer), new FrameworkPropertyMetadata(typeof(RealPopupContentContainer)));
	}
}
