using System;

namespace Rallatro.Web.Utility
{
	/// <summary>Границы отчетных суток и отчетного месяца точки учета.</summary>
	internal static class DateTimeUtils
	{
		/// <summary>Первая отметка времени отчетных суток, начинающихся в отчетный час.</summary>
		internal static DateTime GetFirstTimeMarkForDay(DateTime date, int reportingHour)
		{
			// The time of day of date is ignored. For example, hour 6 gives 06:00 of that day, and
			// the last mark is 05:59:59 the next day.
			return date.Date.AddHours(reportingHour);
		}

		/// <summary>Последняя отметка времени отчетных суток.</summary>
		internal static DateTime GetLastTimeMarkForDay(DateTime date, int reportingHour)
		{
			return GetFirstTimeMarkForDay(date, reportingHour).AddDays(1).AddSeconds(-1);
		}

		/// <summary>Первая отметка времени отчетного месяца, начинающегося в отчетный день.</summary>
		internal static DateTime GetFirstTimeMarkForMonth(DateTime date, int reportingDay)
		{
			// Only the year and month are used, and days below 1 count as 1. For example, day 25
			// runs from the 25th at 00:00 to the 24th of the next month at 23:59:59.
			return new DateTime(date.Year, date.Month, 1).AddDays(Math.Max(reportingDay, 1) - 1);
		}

		/// <summary>Последняя отметка времени отчетного месяца.</summary>
		internal static DateTime GetLastTimeMarkForMonth(DateTime date, int reportingDay)
		{
			return GetFirstTimeMarkForMonth(date, reportingDay).AddMonths(1).AddSeconds(-1);
		}
	}
}
