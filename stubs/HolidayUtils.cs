// Stand-in for the maker's WSDevKit.Common.Calendars library: only the member HotlineCore calls.
using System;
using System.Collections.Generic;

namespace WSDevKit.Common.Calendars
{
    public class HolidayUtils
    {
        /// <summary>
        /// Monday to Friday, and not one of the given days off.
        /// </summary>
        public static bool isWorkingDay(DateTime day, List<DateTime> holidays)
        {
            if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                return false;
            return !holidays.Exists(h => h.Date == day.Date);
        }
    }
}
