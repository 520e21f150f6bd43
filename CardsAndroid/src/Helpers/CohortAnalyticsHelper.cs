/*
 * Builds analytics cohort properties from the current date.
 */
using Android.Content;
using Android.Widget;
using CardsAndroid.Adapters;
using CardsPCL.Constants;
using System;
using System.Collections.Generic;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace CardsAndroid.Helpers
{
    public class CohortAnalyticsHelper
    {
        public static Dictionary<string, string> SetCohort()
        {
            // cohort_day counts the days since 1 January, so 1 January gives 0 and 3 February
            // gives 33. The month and the year are plain numbers.
            return new Dictionary<string, string> {
                { "cohort_day", (DateTime.Now.Subtract(new DateTime(DateTime.Now.Year, 1, 1))).Days.ToString() },
                { "cohort_month", DateTime.Today.Month.ToString() },
                { "cohort_year", DateTime.Today.Year.ToString() }
            };
        }
    }
}
