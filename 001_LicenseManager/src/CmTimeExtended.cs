using System;
using CodeMeter;

namespace LicenseManager
{
    /// <summary>
    /// Overwriting base class to provide some more methods e.g. convert to datetime
    /// and comparing one with another etc.
    /// </summary>
    public class CmTimeExtended : CmTime
    {
        public CmTimeExtended() : base()
        {
            // Every constructor sets the stored seconds explicitly so GetTime and comparisons see
            // a consistent value.
            SetTime(0);
        }

        public CmTimeExtended(UInt32 time) : base(time)
        {
            SetTime(time);
        }

        public CmTimeExtended(CmTime cmTime) : base(cmTime)
        {
            SetTime(cmTime.GetTime());
        }

        public CmTimeExtended(DateTime dateTime)
            : base()
        {
            // Fields are filled from UTC, so a local DateTime is shifted before being split into
            // components.
            dateTime = dateTime.ToUniversalTime();
            Year = (ushort)dateTime.Year;
            Month = (ushort)dateTime.Month;
            Day = (ushort)dateTime.Day;
            Hours = (ushort)dateTime.Hour;
            Minutes = (ushort)dateTime.Minute;
            Seconds = (ushort)dateTime.Second;
            // just to catch until here all fields are evaluated by a first UpdateTime
            SecondsSince01_01_2000 = GetTime();

        }

        public DateTime ToDateTime()
        {
            return this.GetDateTime();
        }

        public int CompareTo(CmTimeExtended compareTime)
        {
            // A null argument always sorts after this instance.
            if (compareTime == null)
            {
                return -1;
            }

            if (this.GetTime() == compareTime.GetTime())
            {
                return 0;
            }
            else if (this.GetTime() < compareTime.GetTime())
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
    
}
