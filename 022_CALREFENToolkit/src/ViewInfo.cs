using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Holds all information that need to be sent to the Frontend about a specific <see cref="ViewItemSetting"/>.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class ViewInfo
    {
        /// <inheritdoc />
        public ViewInfo(ViewItemSetting itemSetting)
        {
            // Only the item setting is carried; the DataMember attribute makes it part of what is
            // serialized to the frontend.
            ItemSetting = itemSetting;
        }

        /// <summary>
        /// Internal configuration of a <see cref="CALREFEN.Toolkit.Product.ViewItemSetting"/>.
        /// </summary>
        [DataMember]
        public ViewItemSetting ItemSetting { get; private set; }
    }
}
