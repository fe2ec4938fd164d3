/*
 * Base for change notification: a subclass calls OnPropertyChanged from a property setter, and
 * when no name is passed the compiler supplies the calling member's name through CallerMemberName,
 * so the event carries that property's name.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Model
{
    [DataContract]
    public abstract class NotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // Does nothing when no handler is attached; the null-conditional operator reads the
            // delegate once before invoking it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are left out of any build
        /// compiled without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        protected virtual void VerifyPropertyName(string propertyName)
        {
            GetType().GetProperty(
                propertyName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}
