/*
 * Holds the record of one test (application, Office version, time limit, start and submit times,
 * guide texts and nested check outcomes) and turns the Excel flag plus version number into a
 * display name.
 */
using System;
using System.Collections.Generic;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// एक पूरे Test का विवरण — Word/Excel, Office version, समय-सीमा,
    /// शुरू/जमा करने का समय, और हर प्रश्न के checks के परिणाम।
    /// </summary>
    internal sealed class ResultDetails
    {
        public bool IsExcel;
        public int OfficeVersion;
        public int LimitMinutes;

        public string OfficeName
        {
            get
            {
                string app = IsExcel ? "MS Excel" : "MS Word";
                // Example: IsExcel true with version 14 gives "MS Excel 2010", version 13 gives
                // "MS Excel (version 13)", and 0 or less gives just "MS Excel".
                switch (OfficeVersion)
                {
                    case 12:
                        return app + " 2007";
                    case 14:
                        return app + " 2010";
                    case 15:
                        return app + " 2013";
                    case 16:
                        return app + " 2016 / 2019 / 2021 / 365";
                    default:
                        if (OfficeVersion <= 0)
                            return app;
                        return app + " (version " + OfficeVersion.ToString() + ")";
                }
            }
        }

        /// <summary>
        /// StartedAt stays at MinValue until set, while SubmittedAt takes the clock time at the
        /// moment the object is built.
        /// </summary>
        public DateTime StartedAt = DateTime.MinValue;
        public DateTime SubmittedAt = DateTime.Now;
        public List<string> Guides = new List<string>();
        public List<List<CheckOutcome>> Outcomes = new List<List<CheckOutcome>>();
    }
}
