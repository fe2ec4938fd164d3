/*
 * A typed wrapper that exposes a system status channel by casting the composable it holds, adding
 * no state or notifications.
 */
using CALREFEN.Common;
using CALREFEN.Driver;

namespace CALREFEN.GalmeDor.Base
{
	public class ObservableSystemStatusChannel : NotifyPropertyChangedImpl
	{
		public ObservableComposable Composable { get; private set; }
		public ISystemStatusChannel SystemStatusChannel => (ISystemStatusChannel)Composable.Composable;

		internal ObservableSystemStatusChannel(ObservableComposable composable)
		{
			Composable = composable;
		}
	}
}
