/*
 * A grid row keeps its cell texts and its optional back and fore colors per cell in three parallel
 * arrays, and Resize keeps all three at the grid's column count.
 */
using System;
using System.Drawing;

namespace Miberia.Web.VBUC
{
    public class FlexGridRow : DataGridViewRow
    {
        public string[] RowContent { get; set; }

        public Color?[] CellsBackColor { get; set; }

        public Color?[] CellsForeColor { get; set; }

        /// <summary>
        /// The leading values are kept and new cells are empty strings; the color arrays take the
        /// same size.
        /// </summary>
        public void Resize(int columnsCount)
        {
            var content = RowContent;
            var oldLength = content?.Length ?? 0;
            // Array.Resize creates the array when it is null and cuts it when shrinking, so only
            // the cells past the old length get empty strings: growing from 2 to 4 fills indexes 2
            // and 3.
            Array.Resize(ref content, columnsCount);
            for (var i = oldLength; i < columnsCount; i++)
            {
                content[i] = string.Empty;
            }
            RowContent = content;

            var backColors = CellsBackColor;
            Array.Resize(ref backColors, columnsCount);
            CellsBackColor = backColors;

            var foreColors = CellsForeColor;
            Array.Resize(ref foreColors, columnsCount);
            CellsForeColor = foreColors;
        }

        public void SetColumnValue(int column, string value)
        {
            // Resize must have run first, and column must be below the row's column count, or the
            // array access throws.
            RowContent[column] = value;
        }
    }
}
