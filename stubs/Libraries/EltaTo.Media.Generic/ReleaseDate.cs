// Stand-in for the EltaTo.Media.Generic library: a release date whose month and day may be unknown (0).
using System;
using System.Text.Json.Serialization;

namespace EltaTo.Media.Generic
{
    public class ReleaseDate
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }

        [JsonConstructor]
        public ReleaseDate(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public ReleaseDate(ReleaseDate other)
            : this(other.Year, other.Month, other.Day)
        {
        }

        /// <summary>
        /// True when the year is set and the date is a real one; month and day 0 mean unknown,
        /// but a day needs a month.
        /// </summary>
        public bool IsValid()
        {
            if (Year < 1 || Year > 9999 || Month < 0 || Month > 12 || Day < 0)
            {
                return false;
            }
            if (Month == 0)
            {
                return Day == 0;
            }
            return Day <= DateTime.DaysInMonth(Year, Month);
        }

        /// <summary>
        /// "1999", "1999-05" or "1999-05-12" as far as known; "" without a year.
        /// </summary>
        public override string ToString()
        {
            if (Year <= 0)
            {
                return "";
            }
            string s = Year.ToString("0000");
            if (Month > 0)
            {
                s += "-" + Month.ToString("00");
                if (Day > 0)
                {
                    s += "-" + Day.ToString("00");
                }
            }
            return s;
        }
    }
}
