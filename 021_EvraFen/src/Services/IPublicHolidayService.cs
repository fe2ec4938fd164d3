/*
 * Gives public holidays with their names by date, by date range or by year, and days off by date
 * range or by year. Yes/no checks answer both questions for a single date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Services
{
	public interface IPublicHolidayService
	{
		string GetPublicHoliday(DateTime date);
		IDictionary<DateTime, string> GetPublicHolidays(DateTime from, DateTime to);
		IDictionary<DateTime, string> GetPublicHolidays(int year);

		bool IsPublicHoliday(DateTime date);

		ICollection<DateTime> GetDaysOff(DateTime from, DateTime to);
		ICollection<DateTime> GetDaysOff(int year);

		bool IsDayOff(DateTime date);
	}
}
