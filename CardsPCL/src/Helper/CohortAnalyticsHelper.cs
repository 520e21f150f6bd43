/*
 * Returns cohort tags from the local date: zero-based day of year (1 February gives 31), month and
 * year, all as strings.
 */
using System;
using System.Collections.Generic;

namespace CardsPCL.Helper
{
    public class CohortAnalyticsHelper
    {
        public static Dictionary<string, string> SetCohort()
        {
            return new Dictionary<string, string>
            {
                { "cohort_day", (DateTime.Now - new DateTime(DateTime.Now.Year, 1, 1)).Days.ToString() },
                { "cohort_month", DateTime.Today.Month.ToString() },
                { "cohort_year", DateTime.Today.Year.ToString() }
            };
        }
    }
}
