/*
 * Defines the abstract base for the type-specific options of a view item, which ViewItemSetting
 * keeps in its Settings property. The attributes list every concrete subtype so that both
 * XmlSerializer and DataContractSerializer can write and read a Settings value of any of those
 * types. Subclasses must implement the typed Clone, and the untyped ICloneable.Clone forwards to
 * it.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Product
{
    // XmlInclude and KnownType name the same nineteen subtypes. A new settings subtype needs both
    // attributes here, or one of the two serializers cannot handle it.
    [DataContract]
    [XmlInclude(typeof(DoubleViewItemSettings))]
    [XmlInclude(typeof(MultiTrendViewItemSettings))]
    [XmlInclude(typeof(SpectrumViewItemSettings))]
    [XmlInclude(typeof(StringViewItemSettings))]
    [XmlInclude(typeof(MetaInfoViewItemSettings))]
    [XmlInclude(typeof(StatusViewItemSettings))]
    [XmlInclude(typeof(MappedViewItemSettings))]
    [XmlInclude(typeof(TableViewItemSettings))]
    [XmlInclude(typeof(CrossSectionViewItemSettings))]
    [XmlInclude(typeof(BarCrossSectionViewItemSettings))]
    [XmlInclude(typeof(XYViewItemSettings))]
    [XmlInclude(typeof(PolarViewItemSettings))]
    [XmlInclude(typeof(ClusteredTrendViewItemSettings))]
    [XmlInclude(typeof(StatisticsTableViewItemSettings))]
    [XmlInclude(typeof(PlateListViewItemSettings))]
    [XmlInclude(typeof(LoadResultTableViewItemSettings))]
    [XmlInclude(typeof(TimeRangeSelectorViewItemSettings))]
    [XmlInclude(typeof(ResultSelectorViewItemSettings))]
    [XmlInclude(typeof(ProductSelectorViewItemSettings))]
    [KnownType(typeof(DoubleViewItemSettings))]
    [KnownType(typeof(MultiTrendViewItemSettings))]
    [KnownType(typeof(SpectrumViewItemSettings))]
    [KnownType(typeof(StringViewItemSettings))]
    [KnownType(typeof(MetaInfoViewItemSettings))]
    [KnownType(typeof(StatusViewItemSettings))]
    [KnownType(typeof(MappedViewItemSettings))]
    [KnownType(typeof(TableViewItemSettings))]
    [KnownType(typeof(CrossSectionViewItemSettings))]
    [KnownType(typeof(BarCrossSectionViewItemSettings))]
    [KnownType(typeof(XYViewItemSettings))]
    [KnownType(typeof(PolarViewItemSettings))]
    [KnownType(typeof(ClusteredTrendViewItemSettings))]
    [KnownType(typeof(StatisticsTableViewItemSettings))]
    [KnownType(typeof(PlateListViewItemSettings))]
    [KnownType(typeof(LoadResultTableViewItemSettings))]
    [KnownType(typeof(TimeRangeSelectorViewItemSettings))]
    [KnownType(typeof(ResultSelectorViewItemSettings))]
    [KnownType(typeof(ProductSelectorViewItemSettings))]
    public abstract class ViewItemSettingBase : Common.ICloneable<ViewItemSettingBase>
    {
        // Stored with every settings object of any subtype, in both XML and data-contract form.
        [DataMember(Name = "Version")]
        [XmlElement("Version")]
        public int Version { get; set; }

        // Each subtype supplies its own copy, which ViewItemSetting.Clone and ViewSetting.Clone
        // rely on for deep copies.
        public abstract ViewItemSettingBase Clone();

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
