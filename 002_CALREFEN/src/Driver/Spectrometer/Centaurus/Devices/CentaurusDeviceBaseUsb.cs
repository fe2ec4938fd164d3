namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using System;

  using CALREFEN.Common.Constants;
  using CALREFEN.Composables;

  /// <summary>The centaurus device base USB.</summary>
  public abstract class CentaurusDeviceBaseUsb : CentaurusDeviceBase, IDevice
  {
    /// <summary>The create child components.</summary>
    public abstract override void CreateChildComponents();

    /// <summary>Gets or sets the device address.</summary>
    [Property("DeviceAddress", "Device name", "Hardware Settings", "DeviceNameUsb_Description", SortOrder = 3, IsPersisted = false, EditorType = EditorType.ComboBoxInteractive)]

    public override string DeviceAddress
    {
      get
      {
        return base.DeviceAddress;
      }

      set
      {
        base.DeviceAddress = value;
      }
    }

    /// <summary>Gets the device info.</summary>
    [Property("DeviceInfo", "DeviceInfo", "General", "DeviceInfo_Description", IsPersisted = false, IsReadonly = true)]
    public override string DeviceInfo => this.DeviceAddress;

    /// <summary>Initializes a new instance of the <see cref="CentaurusDeviceBaseUsb"/> class.</summary>
    protected CentaurusDeviceBaseUsb()
      : base()
    {
      // USB devices can be scanned for but cannot be readdressed; ChangeDeviceAddress always
      // throws.
      this._canChangeDeviceAddress = false;
      this._canScanForDeviceAddress = true;
      this.ConnectionType = DeviceConnectionType.Usb;
    }

    /// <summary>The change device address.</summary>
    /// <param name="newUsbAddress">
    /// The new USB address.
    /// </param>
    public override void ChangeDeviceAddress(string newUsbAddress)
    {
      throw new NotSupportedException();
    }
  }
}
