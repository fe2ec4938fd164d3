/*
 * View model that edits a TimeSpan through four text fields for hours, minutes, seconds and
 * milliseconds. Typing into a field recomputes TimeSpan, which is clamped between MinTimeSpan and
 * MaxTimeSpan. Storing a new value raises change notifications and TimeSpanChanged, then rewrites
 * all four fields from it, leaving zero parts empty. Text that fails to parse is ignored.
 */
using System;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base;

public class TimeSpanInputViewModel : ViewModelBase
{
    private string? _hours;
    private string? _minutes;
    private string? _seconds;
    private string? _milliseconds;
    private TimeSpan _timeSpan;
    private TimeSpan _minTimeSpan;
    private TimeSpan _maxTimeSpan = TimeSpan.MaxValue;

    public string? Hours
    {
        get => _hours;
        set
        {
            // Hours replace the whole value and discard the smaller parts; blank means zero,
            // negatives count as positive, and parsing follows the current culture, so "1.5" gives
            // 1:30:00.
            var h = 0.0;
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (!double.TryParse(value, out h))
                {
                    return;
                }
            }

            if (h < 0)
                h = -h;

            TimeSpan = TimeSpan.FromHours(h);
        }
    }

    private void InternalSetHours(string? value)
    {
        if (value == _hours)
        {
            return;
        }

        _hours = value;
        OnPropertyChanged(nameof(Hours));
    }

    public string? Minutes
    {
        get => _minutes;
        set
        {
            var m = 0.0;
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (!double.TryParse(value, out m))
                {
                    return;
                }
            }

            if (m < 0)
                m = -m;

            // Below 60, days and hours are kept, the minutes are replaced and seconds and
            // milliseconds are dropped, so 2:10:30 with 15 entered gives 2:15:00; 60 or more
            // replaces the whole value.
            TimeSpan = m >= 60 ? TimeSpan.FromMinutes(m) : new TimeSpan(TimeSpan.Days, TimeSpan.Hours, 0, 0) + TimeSpan.FromMinutes(m);
        }
    }

    private void InternalSetMinutes(string? value)
    {
        if (value == _minutes)
        {
            return;
        }

        _minutes = value;
        OnPropertyChanged(nameof(Minutes));
    }

    public string? Seconds
    {
        get => _seconds;
        set
        {
            var s = 0.0;
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (!double.TryParse(value, out s))
                {
                    return;
                }
            }

            if (s < 0)
                s = -s;

            // Same scheme one level down: below 60, days, hours and minutes are kept and
            // milliseconds are dropped; 60 or more replaces everything.
            TimeSpan = s >= 60 ? TimeSpan.FromSeconds(s) : new TimeSpan(TimeSpan.Days, TimeSpan.Hours, TimeSpan.Minutes, 0) + TimeSpan.FromSeconds(s);
        }
    }

    private void InternalSetSeconds(string? value)
    {
        if (value == _seconds)
        {
            return;
        }

        _seconds = value;
        OnPropertyChanged(nameof(Seconds));
    }

    public string? Milliseconds
    {
        get => _milliseconds;
        set
        {
            var ms = 0.0;
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (!double.TryParse(value, out ms))
                {
                    return;
                }
            }

            if (ms < 0)
                ms = -ms;

            // Below 1000 all larger parts are kept; 1000 or more replaces the whole value.
            TimeSpan = ms >= 1000 ? TimeSpan.FromMilliseconds(ms) : new TimeSpan(TimeSpan.Days, TimeSpan.Hours, TimeSpan.Minutes, TimeSpan.Seconds) + TimeSpan.FromMilliseconds(ms);
        }
    }

    private void InternalSetMilliseconds(string? value)
    {
        if (value == _milliseconds)
        {
            return;
        }

        _milliseconds = value;
        OnPropertyChanged(nameof(Milliseconds));
    }

    public TimeSpan TimeSpan
    {
        get => _timeSpan;
        set
        {
            if (value == _timeSpan)
            {
                return;
            }

            // The check is repeated after clamping, so an out-of-range value that clamps to the
            // current one raises nothing.
            var cTimeSpan = CoerceTimeSpan(value);
            if (cTimeSpan == _timeSpan)
            {
                return;
            }

            _timeSpan = cTimeSpan;
            OnPropertyChanged(nameof(TimeSpan));
            InvokeTimeSpanChanged();

            // Days are folded into hours, so 1 day 2 hours shows "26". The fields are refreshed
            // only after the events fire, so handlers still see the old field texts.
            InternalSetHours(_timeSpan.Days != 0 || _timeSpan.Hours != 0 ? (_timeSpan.Days * 24 + _timeSpan.Hours).ToString() : null);
            InternalSetMinutes(_timeSpan.Minutes != 0 ? _timeSpan.Minutes.ToString() : null);
            InternalSetSeconds(_timeSpan.Seconds != 0 ? _timeSpan.Seconds.ToString() : null);
            InternalSetMilliseconds(_timeSpan.Milliseconds != 0 ? _timeSpan.Milliseconds.ToString() : null);
        }
    }

    /// <summary>
    /// Values above MaxTimeSpan always give MaxTimeSpan, even when MinTimeSpan is larger.
    /// </summary>
    private TimeSpan CoerceTimeSpan(TimeSpan value)
    {
        if (value > MaxTimeSpan)
        {
            return MaxTimeSpan;
        }

        return value < MinTimeSpan ? MinTimeSpan : value;
    }

    public event EventHandler? TimeSpanChanged;

    private void InvokeTimeSpanChanged() => TimeSpanChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Changing a bound does not re-clamp the current TimeSpan; the bound applies from the next
    /// assignment.
    /// </summary>
    public TimeSpan MinTimeSpan
    {
        get => _minTimeSpan;
        set
        {
            if (value == _minTimeSpan)
            {
                return;
            }

            _minTimeSpan = value;
            OnPropertyChanged(nameof(MinTimeSpan));
        }
    }

    public TimeSpan MaxTimeSpan
    {
        get => _maxTimeSpan;
        set
        {
            if (value == _maxTimeSpan)
            {
                return;
            }

            _maxTimeSpan = value;
            OnPropertyChanged(nameof(MaxTimeSpan));
        }
    }
}
