// Stand-in for the web grid control and its parts (Miberia.Web and
// Miberia.Web.Controls.Interfaces), the base that FlexGrid builds on.
using System;
using System.Collections.Generic;
using System.Data;

namespace Miberia.Web
{
    public delegate void DataGridViewCellEventHandler(object sender, DataGridViewCellEventArgs e);

    public delegate void ScrollEventHandler(object sender, EventArgs e);

    public abstract class DataGridView : Control
    {
        private object dataSource;

        public List<DataGridViewColumn> Columns { get; } = new List<DataGridViewColumn>();

        public DataGridViewCellEventHandler CellEnter { get; set; }

        public bool DataSourceRefresh { get; set; }

        /// <summary>
        /// A DataTable given as data source fills the grid's rows.
        /// </summary>
        public virtual object DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
                var table = value as DataTable;
                if (table != null)
                {
                    LoadRows(table);
                }
            }
        }

        public abstract void LoadRows(DataTable rowsData);

        public abstract void SetCellValue(int column, int row, object value = null);
    }

    public class DataGridViewColumn
    {
        public string Text { get; set; }

        public int Width { get; set; }

        public DataGridViewCellStyle DefaultCellStyle { get; } = new DataGridViewCellStyle();
    }

    public class DataGridViewCellStyle
    {
        public DataGridViewContentAlignment Alignment { get; set; }
    }

    public enum DataGridViewContentAlignment
    {
        NotSet,
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    public class DataGridViewRow
    {
        public DataGridViewRow()
        {
        }

        /// <summary>
        /// A row with one empty cell for each of the grid's columns.
        /// </summary>
        public DataGridViewRow(DataGridView grid)
        {
            for (var i = 0; i < grid.Columns.Count; i++)
            {
                Cells.Add(new DataGridViewCell(-1, i, grid));
            }
        }

        public List<DataGridViewCell> Cells { get; } = new List<DataGridViewCell>();
    }

    public class DataGridViewCell
    {
        public DataGridViewCell(int rowIndex, int columnIndex) : this(rowIndex, columnIndex, null)
        {
        }

        public DataGridViewCell(int rowIndex, int columnIndex, DataGridView grid)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            DataGridView = grid;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }

        public DataGridView DataGridView { get; }

        public object Value { get; set; }
    }

    public class DataGridViewCellEventArgs : EventArgs
    {
        public DataGridViewCellEventArgs(int columnIndex, int rowIndex)
        {
            ColumnIndex = columnIndex;
            RowIndex = rowIndex;
        }

        public int ColumnIndex { get; }

        public int RowIndex { get; }
    }
}

namespace Miberia.Web.Controls.Interfaces
{
    /// <summary>
    /// Marks a control whose content is a grid.
    /// </summary>
    public interface IGridContent
    {
    }

    public interface IDataGridViewRowsCollection<TGrid, TRow>
    {
        int Count { get; }

        TRow this[int index] { get; }
    }
}
