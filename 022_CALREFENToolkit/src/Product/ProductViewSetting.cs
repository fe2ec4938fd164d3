/*
 * Product part holding the view and window setting collections, each starting empty and raising
 * PropertyChanged when its property is given a different collection. It also declares a public
 * limit of 100 views, which nothing in this class enforces.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Contains the view settings of a product.
    /// </summary>
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductViewSetting : ProductPart, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the view settings.
        /// </summary>
        [DataMember(Name = "ViewSettings")]
        [XmlArray("ViewSettings")]
        [XmlArrayItem("ViewSetting")]
        public ViewSettingCollection ViewSettings
        {
            get { return this._viewSettings; }
            set
            {
                // Reference comparison: assigning the same instance raises nothing, and changes
                // made inside the collection do not pass through this setter.
                if (value == this._viewSettings)
                    return;
                _viewSettings = value;
                this.OnPropertyChanged(nameof(ViewSettings));
            }
        }

        /// <summary>
        /// Gets the window settings.
        /// </summary>
        [DataMember(Name = "WindowSettings")]
        [XmlArray("WindowSettings")]
        [XmlArrayItem("WindowSetting")]
        public WindowSettingCollection WindowSettings
        {
            get { return _windowSettings; }
            set
            {
                if (value == _windowSettings)
                    return;
                _windowSettings = value;
                this.OnPropertyChanged(nameof(WindowSettings));
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public const int MaximumNumberOfViews = 100;
        /// <summary>
        /// Initialized here so a newly constructed instance returns empty collections rather than
        /// null.
        /// </summary>
        private ViewSettingCollection _viewSettings = new ViewSettingCollection();
        private WindowSettingCollection _windowSettings = new WindowSettingCollection();
    }
}
