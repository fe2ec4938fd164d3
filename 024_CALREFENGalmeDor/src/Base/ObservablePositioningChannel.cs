/*
 * Binds a positioning channel: reads of the legacy path and the pattern go straight to the
 * channel, and the setters push the new value to it and then notify.
 */
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.UI.Model;
using Path = CALREFEN.Driver.Data.Positioning.Path;

namespace CALREFEN.GalmeDor.Base
{
	public class ObservablePositioningChannel : NotifyPropertyChangedImpl
	{
		public ObservableComposable Composable { get; private set; }

		public IPositioningChannel PositioningChannel => (IPositioningChannel)Composable.Composable;

		public Path LegacyPath
		{
			get => PositioningChannel.LegacyPath;
			private set
			{
				PositioningChannel.SetLegacyPath(value);
				NotifyPropertyChanged(nameof(LegacyPath));
			}
		}

		public Pattern CurrentPattern
		{
			get => PositioningChannel.CurrentPattern;
			private set
			{
				PositioningChannel.SetPattern(value);
				NotifyPropertyChanged(nameof(CurrentPattern));
			}
		}

		internal ObservablePositioningChannel(ObservableComposable composable)
		{
			Composable = composable;
		}

		/// <summary>
		/// Always notifies, even when the path is unchanged, because the setter has no equality
		/// check.
		/// </summary>
		public void SetLegacyPath(Path path)
		{
			LegacyPath = path;
		}

		public void SetPattern(Pattern pattern)
		{
			CurrentPattern = pattern;
		}
	}
}
