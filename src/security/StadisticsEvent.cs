using System;
using System.Collections.Generic;

namespace com.renterix.security
{
    /// <summary>
    /// One timed step of a job, with the result messages recorded during it.
    /// </summary>
    public class StadisticsEvent
    {
        public BaseImp.StadisticsEventType Type;
        public DateTime Start;
        public DateTime End;
        public List<string> Results = new List<string>();
    }
}
