/*
 * Abstract base that raises PropertyChanged for derived classes. A caller inside a property setter
 * can omit the name because CallerMemberName supplies that property's name.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Implements property change notification on POCOs
    /// </summary>
    [DataContract]
    public abstract class NotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Calls to this method only take effect in builds that define DEBUG. It looks the name up
        /// among public and non-public instance properties.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        protected virtual void VerifyPropertyName(string propertyName)
        {
            var myType = GetType();
            if (myType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic) == null)
            {
            }
        }
    }
}
