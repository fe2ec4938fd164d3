/*
 * Receives progress values, optionally together with a LazyLocalizationString message.
 */
using CALREFEN.Babel;

namespace CALREFEN.Common
{
	public interface IProgressDisplay
	{
		void SetProgress(double progress);

		void SetProgressAndMessage(double progress, LazyLocalizationString progressMessage = null);
	}
}
