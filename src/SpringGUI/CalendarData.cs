/*
 * Produces date lists for a calendar picker: a 42-day grid for a month, the 12 months of a year,
 * and 12 years around a given year.
 */
using System;
using System.Collections.Generic;

namespace SpringGUI
{
	public class CalendarData
	{
		public CalendarData()
		{
		}

		public List<DateTime> Days(DateTime month)
		{
			var lst = new List<DateTime>();
			DateTime firstdate = new DateTime(month.Year, month.Month, 1);
			var dayofweek = firstdate.DayOfWeek;
			int firstday = (int)dayofweek;
			// Sunday maps from 0 to 7, so a month that starts on a Sunday gets a full leading
			// week; a Wednesday start gives 3 leading days plus 39 from the 1st, 42 in all.
			if (firstday.Equals(0))
			{
				firstday = 7;
			}

			for (int i = firstday; i > 0; i--)
			{
				lst.Add(firstdate.AddDays(-i));
			}
			for (int i = 0; i < 42 - firstday; i++)
			{
				lst.Add(firstdate.AddDays(i));
			}
			return lst;
		}

		public List<DateTime> Months(DateTime year)
		{
			var lst = new List<DateTime>();
			DateTime firstdate = new DateTime(year.Year, 1, 1);
			lst.Add(firstdate);
			for (int i = 1; i < 12; i++)
			{
				lst.Add(firstdate.AddMonths(i));
			}
			return lst;
		}

		public List<DateTime> Years(DateTime year)
		{
			var lst = new List<DateTime>();
			// Five years before the given one, then that year and six after it; each keeps the
			// argument's month and day.
			for (int i = 5; i > 0; i--)
			{
				lst.Add(year.AddYears(-i));
			}
			for (int i = 0; i < 7; i++)
			{
				lst.Add(year.AddYears(i));
			}
			return lst;
		}
	}
}
