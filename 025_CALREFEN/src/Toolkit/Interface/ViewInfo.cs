/*
 * Serializable description of a view that carries only its item setting.
 */
namespace CALREFEN.Toolkit.Interface
{
#region Using Directives

    using CALREFEN.Common.Reflection;
    using CALREFEN.Toolkit.Product;
    using System.Runtime.Serialization;

#endregion

    /// <summary>
    /// Information about a view.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class ViewInfo
    {
        /// <summary>
        /// Stores the setting as given. The setter is private, so afterwards only data contract
        /// deserialization can set it.
        /// </summary>
        public ViewInfo(ViewItemSetting itemSetting)
        {
            this.ItemSetting = itemSetting;
        }

        /// <summary>
        /// Gets the setting.
        /// </summary>
        [DataMember]
        public ViewItemSetting ItemSetting { get; private set; }
    }
}
