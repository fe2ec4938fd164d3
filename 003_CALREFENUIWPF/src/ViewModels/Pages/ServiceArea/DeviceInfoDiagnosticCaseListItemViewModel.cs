/*
 * Shows a device's serial number, IP address and whether it was found. Update runs the base update
 * first and then copies these three values from the model. Each setter notifies only on a real
 * change.
 */
using CALREFEN.Interface;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea;

public class DeviceInfoDiagnosticCaseListItemViewModel(DeviceInfoDiagnosticCase model) : DiagnosticCaseListItemViewModel(model)
{
    private string _serial;
    private string _ipAddress;
    private bool _found;

    public string Serial
    {
        get => _serial;
        set
        {
            if (value == _serial)
            {
                return;
            }

            _serial = value;
            OnPropertyChanged();
        }
    }

    public string IPAddress
    {
        get => _ipAddress;
        set
        {
            if (value == _ipAddress)
            {
                return;
            }

            _ipAddress = value;
            OnPropertyChanged();
        }
    }

    public bool Found
    {
        get => _found;
        set
        {
            if (value == _found)
            {
                return;
            }

            _found = value;
            OnPropertyChanged();
        }
    }

    public override void Update(DiagnosticCase model)
    {
        base.Update(model);

        // A model of any other type throws InvalidCastException at this cast.
        var mm = (DeviceInfoDiagnosticCase)model;

        Serial = mm.Serial;
        IPAddress = mm.IPAddress;
        Found = mm.Found;
    }
}
