/*
 * Base for view models: OnPropertyChanged raises PropertyChanged for a given property name, and
 * Loaded is an overridable hook with an empty default.
 */
using System.ComponentModel;

namespace Tool.CenServiceTool.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Loaded()
        {
        }
    }
}
