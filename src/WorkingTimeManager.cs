/*
 * Plain holders for a From and To time range and for a day's Morning and Afternoon ranges.
 */
using System;


namespace HotlineCore
{
    public class WorkingTime
    {
        public DateTime From, To;
    }
    public class DayWorkingTimes
    {
        public WorkingTime Morning, Afternoon;
    }
}
