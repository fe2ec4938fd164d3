/*
 * Holds the layout and content settings for one item of a view grid. ViewItemSetting records where
 * the item sits (row, column and spans), what it shows (one result or a collection of results, a
 * view type, a title) and a polymorphic ViewItemSettingBase holding type-specific options. Each
 * setter raises PropertyChanged only when the stored value actually changes. Move changes all four
 * placement values at once, and GetResultOrResults and SetResultOrResults convert between the
 * single-result and multi-result fields and one flat list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Product
{
    public class ViewItemSetting : Common.ICloneable<ViewItemSetting>, INotifyPropertyChanged
    {
        /// <summary>
        /// Single-result slot; SetResultOrResults leaves this set only when exactly one result is
        /// given, and otherwise leaves it null.
        /// </summary>
        private ResultDescription _description;
        /// <summary>
        /// Multi-result slot; SetResultOrResults fills this only for two or more results, so after
        /// that call at most one of the two slots is non-null.
        /// </summary>
        private ResultDescriptionCollection _resultDescriptions;
        private int _column;
        private int _row;
        /// <summary>
        /// Spans start at 1 so a new item covers exactly one grid cell.
        /// </summary>
        private int _columnSpan = 1;
        private int _rowSpan = 1;
        private string _title = "<Result info>";
        private ResultViewType _resultType;
        private bool _showTrend;
        private ViewItemSettingBase _settings;

        public ViewItemSetting()
        {
            // Every new instance gets a fresh Guid; Clone then overwrites it with the source Id.
            this.Id = Guid.NewGuid();
        }

        [DataMember(Name = "Id")]
        [XmlElement("Id")]
        public Guid Id { get; set; }

        [DataMember(Name = "Result")]
        [XmlElement("Result")]
        public ResultDescription ResultDescription
        {
            get { return _description; }
            set
            {
                // The static object.Equals handles null on either side, and otherwise uses
                // whatever equality ResultDescription defines.
                if (Equals(_description, value))
                {
                    return;
                }

                _description = value;
                this.OnPropertyChanged(nameof(ResultDescription));
            }
        }

        [DataMember(Name = "Results")]
        [XmlElement("Results")]
        public ResultDescriptionCollection ResultDescriptions
        {
            get { return _resultDescriptions; }
            set
            {
                if (value == _resultDescriptions)
                {
                    return;
                }

                // A different collection instance holding equal items in the same order counts as
                // unchanged: the old instance is kept and no event is raised. For example,
                // replacing [A, B] with a new [A, B] does nothing, but [B, A] is stored.
                if(value != null && _resultDescriptions != null && value.SequenceEqual(_resultDescriptions))
                {
                    return;
                }

                _resultDescriptions = value;
                this.OnPropertyChanged("ResultDescriptions");
            }
        }
        [DataMember(Name = "IsDynamicResultSelectionEnabled")]
        [XmlElement("IsDynamicResultSelectionEnabled")]
        public bool IsDynamicResultSelectionEnabled { get; set; }

        [DataMember(Name = "Column")]
        [XmlElement("Column")]
        public int Column
        {
            get { return _column; }
            set
            {
                if (value == _column)
                {
                    return;
                }

                _column = value;
                this.OnPropertyChanged("Column");
            }
        }

        [DataMember(Name = "Row")]
        [XmlElement("Row")]
        public int Row
        {
            get { return _row; }
            set
            {
                if (value == _row)
                {
                    return;
                }

                _row = value;
                this.OnPropertyChanged("Row");
            }
        }

        [DataMember(Name = "ColumnSpan")]
        [XmlElement("ColumnSpan")]
        public int ColumnSpan
        {
            get { return _columnSpan; }
            set
            {
                if (value == _columnSpan)
                {
                    return;
                }

                _columnSpan = value;
                this.OnPropertyChanged("ColumnSpan");
            }
        }

        [DataMember(Name = "RowSpan")]
        [XmlElement("RowSpan")]
        public int RowSpan
        {
            get { return _rowSpan; }
            set
            {
                if (value == _rowSpan)
                {
                    return;
                }

                _rowSpan = value;
                this.OnPropertyChanged("RowSpan");
            }
        }

        /// <summary>
        /// Writes all four fields before raising any event, so a handler reacting to one change
        /// already sees the complete new placement. It then raises events only for the values that
        /// differ; moving from (row 0, col 0, 1x1) to (row 2, col 0, 1x1) raises only "Row".
        /// </summary>
        public void Move(int row, int column, int rowSpan, int columnSpan)
        {
            int oldRow = _row;
            int oldColumn = _column;
            int oldRowSpan = _rowSpan;
            int oldColumnSpan = _columnSpan;

            _row = row;
            _column = column;
            _rowSpan = rowSpan;
            _columnSpan = columnSpan;

            if (_row != oldRow)
            {
                this.OnPropertyChanged("Row");
            }

            if (_column != oldColumn)
            {
                this.OnPropertyChanged("Column");
            }

            if (_rowSpan != oldRowSpan)
            {
                this.OnPropertyChanged("RowSpan");
            }

            if (_columnSpan != oldColumnSpan)
            {
                this.OnPropertyChanged("ColumnSpan");
            }
        }

        [DataMember(Name = "ResultType")]
        [XmlElement("ResultType")]
        public ResultViewType ResultType
        {
            get { return _resultType; }
            set
            {
                if (value == _resultType)
                {
                    return;
                }

                _resultType = value;
                this.OnPropertyChanged("ResultType");
            }
        }

        [DataMember(Name = "ShowTrend")]
        [XmlElement("ShowTrend")]
        public bool ShowTrend
        {
            get { return _showTrend; }
            set
            {
                if (value == _showTrend)
                {
                    return;
                }

                _showTrend = value;
                this.OnPropertyChanged("ShowTrend");
            }
        }

        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public string Title
        {
            get { return _title; }
            set
            {
                if (value == _title)
                {
                    return;
                }

                _title = value;
                this.OnPropertyChanged("Title");
            }
        }

        [DataMember(Name = "Settings")]
        [XmlElement("Settings")]
        public ViewItemSettingBase Settings
        {
            get { return _settings; }
            set
            {
                if (value == _settings)
                {
                    return;
                }

                _settings = value;
                this.OnPropertyChanged("Settings");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Title is copied as is; nested results and settings
        /// are cloned, while Id is kept.
        /// </summary>
        public ViewItemSetting Clone()
        {
            // Values go through the property setters, but the new object has no subscribers yet,
            // so no change events are observed.
            return new ViewItemSetting
                   {
                       Id = this.Id,
                       ResultDescription = this.ResultDescription?.Clone(),
                       ResultDescriptions = this.ResultDescriptions?.Clone(),
                       IsDynamicResultSelectionEnabled = this.IsDynamicResultSelectionEnabled,
                       Column = this.Column,
                       Row = this.Row,
                       ColumnSpan = this.ColumnSpan,
                       RowSpan = this.RowSpan,
                       ResultType = this.ResultType,
                       ShowTrend = this.ShowTrend,
                       Title = this.Title,
                       Settings = this.Settings?.Clone(),
                   };
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Builds a new list with the single result first, followed by the collection's items. It
        /// returns an empty list when both slots are null.
        /// </summary>
        public List<ResultDescription> GetResultOrResults()
        {
            var list = new List<ResultDescription>();

            if (this.ResultDescription != null)
            {
                list.Add(this.ResultDescription);
            }

            if (this.ResultDescriptions != null)
            {
                list.AddRange(this.ResultDescriptions);
            }

            return list;
        }

        /// <summary>
        /// Normalises the input into one slot. Null or empty clears both slots, one item fills
        /// ResultDescription, and two or more fill ResultDescriptions. For example, three results
        /// give ResultDescription = null and a new collection of the three.
        /// </summary>
        public void SetResultOrResults(List<ResultDescription> results)
        {
            if (results == null || results.Count == 0)
            {
                this.ResultDescription = null;
                this.ResultDescriptions = null;
                return;
            }

            if (results.Count() == 1)
            {
                this.ResultDescription = results.FirstOrDefault();
                this.ResultDescriptions = null;
            }
            else
            {
                this.ResultDescription = null;
                // The collection is built from the caller's list rather than storing the list
                // itself.
                this.ResultDescriptions = new ResultDescriptionCollection(results);
            }
        }
    }
}
