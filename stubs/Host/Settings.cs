// Stand-in for the host's settings, its day start shift and its time and thread helpers.
using System;
using System.Collections.Generic;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string DataDir();
        T Get<T>(string key);
        Time.DayStartShift GetDayStartShift();
    }

    /// <summary>The host's settings: the temp folder as data folder, and no values set, so nothing changes.</summary>
    public class GlobalAppSettings
    {
        public IGlobalAppSettingsSnapshot GetSnapshot(object context = null, bool refresh = false) => new Snapshot();

        public IDisposable SafeSubscribe<T>(Action<T> onChanged) where T : IGlobalAppSettingsSnapshot => new Subscription();

        private class Snapshot : IGlobalAppSettingsSnapshot
        {
            public string DataDir() => System.IO.Path.GetTempPath();

            public T Get<T>(string key) => default;

            public Time.DayStartShift GetDayStartShift() => Time.DayStartShift.Zero;
        }

        private class Subscription : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    using Finkit.ManicTime.Shared.Time;

    public static class WindowsDayStartShiftHelper
    {
        /// <summary>The start of day number <paramref name="date"/> (days since 0001-01-01).</summary>
        public static DateTime AsStartDateTime(this int date, DayStartShift dayStartShift) =>
            new DateTime(date * TimeSpan.TicksPerDay, DateTimeKind.Local) + (TimeSpan)dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    using Finkit.ManicTime.Shared.DayStartShifting;

    /// <summary>How long after midnight the user's day starts.</summary>
    public readonly struct DayStartShift
    {
        public static readonly DayStartShift Zero = default;
        private readonly TimeSpan _shift;

        public DayStartShift(TimeSpan shift) => _shift = shift;

        public static implicit operator DayStartShift(TimeSpan shift) => new(shift);
        public static implicit operator TimeSpan(DayStartShift shift) => shift._shift;
    }

    public static class DateTimeHelper
    {
        public static int ToDate(this DateTime time, DayStartShift dayStartShift) =>
            (int)((time - (TimeSpan)dayStartShift).Ticks / TimeSpan.TicksPerDay);

        public static DateTime ToLocalDateTime(this int date, DayStartShift dayStartShift) => date.AsStartDateTime(dayStartShift);

        /// <summary>The start of the shifted day that holds <paramref name="time"/>.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date + dayStartShift;

        /// <summary>A calendar date as it stands on the user's clock.</summary>
        public static DateTime FromUnshiftedDateTime(DateTime time) => DateTime.SpecifyKind(time, DateTimeKind.Local);
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class ShiftedTimeExtensions
    {
        /// <summary>The time on a clock that starts the day at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime SubtractDays(this DateTime time, int days) => time.AddDays(-days);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => red << 16 | green << 8 | blue;
    }

    public static class EnumerableHelper
    {
        public static void Each<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class IOHelper
    {
        /// <summary>Runs the action, again after a short wait while it fails with an IOException.</summary>
        public static void PerformIOActionWithRetry(Action action, int attempts = 5)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (System.IO.IOException) when (attempt < attempts)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }
}
