// Stands in for the host program's settings, clock and day-start-shift helpers.
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Time;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
        string DataDir();
    }

    /// <summary>Global settings held in memory; subscribers are told of every change.</summary>
    public class GlobalAppSettings(string dataDir)
    {
        private readonly Dictionary<string, object> _values = [];
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = [];

        public IGlobalAppSettingsSnapshot GetSnapshot(string section = null, bool reload = false)
        {
            lock (_values)
                return new Snapshot(new Dictionary<string, object>(_values), dataDir);
        }

        public void Set(string key, object value)
        {
            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_values)
            {
                _values[key] = value;
                subscribers = [.. _subscribers];
            }
            var snapshot = GetSnapshot();
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber(snapshot);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
            }
        }

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            lock (_values)
                _subscribers.Add(onChanged);
            return new Subscription(() =>
            {
                lock (_values)
                    _subscribers.Remove(onChanged);
            });
        }

        private class Snapshot(Dictionary<string, object> values, string dataDir) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string key) => values.TryGetValue(key, out var value) ? HostConvert.To<T>(value) : default;

            public string DataDir() => dataDir;
        }

        private class Subscription(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    public static class DayStartShiftAppSettingsExtensions
    {
        public const string DayStartShiftKey = "DayStartShift";

        public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot settings) => settings.Get<TimeSpan?>(DayStartShiftKey) ?? TimeSpan.Zero;

        public static TimeSpan GetDayStartShift(this GlobalAppSettings settings) => settings.GetSnapshot().GetDayStartShift();
    }

    public static class DayStartShiftExtensions
    {
        /// <summary>The time as it reads on a day that starts at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

        /// <summary>The date of a day that starts at midnight (such as an all-day event's).</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time.Date;

        /// <summary>The date of the shifted day that the time falls in.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => time.GetShiftedTime(dayStartShift).Date;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    /// <summary>Day numbers count days from 0001-01-01, as DateOnly.DayNumber does.</summary>
    public static class GlobalTime
    {
        public static DateTime FromLocalDate(int date) => DateOnly.FromDayNumber(date).ToDateTime(TimeOnly.MinValue);
    }

    public class DayStartShift(GlobalAppSettings settings)
    {
        public static DayStartShift Instance { get; set; } = new(null);

        public DateTime Shift(DateTime time) => time + (settings?.GetDayStartShift() ?? TimeSpan.Zero);
    }
}

namespace Finkit.ManicTime.Common
{
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) => GlobalTime.FromLocalDate(date) + dayStartShift;

        public static DateTime AsEndDateTime(this int date, TimeSpan dayStartShift) => GlobalTime.FromLocalDate(date + 1) + dayStartShift;
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}
