using System.Windows;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Toolkit.Services;

namespace CALREFEN.GalmeDor.Base;

/// <summary>
/// Notifies subscribers of data read from a measurement channel.
/// </summary>
public delegate void ObservableMeasurementChannelDataReadEventArgs(ObservableMeasurementChannel sender, IChannelData data);

/// <summary>
/// Provides option to notify anyone subscribed of errors this channel might experience
/// while acquiring data.
/// </summary>
public delegate void ObservableMeasurementChannelErrorEventArgs(ObservableMeasurementChannel sender, CALREFEN.Driver.Exceptions.DataServiceException error);

/// <summary>
///  Allows notification of subscribers of Data Read events as well as
///  exposes the underlying measurement unit for which the
///  measurement has been taken.
/// </summary>
public delegate void ObservableMeasurementUnitDataReadEventArgs(ObservableMeasurementUnit sender, ChannelScan data);

/// <summary>
///  Represents any error raised against a measurement unit.
/// </summary>
public delegate void ObservableMeasurementUnitErrorEventArgs(ObservableMeasurementUnit sender, CALREFEN.Driver.Exceptions.DataServiceException error);
