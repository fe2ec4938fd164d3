using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Collections.Generic;

namespace CALREFEN.Driver
{
    /// <summary>
    /// The buslink is the central instance for communication with all containing components.
    /// Components which want to use the buslink must register themself at the buslink. They
    /// get a user space to write data for a specific or common usage.
    /// </summary>
    public interface IBuslink : IComposable
    {
        /// <summary>
        /// Gets all available channels 
        /// </summary>
        /// <returns>all available channels</returns>
        IEnumerable<IBuslinkObjectAttributes> GetAvailableChannels();

        /// <summary>
        /// Get read or write attribute of first free channel, suitable for specified composable
        /// </summary>
        /// <param name="direction">direction</param>
        /// <param name="registeredComposable">composable to be satisfised with channel</param>
        /// <returns>ChannelAttributes</returns>
        IBuslinkObjectAttributes GetReadWriteOperationAttributes(BusDirection direction, IComposable registeredComposable);

        /// <summary>
        /// Triggers a read operation for data from component object
        /// </summary>
        /// <param name="buslinkObjectAttributes">buslink object attributes</param>
        /// <returns>the data</returns>
        byte[] ReadProcessData(IBuslinkObjectAttributes buslinkObjectAttributes);

        /// <summary>
        /// Triggers a write operation for data from component object
        /// </summary>
        /// <param name="buslinkObjectAttributes">buslink object attributes</param>
        /// <param name="data">data to be written</param>
        void WriteProcessData(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data);

        /// <summary>
        /// Marks startOffset with length in Buslink as managed by composable.
        /// Used for iteration and discovery requests for devices and composables.
        /// Does not create an entry in the buslink storage.
        /// </summary>
        /// <param name="comp">the composable</param>
        /// <param name="startOffset">offset addresss value</param>
        /// <param name="length">length/value</param>
        /// <param name="direction">direction of data reads or write </param>
        void RegisterForDataExchange(IComposable comp, uint startOffset, uint length, BusDirection direction);

        /// <summary>
        /// Is event that is fired if changes occur at BusState (e.g. Bus Down/Bus Up)
        /// </summary>
        event EventHandler<int> BusStatusChanged;

        /// <summary>
        /// Provides localizable error message for the buslink.
        /// </summary>
        /// <param name="busStatus">buslink status or>Info value</param>
        /// <returns>Error message string</returns>
        LocalizableText GetBusErrorMessage(int busStatus);

        /// <summary>
        /// Should an error message shown to the user?
        /// </summary>
        /// <param name="busStatus">buslink status or info value</param>
        /// <returns>Error message string</returns>
        bool ShouldShowErrorMessage(int busStatus);

        /// <summary>
        /// Check if sub-components should be initialized
        /// </summary>
        /// <param name="busStatus">Current bus state</param>
        /// <returns>True if sub-components shouldn't be initialized</returns>
        bool CheckBusIsAvailable(int busStatus);

        /// <summary>
        /// Converts the BUS clamp number to the corresponding type (analog, digital) and the corresponding direction (read, write)
        /// </summary>
        /// <param name="clampNo">clamp number</param>
        /// <param name="clampType">converted clamp type for clamp number</param>
        /// <param name="clampDirection">converted clamp direction for clamp number</param>
        /// <returns>true if the clamp number was defined and the corresponding type was determined</returns>
        bool GetClampType(ushort clampNo, out BusChannelType clampType, out BusDirection clampDirection);
    }
}
