/*
 * Remembers where an application window is placed, so it can be restored. WindowSetting stores a
 * name, a monitor index, a restore state and restore bounds, and raises a change notification from
 * each setter only when the value differs. WindowSettingCollection gives a list of these settings
 * fixed element names for serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.FrameworkTypes;
using CALREFEN.Toolkit.Model;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Sets the root and item element names used when a list of window settings is serialized.
    /// </summary>
    [CollectionDataContract(Name = "WindowSettingCollection", ItemName = "WindowSetting")]
    [XmlRoot("WindowSettingCollection")]
    public class WindowSettingCollection : ComponentCollection<WindowSetting>
    {
        public WindowSettingCollection() { }

        public WindowSettingCollection(IEnumerable<WindowSetting> items) : base(items) { }
    }

    [DataContract]
    public class WindowSetting : NotifyPropertyChangedImpl, Common.ICloneable<WindowSetting>
    {
        private string _name;
        private int _monitorIndex;
        private WindowSettingRestoreState _restoreState;
        private Rect _restoreBounds;

        [DataMember]
        public string Name
        {
            get { return _name; }
            // Every setter in this class follows one pattern: return if unchanged, store the
            // value, then notify through the base class.
            set { if (value == _name) { return; } _name = value; this.OnPropertyChanged("Name"); }
        }

        [DataMember]
        public int MonitorIndex
        {
            get { return _monitorIndex; }
            set { if (value == _monitorIndex) { return; } _monitorIndex = value; this.OnPropertyChanged("MonitorIndex"); }
        }

        [DataMember]
        public WindowSettingRestoreState RestoreState
        {
            get { return _restoreState; }
            set { if (value == _restoreState) { return; } _restoreState = value; this.OnPropertyChanged("RestoreState"); }
        }

        [DataMember]
        public Rect RestoreBounds
        {
            get { return _restoreBounds; }
            // Compares Rect values with the type's == operator, so an equal rectangle raises no
            // event.
            set { if (value == _restoreBounds) { return; } _restoreBounds = value; this.OnPropertyChanged("RestoreBounds"); }
        }

        /// <summary>
        /// True only for monitor index 0; it is computed and not serialized.
        /// </summary>
        public bool IsMainWindow
        {
            get { return MonitorIndex == 0; }
        }

        public WindowSetting Clone()
        {
            // All four values are copied through the setters into a new instance with no
            // subscribers.
            return new WindowSetting
            {
                Name = this.Name,
                MonitorIndex = this.MonitorIndex,
                RestoreState = this.RestoreState,
                RestoreBounds = this.RestoreBounds
            };
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
