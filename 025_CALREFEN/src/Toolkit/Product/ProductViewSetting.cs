/*
 * Holds a product's view and window setting collections and raises PropertyChanged when either
 * collection reference is replaced. Both fields start as empty collections. Changes made inside a
 * collection raise nothing from this class.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;
using System.ComponentModel;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [ReflectionKnownType(Common.Reflection.ReflectionScope.Global)]
    public class ProductViewSetting : ProductPart, INotifyPropertyChanged
    {
        #region Public Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private Member
        private ViewSettingCollection _viewSettings = new ViewSettingCollection();
        private WindowSettingCollection _windowSettings = new WindowSettingCollection();

        /// <summary>
        /// Compile-time constant, so referencing assemblies embed its value at build time.
        /// </summary>
        public const int MaximumNumberOfViews = 100;
        #endregion

        #region Public Properties

        [DataMember(Name = "ViewSettings")]
        [XmlArray("ViewSettings")]
        [XmlArrayItem("ViewSetting")]
        public ViewSettingCollection ViewSettings
        {
            get { return _viewSettings; }
            set
            {
                // Reference comparison means assigning the same instance is a no-op, while a
                // different but equal collection still notifies.
                if (Object.ReferenceEquals(value, _viewSettings))
                    return;

                _viewSettings = value;
                OnPropertyChanged("ViewSettings");
            }
        }

        [DataMember(Name = "WindowSettings")]
        [XmlArray("WindowSettings")]
        [XmlArrayItem("WindowSetting")]
        public WindowSettingCollection WindowSettings
        {
            get { return _windowSettings; }
            set
            {
                if (Object.ReferenceEquals(value, _windowSettings))
                    return;

                _windowSettings = value;
                OnPropertyChanged("WindowSettings");
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot cause a NullReferenceException.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        #endregion
    }
}
