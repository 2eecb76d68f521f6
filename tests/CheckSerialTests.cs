using System;
using CheckThis;
using Xunit;

namespace CheckThis.Tests
{
    public class CheckSerialTests
    {
        /// <summary>
        /// A short serial, a check part that does not match and a non-digit are all refused
        /// </summary>
        [Fact]
        public void IsNumberValidRefusesShortMismatchedAndMalformedSerials()
        {
            Assert.False(CheckSerial.IsNumberValid("TRL032078"));
            Assert.False(CheckSerial.IsNumberValid("TRL032078000000000000"));
            Assert.False(CheckSerial.IsNumberValid("TRL03207800000000000X"));
        }

        /// <summary>
        /// The date part is two three-digit bytes, low then high: 32 + 78 * 256 = 20000 days
        /// </summary>
        [Fact]
        public void GetNumberOfDaysOldReadsTheDatePart()
        {
            Assert.Equal(800, CheckSerial.GetNumberOfDaysOld("TRL032078000000000000", new DateTime(2026, 12, 13)));
        }

        /// <summary>
        /// The self-check converts a code and looks it up without throwing
        /// </summary>
        [Fact]
        public void TestRunsWithoutThrowing()
        {
            CheckSerial.Test();
        }
    }
}
