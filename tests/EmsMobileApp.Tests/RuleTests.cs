/*
 * Checks that the IsError flag of a monitor-info answer, read through BooleanJsonConverter,
 * accepts yes/no strings in any case and padding as well as numbers and JSON booleans.
 */
using EmsMobileApp.Converters;
using EmsMobileApp.Model;
using Newtonsoft.Json;
using Xunit;

namespace EmsMobileApp.Tests
{
    /// <summary>
    /// Rules the jobs rest on that the server stand-in never sends.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Wraps the raw JSON value as the only IsError member, so each case tests just how the
        /// converter reads that one value.
        /// </summary>
        static bool IsError(string json) =>
            JsonConvert.DeserializeObject<MonitorInfo.MonitorInfoResponse>("{\"IsError\":" + json + "}", new BooleanJsonConverter()).IsError;

        [Fact]
        public void MonitorInfoAnswers_TakeYesNoBooleans_InAnyCaseAndSpacing()
        {
            Assert.True(IsError("\" Yes \""));
            Assert.True(IsError("\"y\""));
            Assert.True(IsError("1"));
            Assert.False(IsError("\"N\""));
            Assert.False(IsError("\"no\""));
            Assert.False(IsError("false"));
        }
    }
}
