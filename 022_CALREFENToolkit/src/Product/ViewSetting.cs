/*
 * Describes a named view as a grid of view items. ViewSetting holds the grid size, the item
 * settings in an observable collection, and plain window and history properties. The grid size
 * setters clamp values to between 1 and the 12-row or 12-column maximum. Clone produces a deep
 * copy by cloning each ViewItemSetting. ViewSettingCollection gives a list of views fixed element
 * names for data-contract and XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Sets the root and item element names used when a list of views is serialized.
    /// </summary>
    [CollectionDataContract(Name = "ViewSettingCollection", ItemName = "ViewSetting")]
    [XmlRoot("ViewSettingCollection")]
    public class ViewSettingCollection : Common.Data.ComponentCollection<ViewSetting>
    {
        public ViewSettingCollection() { }

        public ViewSettingCollection(IEnumerable<ViewSetting> items) : base(items) { }
    }

    [DataContract]
    public class ViewSetting : Toolkit.Model.NotifyPropertyChangedImpl, Common.ICloneable<ViewSetting>
    {
        private ObservableCollection<ViewItemSetting> _viewItemSettings = new ObservableCollection<ViewItemSetting>();
        private string _name = string.Empty;
        /// <summary>
        /// A new view starts at the full 12 x 12 grid.
        /// </summary>
        private int _sizeX = MaximumNumberOfColumns;
        private int _sizeY = MaximumNumberOfRows;

        /// <summary>
        /// Replacing the whole collection raises "ViewItemSettings"; changes inside the collection
        /// are reported only through the collection's own events.
        /// </summary>
        [DataMember]
        public ObservableCollection<ViewItemSetting> ViewItemSettings
        {
            get { return _viewItemSettings; }
            set
            {
                if (value == _viewItemSettings)
                {
                    return;
                }

                _viewItemSettings = value;
                this.OnPropertyChanged("ViewItemSettings");
            }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name)
                {
                    return;
                }

                _name = value;
                this.OnPropertyChanged("Name");
            }
        }

        [DataMember]
        public int SizeX
        {
            get { return _sizeX; }
            set
            {
                // The first check compares the raw value. The second check catches a value that
                // clamps to the current size; setting 20 on a 12-column grid clamps to 12 and
                // raises nothing.
                if (value == _sizeX)
                {
                    return;
                }

                // Clamps into [1, MaximumNumberOfColumns]: 0 or a negative value becomes 1, and 15
                // becomes 12.
                int newValue = System.Math.Max(System.Math.Min(value, MaximumNumberOfColumns), 1);

                if (newValue == _sizeX)
                {
                    return;
                }

                _sizeX = newValue;
                this.OnPropertyChanged("SizeX");
            }
        }

        [DataMember]
        public int SizeY
        {
            get { return _sizeY; }
            set
            {
                if (value == _sizeY)
                {
                    return;
                }

                // Same clamping for rows, into [1, MaximumNumberOfRows].
                int newValue = System.Math.Max(System.Math.Min(value, MaximumNumberOfRows), 1);

                if (newValue == _sizeY)
                {
                    return;
                }

                _sizeY = newValue;
                this.OnPropertyChanged("SizeY");
            }
        }

        /// <summary>
        /// Window and IsHistorical are auto-properties and raise no change notification.
        /// </summary>
        [DataMember]
        public string Window { get; set; }

        [DataMember]
        public bool IsHistorical { get; set; }

        public const int MaximumNumberOfColumns = 12;
        public const int MaximumNumberOfRows = 12;

        public ViewSetting Clone()
        {
            // SizeX and SizeY pass through the clamping setters again. Each item is cloned into a
            // new collection and keeps its Id, so the copy shares no item objects with the source.
            return new ViewSetting
            {
                Name = this.Name,
                SizeX = this.SizeX,
                SizeY = this.SizeY,
                ViewItemSettings =
                    new ObservableCollection<ViewItemSetting>(this.ViewItemSettings.Select(x => x.Clone())),
                Window = this.Window,
                IsHistorical = this.IsHistorical
            };
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
