/*
 * Lets a view show one localized message, marked as error or warning, and clear it again.
 */
using CALREFEN.Babel;

namespace Tool.TestCenter.ViewModel.Component
{
    public enum ErrorDisplayType {Error, Warning}
    public interface IErrorDisplay
    {
        void AssignMessage(LazyLocalizationString message, ErrorDisplayType isError);
        void Reset();
    }
}
