using CALREFEN.Babel;

namespace CALREFEN.Common {

  /// <summary>
  /// Interface for a class that receives and displays information about progress.
  /// </summary>
  public interface IProgressDisplay {

    /// <summary>
    /// Called to update the progress. Indicates how much work is done.
    /// </summary>
    /// <param name="progress">Value of progress from 0.0 to 1.0.</param>
    void SetProgress(double progress);

    /// <summary>
    /// Called to update the message what work has been done currently.
    /// </summary>
    /// <param name="progress"></param>
    /// <param name="progressMessage"></param>
    void SetProgressAndMessage(double progress, LazyLocalizationString progressMessage = null);
  }
}
