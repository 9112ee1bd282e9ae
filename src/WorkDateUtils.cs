/*
 * Gives week and month bounds and computes a processing deadline by counting hours inside two
 * daily windows, 07:00 to 11:30 and 13:00 to 16:30, then moving past non-working days. The
 * deadline methods load day-off dates for ten days from the start through a stored procedure and
 * pass them to HolidayUtils.isWorkingDay for every day check.
 */
using Cutils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;
using WSDevKit.Common.Calendars;

namespace HotlineCore
{
    public static class WorkDateUtils
    {
        /// <summary>
        /// Weeks always start on Monday here, whatever the current culture says.
        /// </summary>
        static public DateTime GetFirstDayOfWeek(DateTime dayInWeek)
        {
            return GetFirstDayOfWeek(dayInWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// Steps back one day at a time, at most six, to the culture's first day of the week; the
        /// time of day is dropped.
        /// </summary>
        static DateTime GetFirstDayOfWeek(DateTime dayInWeek, CultureInfo cultureInfo)
        {
            DayOfWeek firstDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = dayInWeek.Date;
            while (firstDayInWeek.DayOfWeek != firstDay)
                firstDayInWeek = firstDayInWeek.AddDays(-1);

            return firstDayInWeek;
        }

        /// <summary>
        /// A Wednesday with Monday as the first day steps back two days to Monday at midnight.
        /// </summary>
        static DateTime GetFirstDayOfWeek(DateTime dayInWeek, DayOfWeek dayOfWeek)
        {
            DateTime firstDayInWeek = dayInWeek.Date;
            while (firstDayInWeek.DayOfWeek != dayOfWeek)
                firstDayInWeek = firstDayInWeek.AddDays(-1);


            return firstDayInWeek;
        }

        public static DateTime GetFirstDayOfMonth(DateTime dtInput)
        {
            DateTime newDt = dtInput;
            // Subtracting Day minus one keeps the time of day, e.g. the 17th at 15:00 becomes the
            // 1st at 15:00.
            newDt = newDt.AddDays(-newDt.Day + 1);
            return newDt;
        }
        public static DateTime GetFirstDayOfMonth(int iMonth)
        {
            // Uses the current year; a month outside 1 to 12 throws.
            DateTime newDt = new DateTime(DateTime.Now.Year, iMonth, 1);
            newDt = newDt.AddDays(-newDt.Day + 1);
            return newDt;
        }


        public static DateTime GetLastDayOfMonth(DateTime dtInput)
        {
            DateTime newDt = dtInput;
            // One month forward, then back by that date's day, lands on the input month's last
            // day: from 31 January, AddMonths clamps to 28 February and subtracting 28 days gives
            // 31 January; the time of day is kept.
            newDt = newDt.AddMonths(1);
            newDt = newDt.AddDays(-newDt.Day);
            return newDt;
        }
        public static DateTime GetLastDayOfMonth(int iMonth)
        {
            DateTime newDt = new DateTime(DateTime.Now.Year, iMonth, 1);
            newDt = newDt.AddMonths(1);
            newDt = newDt.AddDays(-newDt.Day);
            return newDt;
        }


        public static DateTime LayThoiGianKetThucXuLy(SqlConnection cn, DateTime timeStart)
        {
            // Uses WORKING_HOURS_PER_DAY as read at call time.
            return LayThoiGianKetThucXuLy(cn, timeStart, WORKING_HOURS_PER_DAY);
        }

        /// <summary>
        /// Returns an anonymous object through dynamic: a time before the window moves to its
        /// start, e.g. 06:30 becomes 07:00; a time inside stays; a time after the window end is
        /// returned unchanged with inWorkingTime false.
        /// </summary>
        private static dynamic clampWorkingDate(DateTime deadline,
            int minHour,
            int minMinutes,
            int maxHour,
            int maxMinutes)
        {
            DateTime windowStart = new DateTime(deadline.Year, deadline.Month, deadline.Day, minHour, minMinutes, 0);
            DateTime windowEnd = new DateTime(deadline.Year, deadline.Month, deadline.Day, maxHour, maxMinutes, 0);

            if (deadline < windowStart)
            {
                return new { inWorkingTime = true, deadline = windowStart };
            }
            else if (deadline > windowEnd)
            {
                return new { inWorkingTime = false, deadline = deadline };
            }

            return new { inWorkingTime = true, deadline = deadline };
        }

        public static DateTime LayThoiGianKetThucXuLy(SqlConnection cn, DateTime timeStart, int numberOfHours)
        {
            var holidays = new List<DateTime>();
            // Day-off dates are read only up to ten days after timeStart, so later days are
            // checked with no known days off.
            foreach (DataRow r in SqlStore.init(cn, "p_listDayOffBetween")
                .addParam("@fromDay", timeStart.ToString("yyyy-MM-dd"))
                .addParam("@toDay", timeStart.AddDays(10).ToString("yyyy-MM-dd")).getTable().Rows)
            {
                holidays.Add(new DateTime((int)r["year"], (int)r["month"], (int)r["day"]));
            }

            DateTime deadline = timeStart;

            // Moving forward in whole days keeps the starting time of day.
            while (!HolidayUtils.isWorkingDay(deadline, holidays))
            {
                deadline = deadline.AddDays(1);
            }

            // Clock times become integers such as 10:15 to 1015, so they compare in order against
            // 1130.
            int startTime = int.Parse(deadline.ToString("HHmm"));

            deadline = deadline.AddHours(numberOfHours);
            int endTime = int.Parse(deadline.ToString("HHmm"));

            // Crossing 11:30 adds the 90-minute lunch gap: from 08:00 with 4 hours, 12:00 becomes
            // 13:30, which passes the morning window and fits the afternoon one. From 09:00 with 8
            // hours, 17:00 becomes 18:30, past both windows, so it moves to 07:00 the next day.
            if (startTime < 1130 && endTime > 1130)
            {
                deadline = deadline.AddMinutes(90);
            }

            dynamic condition = clampWorkingDate(deadline, 7, 0, 11, 30);

            if (condition.inWorkingTime)
            {
                // Either unchanged or pulled forward to 07:00 on the same day.
                deadline = condition.deadline;
            }

            // Only a deadline past the morning window is checked against the afternoon window.
            if (!condition.inWorkingTime)
                condition = clampWorkingDate(condition.deadline, 13, 0, 16, 30);
            if (condition.inWorkingTime)
            {
                deadline = condition.deadline;
            }

            // A deadline past both windows moves to 07:00 on the next day, then past any
            // non-working days.
            if (!condition.inWorkingTime)
                deadline = getNextMorningStart(condition.deadline);

            // The deadline may have moved to a new day above, so it is checked again.
            while (!HolidayUtils.isWorkingDay(deadline, holidays))
            {
                deadline = deadline.AddDays(1);
            }

            return deadline;
        }

        /// <summary>
        /// Only the date of t is kept; the result is 07:00 on the day after it.
        /// </summary>
        static private DateTime getNextMorningStart(DateTime t)
        {
            var timeNextDay = t.AddDays(1);
            return new DateTime(timeNextDay.Year, timeNextDay.Month, timeNextDay.Day, 7, 0, 0);
        }


        /// <summary>
        /// A public, writable static field, so changing it changes the deadline for every call that
        /// uses the default.
        /// </summary>
        public static int WORKING_HOURS_PER_DAY = 8;
    }
}
