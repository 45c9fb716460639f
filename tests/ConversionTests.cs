/*
 * Checks AutoPrintConversion.Convert, which turns one line of device text into a RESULT and fills
 * ObjectList with typed fields. The lines cover a bracketed header, bad or missing headers, a line
 * with no header, and a short comma-separated live line. One converter serves each test, so every
 * assert reads the list left by the call just before it. The assembly attribute below turns off
 * parallel runs for every test class in the project, which the tests that change the current
 * directory or culture rely on.
 */
using System;
using Velnotix.AutoPrintConversion;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ConversionTests
    {
        private readonly AutoPrintConversion conversion = new AutoPrintConversion();

        [Fact]
        public void HeadedLineGivesFieldsInOrder()
        {
            var result = conversion.Convert("[007B] 2020-01-01 10:00:00 52.5Nm 12.3 CW 1.5 60 40 20 10");

            Assert.Equal(AutoPrintConversion.RESULT.OK, result);
            var fields = conversion.ObjectList;
            Assert.Equal("[007B]", fields[0]);
            // The date field is expected as a DateTime at midnight, and the time field as a
            // DateTime whose TimeOfDay carries the time.
            Assert.Equal(new DateTime(2020, 1, 1), fields[1]);
            Assert.Equal(new TimeSpan(10, 0, 0), ((DateTime)fields[2]).TimeOfDay);
            Assert.Equal("52.5Nm", fields[3]);
            // GetRange(4, 7) takes the seven fields after the torque text; numbers come back boxed
            // as float, so the expected values must be float literals for Equals to match.
            Assert.Equal(new object[] { 12.3f, "CW", 1.5f, 60f, 40f, 20f, 10f }, fields.GetRange(4, 7));
        }

        [Fact]
        public void MissingOrBadHeadersAreRejected()
        {
            Assert.Equal(AutoPrintConversion.RESULT.AUTO_PRINT_MISSING, conversion.Convert("   "));
            Assert.Equal(AutoPrintConversion.RESULT.AUTO_PRINT_FORMAT_INVALID, conversion.Convert("[007B 2020-01-01 10:00:00 52.5Nm"));
            Assert.Equal(AutoPrintConversion.RESULT.AUTO_PRINT_FORMAT_INVALID, conversion.Convert("[00ZZ] 2020-01-01 10:00:00 52.5Nm"));
            // After the rejected line the list is expected to be empty, so no fields from an
            // earlier call remain.
            Assert.Empty(conversion.ObjectList);
        }

        [Fact]
        public void LineWithoutHeaderGetsDefaultHeader()
        {
            Assert.Equal(AutoPrintConversion.RESULT.OK, conversion.Convert("2020-01-01 10:00:00 52.5Nm 12.3 CW 1.5"));
            Assert.Equal("[007B]", conversion.ObjectList[0]);
            Assert.Equal(12.3f, conversion.ObjectList[4]);

            // Text where the secondary value would stand switches on the reading status bit.
            Assert.Equal(AutoPrintConversion.RESULT.OK, conversion.Convert("2020-01-01 10:00:00 52.5Nm OK 12.3 CW"));
            Assert.Equal("[007F]", conversion.ObjectList[0]);
            Assert.Equal("OK", conversion.ObjectList[4]);
        }

        [Fact]
        public void ShortLiveLineIsSplitOnCommas()
        {
            Assert.Equal(AutoPrintConversion.RESULT.OK, conversion.Convert("1,52.5,Nm,12.3"));
            // The first field stays text even though it is digits, while 52.5 and 12.3 come back
            // as floats.
            Assert.Equal(new object[] { "1", 52.5f, "Nm", 12.3f }, conversion.ObjectList);
        }
    }
}
