// Stand-in of the calendar view (Com.Kizitonwose.Calendarview) and ThreeTenABP (Org.Threeten.BP) over System.DateOnly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Com.Kizitonwose.Calendarview.Model;
using Com.Kizitonwose.Calendarview.UI;
using Kotlin.Jvm.Functions;
using Org.Threeten.BP;

namespace Org.Threeten.BP.Temporal
{
    public interface ITemporalAccessor { }
}

namespace Org.Threeten.BP
{
    using Org.Threeten.BP.Temporal;

    /// <summary>A date; like the Java object, == compares references and Equals compares dates.</summary>
    public class LocalDate : Java.Lang.Object, ITemporalAccessor
    {
        internal LocalDate(DateOnly date) { Date = date; }
        internal DateOnly Date { get; }
        public static LocalDate Now() => new LocalDate(DateOnly.FromDateTime(DateTime.Now));
        public int Year => Date.Year;
        public int MonthValue => Date.Month;
        public int DayOfMonth => Date.Day;
        public override bool Equals(object obj) => obj is LocalDate other && other.Date == Date;
        public override int GetHashCode() => Date.GetHashCode();
        public override string ToString() => Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    public class YearMonth : Java.Lang.Object, ITemporalAccessor
    {
        private YearMonth(int year, int month) { First = new DateOnly(year, month, 1); }
        internal DateOnly First { get; }
        public static YearMonth Now() => new YearMonth(DateTime.Now.Year, DateTime.Now.Month);
        public static YearMonth Of(int year, int month) => new YearMonth(year, month);
        public int Year => First.Year;
        public int MonthValue => First.Month;
        public override bool Equals(object obj) => obj is YearMonth other && other.First == First;
        public override int GetHashCode() => First.GetHashCode();
    }

    public sealed class DayOfWeek : Java.Lang.Object
    {
        private DayOfWeek(System.DayOfWeek value) { Value = value; }
        internal System.DayOfWeek Value { get; }
        /// <summary>Monday to Sunday, as in ISO.</summary>
        public static DayOfWeek[] Values() => Enumerable.Range(1, 7).Select(d => new DayOfWeek((System.DayOfWeek)(d % 7))).ToArray();
    }
}

namespace Org.Threeten.BP.Format
{
    using Org.Threeten.BP.Temporal;

    /// <summary>Java patterns as .NET date formats in the current culture ("d MMMM", "M").</summary>
    public class DateTimeFormatter : Java.Lang.Object
    {
        private readonly string pattern;
        private DateTimeFormatter(string pattern) { this.pattern = pattern; }
        public static DateTimeFormatter OfPattern(string pattern) => new DateTimeFormatter(pattern);

        public string Format(ITemporalAccessor temporal)
        {
            var date = temporal is LocalDate d ? d.Date : ((YearMonth)temporal).First;
            return date.ToString(pattern.Length == 1 ? "%" + pattern : pattern, CultureInfo.CurrentCulture);
        }
    }
}

namespace Com.Kizitonwose.Calendarview.Model
{
    public enum DayOwner { PreviousMonth, ThisMonth, NextMonth }

    public class CalendarDay : Java.Lang.Object
    {
        internal CalendarDay(LocalDate date, DayOwner owner) { Date = date; Owner = owner; }
        public LocalDate Date { get; }
        public int Day => Date.DayOfMonth;
        public DayOwner Owner { get; }
        public override bool Equals(object obj) => obj is CalendarDay other && other.Date.Equals(Date) && other.Owner == Owner;
        public override int GetHashCode() => Date.GetHashCode();
    }

    public class CalendarMonth : Java.Lang.Object
    {
        internal CalendarMonth(YearMonth yearMonth) { YearMonth = yearMonth; }
        public YearMonth YearMonth { get; }
        public int Year => YearMonth.Year;
        public int Month => YearMonth.MonthValue;
    }
}

namespace Com.Kizitonwose.Calendarview.UI
{
    public class ViewContainer : Java.Lang.Object
    {
        public ViewContainer(View view) { View = view; }
        public View View { get; }
    }

    public interface IDayBinder
    {
        void Bind(Java.Lang.Object container, CalendarDay day);
        Java.Lang.Object Create(View view);
    }
}

namespace Com.Kizitonwose.Calendarview
{
    /// <summary>
    /// Shows one month: its days, led and followed by the neighbouring months' days that fill its weeks; each day is a row made
    /// from the layout in local:cv_dayViewResource by the DayBinder. The month scroll listener hears of the month shown.
    /// </summary>
    public class CalendarView : RecyclerView
    {
        private readonly List<(Java.Lang.Object Container, CalendarDay Day)> cells = new List<(Java.Lang.Object, CalendarDay)>();
        private YearMonth month, announced;
        private Org.Threeten.BP.DayOfWeek firstDayOfWeek;
        private bool dirty, announcing;

        public CalendarView(Context context) : base(context) { }

        public IDayBinder DayBinder { get; set; }
        public IFunction1 MonthScrollListener { get; set; }
        /// <summary>
        /// This is only stored: Render never reads it and gives each month as many weeks as its
        /// days need, whereas the library caps the rows shown for a month at this count.
        /// </summary>
        public int MaxRowCount { get; set; } = 6;

        /// <summary>
        /// The endMonth is ignored here and ScrollToMonth later accepts any month, whereas the
        /// library confines the calendar to the months from startMonth to endMonth.
        /// </summary>
        public void Setup(YearMonth startMonth, YearMonth endMonth, Org.Threeten.BP.DayOfWeek firstDayOfWeek)
        {
            this.firstDayOfWeek = firstDayOfWeek;
            ScrollToMonth(startMonth);
        }

        /// <summary>Shows the month; the listener hears (once the loop runs) of the month then shown.</summary>
        public void ScrollToMonth(YearMonth month)
        {
            this.month = month;
            dirty = true;
            if (announcing) return;
            announcing = true;
            AndroidHost.Post(() =>
            {
                announcing = false;
                if (Equals(announced, this.month)) return;
                announced = this.month;
                MonthScrollListener?.Invoke(new CalendarMonth(this.month));
            });
        }

        public void NotifyDateChanged(LocalDate date) => Rebind(d => d.Date.Equals(date));
        public void NotifyDayChanged(CalendarDay day) => Rebind(d => d.Equals(day));
        public void NotifyMonthChanged(YearMonth month) => Rebind(d => Equals(month, this.month));

        public override IList<View> Rows { get { Render(); return base.Rows; } }

        private void Rebind(Func<CalendarDay, bool> which)
        {
            foreach (var cell in cells.Where(c => which(c.Day))) DayBinder?.Bind(cell.Container, cell.Day);
        }

        private void Render()
        {
            if (!dirty || month == null || DayBinder == null) return;
            dirty = false;
            cells.Clear();
            RemoveAllViews();
            var layout = AndroidHost.Resources.IdOf(XmlAttributes.TryGetValue("local:cv_dayViewResource", out var res) ? res : null);
            var first = month.First;
            var lead = ((int)first.DayOfWeek - (int)(firstDayOfWeek?.Value ?? System.DayOfWeek.Monday) + 7) % 7;
            var weeks = (lead + DateTime.DaysInMonth(first.Year, first.Month) + 6) / 7;
            for (var i = 0; i < weeks * 7; i++)
            {
                var date = first.AddDays(i - lead);
                var owner = date < first ? DayOwner.PreviousMonth : date.Month != first.Month ? DayOwner.NextMonth : DayOwner.ThisMonth;
                var view = LayoutInflater.From(Context).Inflate(layout, this, false);
                var day = new CalendarDay(new LocalDate(date), owner);
                var container = DayBinder.Create(view);
                DayBinder.Bind(container, day);
                cells.Add((container, day));
                AddView(view);
            }
        }
    }
}
