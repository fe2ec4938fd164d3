/*
 * Folds the status of one sub-test into a running overall status. Calling it once per sub-test
 * gives the combined result.
 */
using System;

namespace EvraFen.QualityData
{
    public abstract class TestStatusChecker
    {
        /// <summary>
        /// Severity rises from Passed to Incomplete, Warning and Failed, and a milder sub-status
        /// never lowers the overall value. Overall Warning with sub-status Incomplete stays
        /// Warning, and overall Passed with sub-status Failed becomes Failed. Overall Unknown is
        /// never replaced by Failed, Warning or Incomplete.
        /// </summary>
        public static TestStatus GetOverallStatusTestStatus(TestStatus overallStatus, TestStatus subStatus)
        {
            var value = overallStatus; // Default: Nothing to be updated.

            switch (subStatus)
            {
                // An Unknown sub-status overrides any overall value, even Failed.
                case TestStatus.Unknown:
                    value = TestStatus.Unknown;
                    break;

                 case TestStatus.Failed:
                     if (overallStatus == TestStatus.Passed || overallStatus == TestStatus.Warning || overallStatus == TestStatus.Incomplete)
                     {
                         value = TestStatus.Failed;
                     }
                     break;

                case TestStatus.Warning:
                    if (overallStatus == TestStatus.Passed || overallStatus == TestStatus.Incomplete)
                    {
                        value = TestStatus.Warning;
                    }
                    break;

                case TestStatus.Incomplete:
                    if (overallStatus == TestStatus.Passed)
                    {
                        value = TestStatus.Incomplete;
                    }
                    break;

                // These statuses leave the overall value as it is.
                case TestStatus.Info:
                case TestStatus.NominalValueMissing:
                case TestStatus.Passed:
                case TestStatus.Tracking:
                    // Nothing to be updated.
                    break;

                // Any status value not listed above throws NotImplementedException, so a new
                // TestStatus member needs a case here.
                default:
                    throw new NotImplementedException($"Status '{subStatus}' not handled");
            }

            return value;
        }
    }
}
