using System;
using System.Collections;
using System.Collections.Generic ;
using Microsoft.VisualBasic ;
using Microsoft.VisualBasic.CompilerServices ;

namespace Miberia.Web.VBUC
{
    public class FlexComparer : IComparer
	{
		private readonly FlexSortSettings settings;
		public FlexComparer(FlexSortSettings sortOrder)
		{
			settings = sortOrder;
		}


		#region Utility Functions
		/// <summary>
		/// Converts two variants to numeric values and returns their relationship as 
		/// -1(x less than y), 0(x equals y) or 1(x greater than y)
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>int</returns>
		private static int CompareNumbers(object x, object y)
		{
			VerifyNumericValue(ref x);
			VerifyNumericValue(ref y);
			double dblX = Conversions.ToDouble(x);
			double dblY = Conversions.ToDouble(y);

			if (dblX < dblY)
			{
				return -1;
			}
			else if (dblX > dblY)
			{
				return 1;
			}
			else
				return 0;
		}
		private static void VerifyNumericValue(ref object value)
		{
			if (value is string strValue)
			{
				if (string.IsNullOrWhiteSpace(strValue) || !Information.IsNumeric(strValue))
				{
					// A blank string, or text that is not a number, counts as -1, so with ordinary
					// non-negative values these sort first ascending; "  " vs "5" compares as -1 vs 5.
					value = -1;
				}
			}
		}

		/// <summary>
		/// Create an appropriate comparison for two variant values that aren't strings
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>int</returns>
		private static int CompareGeneric(object x, object y)
		{
			// Both values must be numeric to compare by number; otherwise "10" and "9" compare as
			// text, putting "10" first.
			if (Information.IsNumeric(x) && Information.IsNumeric(y))
			{
				return CompareNumbers(x, y);
			}
			else
			{
				return string.Compare(x.ToString(), y.ToString());
			}
		}
        private int CompareDates(object x, object y)
        {
            double dx = VerifyDateValue(x);
            double dy = VerifyDateValue(y);
            if (dx > dy)
            {
                return 1;
            }
            else if (dx < dy)
            {
                return -1;
            }
            return 0;
        }
        private static double VerifyDateValue(object date)
        {
            string dateStr = null;
            // double.MinValue is the result for null, non-string, blank or unparseable input, so
            // all of these sort as the earliest date and tie with each other.
            double dbl = double.MinValue;
            try
            {
                // Only strings are parsed; a DateTime cell also falls through to double.MinValue.
                if (date != null && (dateStr = date as string) != null && !string.IsNullOrWhiteSpace(dateStr))
                {
                    // ToOADate turns the date into a double so dates compare numerically, with the
                    // time of day as the fraction.
                    dbl = Convert.ToDateTime(dateStr).ToOADate();
                }
            }
            catch { }

            return dbl;
        }
		#endregion



		#region IComparer Interface Implementation	
		public int Compare(object x, object y)
		{
			switch (settings)
			{
				case FlexSortSettings.SortGenericAscending:
					return CompareGeneric(x, y);
				case FlexSortSettings.SortGenericDescending:
					return CompareGeneric(x, y) * -1;
				case FlexSortSettings.SortNumericAscending:
					return CompareNumbers(x, y);
				case FlexSortSettings.SortNumericDescending:
					return CompareNumbers(x, y) * -1;
				case FlexSortSettings.SortStringNoCaseAscending:
					return string.Compare(x.ToString(), y.ToString(), true);
				case FlexSortSettings.SortStringNoCaseDescending:
					return string.Compare(x.ToString(), y.ToString(), true) * -1;
                case FlexSortSettings.SortDateAscending:
                    return CompareDates(x, y);
                case FlexSortSettings.SortDateDescending:
                    return CompareDates(x, y) * -1;
                default:
					// Unknown settings report every pair as equal, leaving order to the sort
					// algorithm.
					return 0;
			}
		}
		#endregion

		/// <summary>
		/// Lets a FlexSortSettings value be passed wherever a FlexComparer is expected.
		/// </summary>
		public static implicit operator FlexComparer(FlexSortSettings settings)
		{
			return new FlexComparer(settings);
		}
	}
}
