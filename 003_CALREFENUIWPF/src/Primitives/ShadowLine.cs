/*
 * Lookless control whose whole appearance comes from a default style keyed on its own type.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
	public class ShadowLine : Control
	{
		public ShadowLine()
		{
			DefaultStyleKey = typeof(ShadowLine);
		}
	}
}
