/*
 * Checks that ConversionHelper.ConvertValue reads numbers with the invariant culture even while
 * the current culture is de-DE. Under de-DE the dot is a group separator, so a culture-bound
 * double.Parse("1.5") would give 15. Text that is not a number must throw FormatException.
 */
using System.Globalization;
using ValdaRen.Helpers;
using Xunit;

namespace ValdaRen.Tests
{
    public class ConversionHelperTests
    {
        [Fact]
        public void ReadsNumbersInvariantlyWhateverTheDeviceCulture()
        {
            var before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, ConversionHelper.ConvertValue<double>("1.5"));
                Assert.Equal(40, ConversionHelper.ConvertValue<int>("40"));
                Assert.Throws<System.FormatException>(() => ConversionHelper.ConvertValue<int>("forty"));
            }
            finally
            {
                // Puts the culture back so that later tests on this thread do not read numbers as
                // de-DE.
                CultureInfo.CurrentCulture = before;
            }
        }
    }
}
