using CALREFEN.Math.Calculation;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Interface;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Process
{
    /// <summary>
    /// Provides methods to access and control the processing of one product.
    /// </summary>
    public interface IProcessControllerInternal : IProcessController
    {
        /// <summary>
        /// Starts or resumes the product process.
        /// </summary>
        /// <param name="parameter"></param>
        void Start(Object parameter);

        #region Driver

        /// <summary>
        /// Gets the collection of measurement units that are under control by this process controller.
        /// </summary>
        IComposableCollection<IMeasurementUnit> MeasurementUnits { get; }

        /// <summary>
        /// Gets the collection of devices.
        /// </summary>
        IComposableCollection<IDevice> Devices { get; }

        /// <summary>
        /// Gets all registered <see cref="IMeasurementUnit"/> instances.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMeasurementUnit> GetMeasurementUnits();

        /// <summary>
        /// Gets a measurement unit with a certain name.
        /// </summary>
        /// <param name="name">The names of the desired <see cref="IMeasurementUnit"/> instance.</param>
        /// <returns>The <see cref="IMeasurementUnit"/> instance with the given name.</returns>
        IMeasurementUnit GetMeasurementUnit(String name);

        /// <summary>
        /// Gets the measurement unit instance that is defined by the supplied <see cref="Guid"/> id.
        /// </summary>
        /// <param name="id">The unique id that identifies the requested measurement unit.</param>
        /// <returns>The measurement unit with <see cref="Guid"/> id.</returns>
        IMeasurementUnit GetMeasurementUnit(Guid id);

        /// <summary>
        /// Gets all registered digital input channels.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IDigitalInputChannel> GetDigitalInputChannels();

        /// <summary>
        /// Gets a digital input channel with a certain name.
        /// </summary>
        /// <param name="name">The name of the desired <see cref="IDigitalInputChannel"/> instance.</param>
        /// <returns>The <see cref="IDigitalInputChannel"/> instance with the given name.</returns>
        IDigitalInputChannel GetDigitalInputChannel(String name);

        /// <summary>
        /// Gets the digital input channel instance that is defined by the supplied <see cref="Guid"/> id.
        /// </summary>
        /// <param name="id">The unique id that identifies the requested digital input channel.</param>
        /// <returns>The digital input channel with <see cref="Guid"/> id.</returns>
        IDigitalInputChannel GetDigitalInputChannel(Guid id);

        /// <summary>
        /// Gets all registered digital output channels.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IDigitalOutputChannel> GetDigitalOutputChannels();

        /// <summary>
        /// Gets a digital output channel with a certain name.
        /// </summary>
        /// <param name="name">The name of the desired <see cref="IDigitalOutputChannel"/> instance.</param>
        /// <returns>The <see cref="IDigitalOutputChannel"/> instance with the given name.</returns>
        IDigitalOutputChannel GetDigitalOutputChannel(String name);

        /// <summary>
        /// Gets the digital output channel instance that is defined by the supplied <see cref="Guid"/> id.
        /// </summary>
        /// <param name="id">The unique id that identifies the requested digital output channel.</param>
        /// <returns>The digital output channel with <see cref="Guid"/> id.</returns>
        IDigitalOutputChannel GetDigitalOutputChannel(Guid id);

        /// <summary>
        /// Gets all registered numerical output channels.
        /// </summary>
        /// <returns></returns>
        IEnumerable<INumericalOutputChannel> GetNumericalOutputChannels();

        /// <summary>
        /// Gets a numerical input channel with a certain name.
        /// </summary>
        /// <param name="name">The name of the desired <see cref="INumericalInputChannel"/> instance.</param>
        /// <returns>The <see cref="INumericalInputChannel"/> instance with the given name.</returns>
        INumericalInputChannel GetNumericalInputChannel(String name);

        /// <summary>
        /// Gets the numerical input channel instance that is defined by the supplied <see cref="Guid"/> id.
        /// </summary>
        /// <param name="id">The unique id that identifies the requested numerical input channel.</param>
        /// <returns>The numerical input channel with <see cref="Guid"/> id.</returns>
        INumericalInputChannel GetNumericalInputChannel(Guid id);

        /// <summary>
        /// Gets a numerical output channel with a certain name.
        /// </summary>
        /// <param name="name">The name of the desired <see cref="INumericalOutputChannel"/> instance.</param>
        /// <returns>The <see cref="INumericalOutputChannel"/> instance with the given name.</returns>
        INumericalOutputChannel GetNumericalOutputChannel(String name);

        /// <summary>
        /// Gets the numerical output channel instance that is defined by the supplied <see cref="Guid"/> id.
        /// </summary>
        /// <param name="id">The unique id that identifies the requested numerical output channel.</param>
        /// <returns>The numerical output channel with <see cref="Guid"/> id.</returns>
        INumericalOutputChannel GetNumericalOutputChannel(Guid id);

        /// <summary>
        /// Gets a textual input channel with a certain name.
        /// </summary>
        /// <param name="name">The name of the desired <see cref="ITextualInputChannel"/> instance.</param>
        /// <returns>The <see cref="ITextualInputChannel"/> instance with the given name.</returns>
        ITextualInputChannel GetTextualInputChannel(String name);

        /// <summary>
        /// Gets the textual input channel instance that is defined by the supplied <see cref="Guid"/> id.
        /// </summary>
        /// <param name="id">The unique id that identifies the requested textual input channel.</param>
        /// <returns>The textual input channel with <see cref="Guid"/> id.</returns>
        ITextualInputChannel GetTextualInputChannel(Guid id);

        /// <summary>
        /// Gets a textual output channel with a certain name.
        /// </summary>
        /// <param name="name">The name of the desired <see cref="ITextualOutputChannel"/> instance.</param>
        /// <returns>The <see cref="ITextualOutputChannel"/> instance with the given name.</returns>
        ITextualOutputChannel GetTextualOutputChannel(String name);

        /// <summary>
        /// Gets the textual output channel instance that is defined by the supplied <see cref="Guid"/> id.
        /// </summary>
        /// <param name="id">The unique id that identifies the requested textual output channel.</param>
        /// <returns>The textual output channel with <see cref="Guid"/> id.</returns>
        ITextualOutputChannel GetTextualOutputChannel(Guid id);

        #endregion

        #region Properties

        /// <summary>
        /// Holds the name of the most recently processed product. Any caller may set it.
        /// </summary>
        String RecentProductName { get; set; }

        /// <summary>
        /// The event manager used by this controller.
        /// </summary>
        IEventManager EventManager { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Waits until procces finished
        /// </summary>
        /// <param name="timeoutMs"></param>
        /// <returns></returns>
        Boolean WaitUntilProcessFinished(Int32 timeoutMs);

        /// <summary>
        /// Gets the <see cref="UnitParameter"/>s of the <see cref="Product"/>s.
        /// </summary>
        /// <returns></returns>
        UnitParameterList GetCurrentUnitParameter();

        /// <summary>
        /// Gets the <see cref="ProductDefinition"/>s of the currently used <see cref="Product"/>.
        /// </summary>
        /// <returns></returns>
        IProductDefinition GetCurrentProductDefiniton();

        /// <summary>
        /// Returns the position of the named unit within this controller's units.
        /// </summary>
        Int32 GetMeasurementUnitIndex(String name);

        /// <summary>
        /// Returns the position of this controller.
        /// </summary>
        Int32 GetProcessControllerIndex();

        #endregion

		/// <summary>
		/// Sets the initial tolerance level and result flags of the supplied result.
		/// </summary>
		void DetermineInitialToleranceLevelAndResultFlags(IResult result);
	}
}
