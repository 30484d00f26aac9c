/*
 * Checks how FlexComparer orders cell text under each FlexSortSettings value, both through
 * Array.Sort and by the sign of single comparisons.
 */
using System;
using Miberia.Web.VBUC;
using Xunit;

namespace Miberia.Web.BundleVBUC.Tests
{
    public class FlexComparerTests
    {
        [Fact]
        public void GenericOrderPutsNumbersByValueAndTextAfter()
        {
            var values = new object[] { "b", "10", "9", "a" };

            // Generic order compares numeric strings by value, so 9 precedes 10, and puts text
            // such as a and b after every number.
            Array.Sort(values, new FlexComparer(FlexSortSettings.SortGenericAscending));

            Assert.Equal(new object[] { "9", "10", "a", "b" }, values);
        }

        [Theory]
        [InlineData(FlexSortSettings.SortGenericAscending, "10", "9", 1)]
        [InlineData(FlexSortSettings.SortGenericAscending, "10", "9a", -1)]
        [InlineData(FlexSortSettings.SortGenericDescending, "10", "9", -1)]
        [InlineData(FlexSortSettings.SortNumericAscending, "  ", "5", -1)]
        [InlineData(FlexSortSettings.SortNumericAscending, "", "-2", 1)]
        [InlineData(FlexSortSettings.SortNumericAscending, "n/a", "5", -1)]
        [InlineData(FlexSortSettings.SortNumericDescending, "1", "2", 1)]
        [InlineData(FlexSortSettings.SortStringNoCaseAscending, "abc", "ABC", 0)]
        [InlineData(FlexSortSettings.SortStringNoCaseDescending, "a", "B", 1)]
        [InlineData(FlexSortSettings.SortDateAscending, "2020-01-02", "2020-01-01 23:00", 1)]
        [InlineData(FlexSortSettings.SortDateAscending, "not a date", "", 0)]
        [InlineData(FlexSortSettings.SortDateAscending, "not a date", "1900-01-01", -1)]
        [InlineData(FlexSortSettings.SortDateDescending, "2020-01-02", "2020-01-01", -1)]
        [InlineData((FlexSortSettings)0, "a", "b", 0)]
        public void CompareFollowsTheSettings(FlexSortSettings settings, string x, string y, int expectedSign)
        {
            // The settings value converts implicitly to a comparer. Per the rows above, in numeric
            // mode blank text sorts below 5 yet above -2, and n/a sorts below 5. Unparsable dates
            // tie with each other and sort before any valid date, and a settings value of 0
            // reports the pair as equal.
            FlexComparer comparer = settings;

            Assert.Equal(expectedSign, Math.Sign(comparer.Compare(x, y)));
        }
    }
}
