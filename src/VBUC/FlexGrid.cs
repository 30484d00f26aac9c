using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Miberia.Web.Controls.Interfaces;
using Miberia.WebMap.Common.Attributes;
namespace Miberia.Web.VBUC
{
  /// <summary>
  /// Grid state lives in the intercepted properties near the end of the class.
  /// _Miberia_ControlFlag, IsNew, RefCount, CellEnter and DataSourceRefresh are not declared here
  /// and come from the base class.
  /// </summary>
  [Observable()]
  public class FlexGrid : DataGridView, IGridContent
  {
    /// <summary>
    /// Grid row count with the fixed rows included; after a sync, Items holds this value minus
    /// FixedRows.
    /// </summary>
    private int rowsCountInternal;
    /// <summary>
    /// Backing store for GridItems_, filled lazily from reference slot 0; code here reads it only
    /// through GridItems_.
    /// </summary>
    private FlexGridRowCollection gridItems;
    private int version;
    private int fixedColumns;
    private int currentRowIndexInternal;
    private int colSelInternal;
    private int rowSelInternal;
    private int currentColumnIndexInternal;
    private int fixedRowsCount;
    private DataGridViewCellEventHandler cellLeave;
    private string cellPicture;
    private int colCount;
    /// <summary>
    /// One int per column. AdjustColumnData resizes it whenever ColumnsCount changes and keeps the
    /// leading values.
    /// </summary>
    private int[] colData;
    /// <summary>
    /// Four ints: CellLeft at 0, CellTop at 1, CellWidth at 2, CellHeight at 3.
    /// </summary>
    private int[] gridCellCoordinates;
    private bool needsRefresh;
    private bool needsRefreshColumns;
    private object rowHeadersTag;
    private long rowHeightMin;
    private ScrollEventHandler scroll;
    private bool wordWrap;
    private System.EventHandler enterCell;
    /// <summary>
    /// One bit per intercepted property marks it as changed. _Miberia_GetChanges and
    /// _Miberia_HasChanges read these bits, and _Miberia_CleanChanges zeroes them.
    /// </summary>
    private uint _Miberia_DirtyFlag_0;
    /// <summary>
    /// One bit per reference-typed property marks its value as already fetched from
    /// _Miberia_References, so its getter asks the Instrumentation service once until the bits are
    /// cleared.
    /// </summary>
    private uint _Miberia_LoadedFlag_0;

    /// <summary>
    /// Setting a new count also moves data between the titles and Items; assigning the current
    /// value does nothing.
    /// </summary>
    public int FixedRows
    {
      get
      {
        return FixedRowsCount;
      }
      set
      {
        if (FixedRowsCount != value)
        {
          // The count is stored first because the syncs and trims below read FixedRows and must
          // size Items by the new value.
          FixedRowsCount = value;
          // Going to zero pushes every data row down one place through ShiftRowsDown,
          // and the column titles become the first row. Any other value promotes Items[0] to the
          // column titles.
          if (FixedRowsCount == 0)
          {
            RemoveColumnDefinitions();
          }
          else
          {
            // Promoting the first row changes the data. The first item's text becomes the titles,
            // the later rows shift up one place, and the row at RowsCount - 1 is blanked and then
            // trimmed, so Items keeps RowsCount - FixedRows rows.
            TakeFirstRowAsHeaders();
          }
          // Either branch can rewrite the titles, so the columns are flagged for refresh.
          this.NeedsRefreshColumns = true;
        }
      }
    }

    /// <summary>
    /// Counts data columns, held in ColCount_. A change resizes each row, then brings Columns and
    /// ColData to the new count.
    /// </summary>
    public int ColumnsCount
    {
      get
      {
        return ColCount_;
      }
      set
      {
        if (ColCount_ != value)
        {
          ColCount_ = value;
          for (var i = 0; i < Items.Count; i++)
          {
            FlexGridRow item = Items[i];
            item.Resize(ColCount_);
          }
          // A count of zero leaves Columns as it is, because SyncColumnDefinitions removes columns
          // only down to a positive count; ColData still becomes empty.
          SyncColumnDefinitions();
          AdjustColumnData();
          this.NeedsRefreshColumns = true;
        }
      }
    }

    /// <summary>
    /// Pass-through to RowSelInternal; CurrentRowIndex also writes it on each change.
    /// </summary>
    public int RowSel
    {
      get
      {
        return RowSelInternal;
      }
      set
      {
        this.RowSelInternal = value;
      }
    }

    /// <summary>
    /// Pass-through to ColSelInternal; CurrentColumnIndex also writes it on each change.
    /// </summary>
    public int ColSel
    {
      get
      {
        return ColSelInternal;
      }
      set
      {
        this.ColSelInternal = value;
      }
    }

    /// <summary>
    /// Indexer over the columns' default cell alignment. It holds only the grid and reads or writes
    /// grid.Columns[colIndex].DefaultCellStyle on each access.
    /// </summary>
    public class DataGridViewContentAligmentCollection
    {
      private readonly FlexGrid grid;

      internal DataGridViewContentAligmentCollection(FlexGrid grid)
      {
        this.grid = grid;
      }

      public DataGridViewContentAlignment this [int colIndex]
      {
        get
        {
          return grid.Columns[colIndex].DefaultCellStyle.Alignment;
        }
        set
        {
          grid.Columns[colIndex].DefaultCellStyle.Alignment = value;
        }
      }
    }

    /// <summary>
    /// Returns a new wrapper on each read; since each wrapper stores only the grid, all of them see
    /// the same alignments.
    /// </summary>
    public DataGridViewContentAligmentCollection ColAlignment
    {
      get
      {
        return new DataGridViewContentAligmentCollection(this);
      }
    }

    /// <summary>
    /// The same Items collection seen through the row-collection interface, so changes made through
    /// Rows land in Items.
    /// </summary>
    public IDataGridViewRowsCollection<FlexGrid, FlexGridRow> Rows
    {
      get
      {
        return Items;
      }
    }

    private DataGridViewContentAlignment[] ColAlignment_ { get; set; }

    /// <summary>
    /// Counts grid rows with the fixed rows included. The setter stores the count first, because
    /// RemoveRowValues reads RowsCount during the sync, and then adds or trims Items to the count
    /// minus FixedRows; with FixedRows 1, setting 5 leaves four items.
    /// </summary>
    public int RowsCount
    {
      get
      {
        return RowsCountInternal;
      }
      set
      {
        this.RowsCountInternal = value;
        SyncRowsWithRowCount(value);
      }
    }

    /// <summary>
    /// A change also moves ColSel and raises CellEnter; assigning the current value raises nothing.
    /// </summary>
    public int CurrentColumnIndex
    {
      get
      {
        return CurrentColumnIndexInternal;
      }
      set
      {
        if (CurrentColumnIndexInternal != value)
        {
          CurrentColumnIndexInternal = value;
          ColSel = value;
          OnCellEnter();
        }
      }
    }

    /// <summary>
    /// A grid row index with the fixed rows included. A change also moves RowSel and raises
    /// CellEnter, and readers such as CurrentCell subtract FixedRowsCount to reach Items.
    /// </summary>
    public int CurrentRowIndex
    {
      get
      {
        return CurrentRowIndexInternal;
      }
      set
      {
        if (value != CurrentRowIndexInternal)
        {
          CurrentRowIndexInternal = value;
          RowSel = value;
          OnCellEnter();
        }
      }
    }
    /// <summary>
    /// With one fixed row and a row count of one, a new grid has the title row and no items.
    /// </summary>
    private const int DEFAULT_FIXED_ROWS = 1;
    private const int DEFAULT_FIXED_ROWS_COUNT = 1;

    /// <summary>
    /// Returns null when the current row is a fixed row or out of range. Otherwise it returns a new
    /// cell that carries the grid coordinates and the text from Items; with FixedRows 1 and
    /// CurrentRowIndex 3, the text comes from Items[2] at column CurrentColumnIndex.
    /// </summary>
    public new DataGridViewCell CurrentCell
    {
      get
      {
        var rowIndex = this.CurrentRowIndex - FixedRowsCount;
        DataGridViewCell result = null;
        if (RowIsInRange(rowIndex) && ColumnIsInRange(this.CurrentColumnIndex))
        {
          // A null row gives a cell whose Value is null.
          var cell = Items[rowIndex]?.RowContent[this.CurrentColumnIndex];
          result = new DataGridViewCell(this.CurrentRowIndex, this.CurrentColumnIndex)
          {
            Value = cell
          };
        }
        return result;
      }
    }

    /// <summary>
    /// Uses the same offset as CurrentCell and returns null for a fixed or out-of-range row.
    /// </summary>
    public new DataGridViewRow CurrentRow
    {
      get
      {
        var rowIndex = this.CurrentRowIndex - FixedRowsCount;
        return GetItemRowAsDataGridViewRow(rowIndex);
      }
    }

    /// <summary>
    /// Copies each string of Items[rowIndex] into the cell of the same index in a new
    /// DataGridViewRow built for this grid. Returns null when the index fails RowIsInRange.
    /// </summary>
    private DataGridViewRow GetItemRowAsDataGridViewRow(int rowIndex)
    {
      DataGridViewRow currentRow = null;
      if (RowIsInRange(rowIndex))
      {
        currentRow = new DataGridViewRow(this);
        for (int i = 0; i < Items[rowIndex].RowContent.Length; i++)
        {
          currentRow.Cells[i].Value = Items[rowIndex].RowContent[i];
        }
      }
      return currentRow;
    }

    /// <summary>
    /// True for 0 to RowsCount - 1.
    /// </summary>
    private bool RowIsInRange(int rowIndex)
    {
      return -1 < rowIndex && rowIndex < this.RowsCount;
    }

    /// <summary>
    /// True for 0 to ColumnsCount - 1.
    /// </summary>
    private bool ColumnIsInRange(int columnIndex)
    {
      return -1 < columnIndex && columnIndex < this.ColumnsCount;
    }

    /// <summary>
    /// All setup is done by the parameterless constructor.
    /// </summary>
    public FlexGrid(IContainer components)
      : this()
    {
    }

    public FlexGrid()
    {
      // The coordinate array is created first; without it the Cell position properties read 0 and
      // drop writes.
      GridCellCoordinates = new int[4];
      // -1 means no current row and no selection; the current column starts at 0.
      RowSelInternal = -1;
      ColSelInternal = -1;
      CurrentRowIndexInternal = -1;
      CurrentColumnIndexInternal = 0;
      // FixedRows is set before RowsCount. Items is empty, so the header promotion does nothing,
      // and RowsCount 1 then equals 0 items plus 1 fixed row, so the sync adds no rows.
      FixedRows = DEFAULT_FIXED_ROWS;
      RowsCount = DEFAULT_FIXED_ROWS_COUNT;
      RowHeightMin = 0L;
    }

    /// <summary>
    /// Back color of the current cell, kept per row in CellsBackColor; those arrays are created
    /// when DataSource is set.
    /// </summary>
    public Color CellBackColor
    {
      get
      {
        FlexGridRow item = null;
        Color? value = null;
        // CurrentRowIndex is turned into an Items index by subtracting the fixed rows, as in
        // CurrentCell. Any row without a color array, or past its length, reads as Transparent.
        var rowIndex = CurrentRowIndex - FixedRowsCount;
        // item is assigned inside the condition, so the array checks and the read below all use
        // the same row.
        var itemValid = rowIndex >= 0 && rowIndex < Items.Count && (item = Items[rowIndex]) != null && item.CellsBackColor != null && CurrentColumnIndex < item.CellsBackColor.Length;
        if (itemValid)
          value = item.CellsBackColor[CurrentColumnIndex];
        return value != null ? value.Value : Color.Transparent;
      }
      set
      {
        // The write is dropped when the row is outside Items, when the row has no back-color
        // array, or when the column is past the array's end.
        var rowIndex = CurrentRowIndex - FixedRowsCount;
        if (rowIndex >= 0 && rowIndex < Items.Count)
        {
          var currentItem = Items[rowIndex];
          if (currentItem.CellsBackColor != null && CurrentColumnIndex < currentItem.CellsBackColor.Length)
          {
            currentItem.CellsBackColor[CurrentColumnIndex] = value;
          }
        }
      }
    }

    public Color[,] CellColors { get; set; }

    /// <summary>
    /// Fore color of the current cell, kept per row in CellsForeColor.
    /// </summary>
    public Color CellForeColor
    {
      get
      {
        // Only negative indexes are caught here. A missing CellsForeColor array or an index past
        // the end throws. The fixed rows are subtracted as in CurrentCell.
        var rowIndex = CurrentRowIndex - FixedRowsCount;
        Color result;
        if (rowIndex < 0 || CurrentColumnIndex < 0)
        {
          result = Color.Transparent;
        }
        else
        {
          var cellValue = Items[rowIndex].CellsForeColor[CurrentColumnIndex];
          if (cellValue != null)
          {
            result = cellValue.Value;
          }
          else
          {
            result = Color.Transparent;
          }
        }
        return result;
      }
      set
      {
        // Uses the same offset and the same negative-only check as the getter, so the row and its
        // CellsForeColor array must exist and be long enough.
        var rowIndex = CurrentRowIndex - FixedRowsCount;
        if (rowIndex >= 0 && CurrentColumnIndex >= 0)
        {
          Items[rowIndex].CellsForeColor[CurrentColumnIndex] = value;
        }
      }
    }

    /// <summary>
    /// Slot 3 of GridCellCoordinates; reads 0 when the array is missing or shorter.
    /// </summary>
    public int CellHeight
    {
      get
      {
        return GetGridCellCoordinatesValue(3);
      }
      set
      {
        SetGridCellCoordinatesValue(value, 3);
      }
    }

    /// <summary>
    /// Slot 0 of GridCellCoordinates.
    /// </summary>
    public int CellLeft
    {
      get
      {
        return GetGridCellCoordinatesValue(0);
      }
      set
      {
        SetGridCellCoordinatesValue(value, 0);
      }
    }

    /// <summary>
    /// Slot 1 of GridCellCoordinates.
    /// </summary>
    public int CellTop
    {
      get
      {
        return GetGridCellCoordinatesValue(1);
      }
      set
      {
        SetGridCellCoordinatesValue(value, 1);
      }
    }

    /// <summary>
    /// Slot 2 of GridCellCoordinates.
    /// </summary>
    public int CellWidth
    {
      get
      {
        return GetGridCellCoordinatesValue(2);
      }
      set
      {
        SetGridCellCoordinatesValue(value, 2);
      }
    }

    /// <summary>
    /// Setting a source gives each current row new empty color arrays sized to Columns, which
    /// replaces any colors set before.
    /// </summary>
    public override object DataSource
    {
      get
      {
        return base.DataSource;
      }
      set
      {
        base.DataSource = value;
        InitializeCellsColorsProperties();
      }
    }

    /// <summary>
    /// The first read that finds no collection creates an empty one and stores it through
    /// GridItems_, whose setter passes it to SetObservable in reference slot 0.
    /// </summary>
    public FlexGridRowCollection GridItems
    {
      get
      {
        if (GridItems_ == null)
        {
          GridItems_ = new FlexGridRowCollection();
        }
        return GridItems_;
      }
    }

    /// <summary>
    /// Alias for GridItems, so reading Items also creates the collection on first use.
    /// </summary>
    public FlexGridRowCollection Items
    {
      get
      {
        return GridItems;
      }
    }

    /// <summary>
    /// Takes grid coordinates with the fixed rows included. Reads go through GetCellValue. Writes
    /// store the cell's Value as text through SetTextMatrix, so the assigned cell and its Value
    /// must not be null.
    /// </summary>
    public new DataGridViewCell this [int rowIndex, int columnIndex]
    {
      get
      {
        return GetCellValue(rowIndex, columnIndex);
      }
      set
      {
        SetTextMatrix(rowIndex, columnIndex, value.Value.ToString());
      }
    }

    /// <summary>
    /// Copies each row's text from the row after it, for rows 0 to RowsCount - 2, and leaves the
    /// last of those rows as it was. The loop bound is RowsCount, which counts the fixed rows, so
    /// Items must hold at least RowsCount rows; with rows A,B,C and RowsCount 3, the rows become
    /// B,C,C.
    /// </summary>
    public void AddCellValue()
    {
      for (var i = 0; i < RowsCount; i++)
      {
        if ((i + 1) < RowsCount)
        {
          for (var j = 0; j < ColCount_; j++)
          {
            Items[i].SetColumnValue(j, this.Items[i + 1].RowContent[j]);
          }
        }
      }
    }

    /// <summary>
    /// Splits the text on tabs and grows RowsCount by one, so the sync appends one item. It then
    /// writes at most ColumnsCount values into the new last grid row and drops any extra values.
    /// With FixedRows 1 and RowsCount 3, the count becomes 4 and the text lands in grid row 3,
    /// which is Items[2].
    /// </summary>
    public void AddItem(string data)
    {
      var columnValues = data.Split('\t');

      this.RowsCount += 1;
      var rowIndex = this.RowsCount - 1;
      for (var j = 0; j < columnValues.Length && j < ColumnsCount; j++)
      {
        SetCellValue(j, rowIndex, columnValues[j]);
      }
    }

    /// <summary>
    /// position is an Items index with no fixed-row offset. RowsCountInternal is set without the
    /// sync, so afterwards it equals Items.Count plus the fixed rows.
    /// </summary>
    public void AddItem(string lineToAdd, int position)
    {
      var values = lineToAdd.Split('\t');
      var item = new FlexGridRow();
      // The new row is sized to ColCount_ before it is filled, and the loop stops at the smaller
      // of the column count and the value count.
      item.Resize(ColCount_);
      for (var i = 0; i < ColCount_ && i < values.Length; i++)
      {
        item.SetColumnValue(i, values[i]);
      }
      Items.Insert(position, item);
      RowsCountInternal = this.Items.Count + FixedRows;
      // Row text changed, so the rows are flagged for refresh.
      this.NeedsRefresh = true;
    }

    /// <summary>
    /// Appends elementsCount new rows, each resized to ColCount_. RowsCount is left alone, so
    /// callers keep it in step. Zero or a negative count adds nothing.
    /// </summary>
    public void AddNewRow(int elementsCount)
    {
      for (var i = 0; i < elementsCount; i++)
      {
        var newItem = new FlexGridRow();
        newItem.Resize(ColCount_);
        Items.Add(newItem);
      }
    }

    /// <summary>
    /// Walks grid rows 0 to RowsCount - 1, so with one fixed row, row 0 writes the titles. Row 0
    /// gets a single space and every other cell an empty string. An empty Items skips all of this,
    /// so a grid with no data rows keeps its titles.
    /// </summary>
    public void Clear()
    {
      if (Items.Count > 0)
      {
        var rowCount = this.RowsCount;
        var columnCount = this.ColumnsCount;
        for (var i = 0; i < rowCount; i++)
        {
          for (var j = 0; j < columnCount; j++)
          {
            var cells = i == 0 ? " " : string.Empty;
            SetTextMatrix(i, j, cells);
          }
        }
      }
    }

    /// <summary>
    /// Writes the Internal properties directly, so RowSel, ColSel and CellEnter are left untouched,
    /// and the position goes to 0,0 rather than -1.
    /// </summary>
    public void ClearSelection()
    {
      this.CurrentColumnIndexInternal = 0;
      this.CurrentRowIndexInternal = 0;
    }

    /// <summary>
    /// Sets each column title to null; SyncRowsWithRowCount calls this when the row count drops
    /// below FixedRows.
    /// </summary>
    public void ColumnDefinition()
    {
      for (var i = 0; i < Columns.Count; i++)
      {
        var column = Columns[i];
        column.Text = null;
      }
    }

    /// <summary>
    /// Appends columnCount columns with null titles.
    /// </summary>
    public void ColumnToAdd(int columnCount)
    {
      for (var i = 0; i < columnCount; i++)
      {
        var column = new DataGridViewColumn();
        Columns.Add(column);
        column.Text = null;
      }
    }

    /// <summary>
    /// Removes columns from the end, so the leading columns keep their titles.
    /// </summary>
    public void ColumnToRemove(int columnCount)
    {
      for (var i = 0; i < columnCount; i++)
      {
        Columns.RemoveAt(Columns.Count - 1);
      }
    }

    /// <summary>
    /// Reads by grid coordinates. With fixed rows, row 0 reads the column title and a row r above 0
    /// reads Items[r - FixedRows]; with no fixed rows, row r reads Items[r]. With FixedRows 2, row
    /// 3 reads Items[1]. Any index outside these ranges throws IndexOutOfRangeException.
    /// </summary>
    public DataGridViewCell GetCellValue(int rowIndex, int columnIndex)
    {
      var row = rowIndex;
      DataGridViewCell cell = null;
      var buffer = string.Empty;
      if (FixedRows > 0)
      {
        if (row == 0)
        {
          if (columnIndex < Columns.Count)
          {
            buffer = Columns[columnIndex].Text;
            // Title cells are built without the grid; data cells below are given it.
            cell = new DataGridViewCell(rowIndex, columnIndex);
          }
          else
          {
            ThrowOutOfRange(rowIndex, columnIndex);
          }
        }
        else if (row > 0)
        {
          row -= FixedRows;
        }
      }

      // cell is set at this point only for a title read, so every other path reaches the range
      // check.
      if (cell == null)
      {
        if (row >= 0 && row < Items.Count && columnIndex >= 0 && columnIndex < ColCount_)
        {
          buffer = Items[row].RowContent[columnIndex];
          cell = new DataGridViewCell(rowIndex, columnIndex, this);
        }
        else
        {
          ThrowOutOfRange(rowIndex, columnIndex);
        }
      }

      // ThrowOutOfRange always throws, so cell is set whenever this line runs.
      cell.Value = buffer;
      return cell;
    }

    /// <summary>
    /// Items is replaced from the table, taking the first Columns.Count fields of each row, and
    /// RowsCount then counts them with the fixed rows. A table with fewer fields than that throws.
    /// </summary>
    public override void LoadRows(DataTable rowsData)
    {
      Items.Clear();
      foreach (DataRow rowData in rowsData.Rows)
      {
        FlexGridRow item = new FlexGridRow()
        {
          RowContent = new string[Columns.Count]
        };
        for (int i = 0; i < Columns.Count; i++)
        {
          // DBNull fields become empty strings through ToString.
          item.RowContent[i] = rowData.ItemArray[i].ToString();
        }
        Items.Add(item);
        // This is set inside the loop, so an empty table clears Items without setting
        // DataSourceRefresh.
        DataSourceRefresh = true;
      }
      RowsCountInternal = this.Items.Count + FixedRows;
    }

    /// <summary>
    /// Raises CellEnter with CurrentColumnIndex and then CurrentRowIndex, both in grid coordinates;
    /// the two index setters call it after a change.
    /// </summary>
    public void OnCellEnter()
    {
      CellEnter?.Invoke(this, new DataGridViewCellEventArgs(CurrentColumnIndex, CurrentRowIndex));
    }

    /// <summary>
    /// Raises the EnterCell handler fetched from reference slot 6, with empty arguments.
    /// </summary>
    public void OnEnterCell()
    {
      EnterCell?.Invoke(this, new EventArgs());
    }

    /// <summary>
    ///   The RemoveItem can be used when FlexHighlightAlways when it should be used to
    ///   modify the row number to get the effects that are usually achieved when work with actual
    ///   VB.
    ///   </summary>
    ///   <param name="rowNumber">
    ///   Will get tha value zero based index number.
    ///   </param>
    public void RemoveItem(int rowNumber)
    {
      // Turns the grid row into an Items index: with FixedRows 1, row 3 removes Items[2].
      rowNumber -= this.FixedRows;

      if (rowNumber < RowsCount)
      {
        Items.RemoveAt(rowNumber);
        // RowsCount is lowered after the removal, so the sync finds Items already one row shorter
        // and trims nothing. Lowering it first would trim the last row and then remove another.
        RowsCount -= 1;
        this.NeedsRefresh = true;
      }
    }

    /// <summary>
    /// Trims rows from the end until Items holds RowsCount - FixedRows rows, and stops when Items
    /// is empty, so a target of zero or below empties it. It never adds rows.
    /// </summary>
    public void RemoveRowValues()
    {
      while (Items.Count > 0 && Items.Count > (this.RowsCount - this.FixedRows))
      {
        Items.RemoveAt(Items.Count - 1);
      }
    }

    /// <summary>
    /// Takes the column before the row, the reverse of SetTextMatrix, in grid coordinates. A
    /// negative index or a null value is ignored. A DataGridViewCell stores the text of its Value;
    /// any other value stores its own text.
    /// </summary>
    public override void SetCellValue(int column, int row, object value = null)
    {
      if (column > -1 && row > -1 && value != null)
      {
        var dataCell = value as DataGridViewCell;
        if (dataCell != null)
        {
          SetTextMatrix(row, column, dataCell.Value.ToString());
        }
        else
        {
          SetTextMatrix(row, column, value.ToString());
        }
      }
    }

    /// <summary>
    /// The cast truncates toward zero, so 99.7 becomes a width of 99; a column at or past
    /// Columns.Count is ignored.
    /// </summary>
    public void SetColumnWidth(int column, double columnWidth)
    {
      if (column < this.Columns.Count)
      {
        this.Columns[column].Width = (int)columnWidth;
      }
    }

    /// <summary>
    /// Sorts the stored rows by the text in the current column. It reads GridItems_ rather than
    /// GridItems, so the collection must already exist.
    /// </summary>
    public void Sort(IComparer comparer)
    {
      this.GridItems_.Sort(new FlexGridRowComparer(this, comparer));
    }


    /// <summary>
    /// The same sort with a FlexComparer, which the row comparer takes as an IComparer.
    /// </summary>
    public void Sort(FlexComparer comparer)
    {
      this.GridItems_.Sort(new FlexGridRowComparer(this, comparer));
    }

    /// <summary>
    /// Orders rows by the text at grid.CurrentColumnIndex, read at each comparison; an index
    /// outside Columns makes all rows compare equal. Both rows are cast to FlexGridRow.
    /// </summary>
    internal class FlexGridRowComparer : IComparer<DataGridViewRow>
    {
      private readonly FlexGrid grid;
      private readonly IComparer comparer;
      public FlexGridRowComparer(FlexGrid grid, IComparer comparer)
      {
        this.grid = grid;
        this.comparer = comparer;
      }

      public int Compare(DataGridViewRow rowX, DataGridViewRow rowY)
      {
        var index = this.grid.CurrentColumnIndex;
        if (index >= 0 && index < this.grid.Columns.Count)
        {
          var dataX = ((FlexGridRow)rowX).RowContent[index];
          var dataY = ((FlexGridRow)rowY).RowContent[index];
          return this.comparer.Compare(dataX, dataY);
        }
        return 0;
      }
    }

  /// <summary>
  /// Writes text by grid coordinates. Only FixedRows equal to 1 sends row 0 to the column title and
  /// flags the columns. Otherwise row 0 is Items[0], a row r above 0 is Items[r - FixedRows], and
  /// the rows are flagged. With FixedRows 1, row 4 writes Items[3].
  /// </summary>
  internal void SetTextMatrix(int row, int column, string value)
  {
    if (FixedRows == 1 && row == 0) 
    {
      this.Columns[column].Text = value;
      NeedsRefreshColumns = true;
    }
    else
    {
        var rowIndex = row;
        if (FixedRows > 0 && rowIndex > 0)
        {
          rowIndex -= FixedRows;
        }
        Items[rowIndex].SetColumnValue(column, value);
        this.NeedsRefresh = true;
    }
  }

  /// <summary>
  /// Resizes ColData to ColumnsCount and copies the shared prefix: [5,6] becomes [5,6,0] for three
  /// columns or [5] for one. A new array is assigned every time, so the ColData setter runs on each
  /// column change.
  /// </summary>
  private void AdjustColumnData()
  {
    int length = ColumnsCount;
    var tmpArray = new int[length];
    if (ColData != null)
    {
      Array.Copy(ColData, tmpArray, Math.Min(ColData.Length, tmpArray.Length));
    }
    ColData = tmpArray;
  }

  /// <summary>
  /// A missing or short array reads as 0.
  /// </summary>
  private int GetGridCellCoordinatesValue(int idx)
  {
    return GridCellCoordinates != null && GridCellCoordinates.Length > idx ? GridCellCoordinates[idx] : 0;
  }

  /// <summary>
  /// Gives every current row new, empty back and fore color arrays sized to Columns.Count.
  /// </summary>
  private void InitializeCellsColorsProperties()
  {
    for (var i = 0; i < Items.Count; i++)
    {
      var item = this.Items[i];
      item.CellsBackColor = new Color?[Columns.Count];
      item.CellsForeColor = new Color?[Columns.Count];
    }
  }

  private void RemoveColumnDefinitions()
  {
    // With no fixed row, Items holds every row, so it is brought to RowsCount before the shift.
    SyncRowsWithRowCount(RowsCount);
    if (Items.Count >= 1)
    {
      // Example: with FixedRows 1, RowsCount 3, title T and items A,B, the sync appends one row,
      // the shift gives A,A,B, and Items[0] then takes T, leaving T,A,B.
      ShiftRowsDown();
      for (var i = 0; i < Columns.Count; i++)
      {
        Items[0].SetColumnValue(i, Columns[i].Text);
      }
    }
  }

  /// <summary>
  /// Copies from the bottom up so each row is read before it is overwritten. Items[0] keeps its
  /// text, and Items must hold RowsCount rows.
  /// </summary>
  private void ShiftRowsDown()
  {
    for (var rowIndex = RowsCount - 1; rowIndex > 0; rowIndex--)
    {
      if ((rowIndex - 1) >= 0)
      {
        for (var columnIndex = 0; columnIndex < ColCount_; columnIndex++)
        {
          Items[rowIndex].SetColumnValue(columnIndex, Items[rowIndex - 1].RowContent[columnIndex]);
        }
      }
    }
  }

  /// <summary>
  /// A missing or short array drops the write.
  /// </summary>
  private void SetGridCellCoordinatesValue(int value, int idx)
  {
    if (GridCellCoordinates != null && GridCellCoordinates.Length > idx)
    {
      GridCellCoordinates[idx] = value;
    }
  }

  /// <summary>
  /// Brings Columns.Count to ColCount_ by adding or removing columns at the end; a count of zero or
  /// below leaves Columns as it is.
  /// </summary>
  private void SyncColumnDefinitions()
  {
    if (ColCount_ != Columns.Count)
    {
      if (ColCount_ < Columns.Count && ColCount_ > 0)
      {
        var remove = Columns.Count - ColCount_;
        ColumnToRemove(remove);
      }
      else if (ColCount_ > Columns.Count)
      {
        var toAdd = ColCount_ - Columns.Count;
        ColumnToAdd(toAdd);
      }
    }
  }

  /// <summary>
  /// Aims Items at count - FixedRows rows. Trimming goes through RemoveRowValues, which reads
  /// RowsCount, so callers store the count first. With FixedRows 1 and count 0, Items is emptied
  /// and every title is blanked.
  /// </summary>
  private void SyncRowsWithRowCount(int count)
  {
    if (Items.Count + this.FixedRows != count)
    {
      if (Items.Count + this.FixedRows > count)
      {
        RemoveRowValues();
        if (this.FixedRows > count)
        {
          ColumnDefinition();
          this.NeedsRefreshColumns = true;
        }
        else
        {
          this.NeedsRefresh = true;
        }
      }
      else if (Items.Count + this.FixedRows < count)
      {
        // With FixedRows 1, two items and a count of 5, two rows are added.
        var toAdd = count - (Items.Count + this.FixedRows);
        AddNewRow(toAdd);
        this.NeedsRefresh = true;
      }
    }
  }

  /// <summary>
  ///   
  ///   It was observed when the grid source was created from the excel spread sheet, were
  ///   you just created the column names, it required to take the first row as the 
  ///   header. After using FixedRow to 1, it required that this method can be called. 
  ///   Then the first line will be taken as a column title.
  ///   </summary>
  private void TakeFirstRowAsHeaders()
  {
    if (Items.Count > 0)
    {
      // Each title is read from Items[0] at the same index, so the first row needs at least
      // Columns.Count entries.
      for (var i = 0; i < Columns.Count; i++)
      {
        var column = this.Columns[i];
        column.Text = Items[0].RowContent[i];
      }

      // With RowsCount 3 and rows A,B,C, the copy gives B,C,C, the blanking gives B,C and an empty
      // row, and RemoveRowValues trims to 3 - 1 = 2 rows, B,C.
      AddCellValue();
      for (var j = 0; j < ColCount_; j++)
      {
        Items[this.RowsCount - 1].SetColumnValue(j, string.Empty);
      }
      RemoveRowValues();
    }
  }

  /// <summary>
  /// The totals are Items.Count and ColCount_, so the row total leaves out the fixed rows, while
  /// the indexes are reported as given.
  /// </summary>
  private void ThrowOutOfRange(int rowIndex, int columnIndex)
  {
    throw new IndexOutOfRangeException(string.Format("Invalid indexes {0},{1} TotalRows {2} TotalCols {3}", rowIndex, columnIndex, Items.Count, ColCount_));
  }
  /// <summary>
  /// The names given here must match the cases in _Miberia_HasChanges and the dirty bit set by
  /// each setter.
  /// </summary>
  protected override System.Collections.Generic.IEnumerable<string> _Miberia_GetChanges()
  {
    // Base names come first, then this class's names in dirty-bit order.
    foreach (var item in base._Miberia_GetChanges())
      yield return item;
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowsCountInternal) == _Miberia_Dirty_RowsCountInternal)
      yield return "RowsCountInternal";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_GridItems_) == _Miberia_Dirty_GridItems_)
      yield return "GridItems_";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_Version) == _Miberia_Dirty_Version)
      yield return "Version";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_FixedColumns) == _Miberia_Dirty_FixedColumns)
      yield return "FixedColumns";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_CurrentRowIndexInternal) == _Miberia_Dirty_CurrentRowIndexInternal)
      yield return "CurrentRowIndexInternal";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_ColSelInternal) == _Miberia_Dirty_ColSelInternal)
      yield return "ColSelInternal";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowSelInternal) == _Miberia_Dirty_RowSelInternal)
      yield return "RowSelInternal";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_CurrentColumnIndexInternal) == _Miberia_Dirty_CurrentColumnIndexInternal)
      yield return "CurrentColumnIndexInternal";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_FixedRowsCount) == _Miberia_Dirty_FixedRowsCount)
      yield return "FixedRowsCount";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_CellLeave) == _Miberia_Dirty_CellLeave)
      yield return "CellLeave";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_CellPicture) == _Miberia_Dirty_CellPicture)
      yield return "CellPicture";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_ColCount_) == _Miberia_Dirty_ColCount_)
      yield return "ColCount_";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_ColData) == _Miberia_Dirty_ColData)
      yield return "ColData";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_GridCellCoordinates) == _Miberia_Dirty_GridCellCoordinates)
      yield return "GridCellCoordinates";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_NeedsRefresh) == _Miberia_Dirty_NeedsRefresh)
      yield return "NeedsRefresh";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_NeedsRefreshColumns) == _Miberia_Dirty_NeedsRefreshColumns)
      yield return "NeedsRefreshColumns";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowHeadersTag) == _Miberia_Dirty_RowHeadersTag)
      yield return "RowHeadersTag";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowHeightMin) == _Miberia_Dirty_RowHeightMin)
      yield return "RowHeightMin";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_Scroll) == _Miberia_Dirty_Scroll)
      yield return "Scroll";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_WordWrap) == _Miberia_Dirty_WordWrap)
      yield return "WordWrap";
    if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_EnterCell) == _Miberia_Dirty_EnterCell)
      yield return "EnterCell";
  }

  /// <summary>
  /// Dirty bits are numbered one per property in _Miberia_DirtyFlag_0. Loaded bits number only the
  /// reference-typed properties and are kept in _Miberia_LoadedFlag_0, so equal values such as 0x1
  /// for RowsCountInternal and GridItems_ live in different fields.
  /// </summary>
  private const uint _Miberia_Dirty_RowsCountInternal = 0x00000001u;
  private const uint _Miberia_Dirty_GridItems_ = 0x00000002u;
  private const uint _Miberia_Loaded_GridItems_ = 0x00000001u;
  private const uint _Miberia_Dirty_Version = 0x00000004u;
  private const uint _Miberia_Dirty_FixedColumns = 0x00000008u;
  private const uint _Miberia_Dirty_CurrentRowIndexInternal = 0x00000010u;
  private const uint _Miberia_Dirty_ColSelInternal = 0x00000020u;
  private const uint _Miberia_Dirty_RowSelInternal = 0x00000040u;
  private const uint _Miberia_Dirty_CurrentColumnIndexInternal = 0x00000080u;
  private const uint _Miberia_Dirty_FixedRowsCount = 0x00000100u;
  private const uint _Miberia_Dirty_CellLeave = 0x00000200u;
  private const uint _Miberia_Loaded_CellLeave = 0x00000002u;
  private const uint _Miberia_Dirty_CellPicture = 0x00000400u;
  private const uint _Miberia_Dirty_ColCount_ = 0x00000800u;
  private const uint _Miberia_Dirty_ColData = 0x00001000u;
  private const uint _Miberia_Loaded_ColData = 0x00000004u;
  private const uint _Miberia_Dirty_GridCellCoordinates = 0x00002000u;
  private const uint _Miberia_Loaded_GridCellCoordinates = 0x00000008u;
  private const uint _Miberia_Dirty_NeedsRefresh = 0x00004000u;
  private const uint _Miberia_Dirty_NeedsRefreshColumns = 0x00008000u;
  private const uint _Miberia_Dirty_RowHeadersTag = 0x00010000u;
  private const uint _Miberia_Loaded_RowHeadersTag = 0x00000010u;
  private const uint _Miberia_Dirty_RowHeightMin = 0x00020000u;
  private const uint _Miberia_Dirty_Scroll = 0x00040000u;
  private const uint _Miberia_Loaded_Scroll = 0x00000020u;
  private const uint _Miberia_Dirty_WordWrap = 0x00080000u;
  private const uint _Miberia_Dirty_EnterCell = 0x00100000u;
  private const uint _Miberia_Loaded_EnterCell = 0x00000040u;
  /// <summary>
  /// The slot numbers in this array are tied to the indexes used in each getter and setter and in
  /// _Miberia_GetReferenceMap.
  /// </summary>
  [System.NonSerialized()]
  private Miberia.WebMap.Common.Core.Identifier[] _Miberia_References = new Miberia.WebMap.Common.Core.Identifier[7];
  /// <summary>
  /// Names not listed here fall through to the base class.
  /// </summary>
  protected override bool _Miberia_HasChanges(string propertyName)
  {
    switch (propertyName)
    {
      case "RowsCountInternal":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowsCountInternal) == _Miberia_Dirty_RowsCountInternal;
      case "GridItems_":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_GridItems_) == _Miberia_Dirty_GridItems_;
      case "Version":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_Version) == _Miberia_Dirty_Version;
      case "FixedColumns":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_FixedColumns) == _Miberia_Dirty_FixedColumns;
      case "CurrentRowIndexInternal":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_CurrentRowIndexInternal) == _Miberia_Dirty_CurrentRowIndexInternal;
      case "ColSelInternal":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_ColSelInternal) == _Miberia_Dirty_ColSelInternal;
      case "RowSelInternal":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowSelInternal) == _Miberia_Dirty_RowSelInternal;
      case "CurrentColumnIndexInternal":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_CurrentColumnIndexInternal) == _Miberia_Dirty_CurrentColumnIndexInternal;
      case "FixedRowsCount":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_FixedRowsCount) == _Miberia_Dirty_FixedRowsCount;
      case "CellLeave":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_CellLeave) == _Miberia_Dirty_CellLeave;
      case "CellPicture":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_CellPicture) == _Miberia_Dirty_CellPicture;
      case "ColCount_":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_ColCount_) == _Miberia_Dirty_ColCount_;
      case "ColData":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_ColData) == _Miberia_Dirty_ColData;
      case "GridCellCoordinates":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_GridCellCoordinates) == _Miberia_Dirty_GridCellCoordinates;
      case "NeedsRefresh":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_NeedsRefresh) == _Miberia_Dirty_NeedsRefresh;
      case "NeedsRefreshColumns":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_NeedsRefreshColumns) == _Miberia_Dirty_NeedsRefreshColumns;
      case "RowHeadersTag":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowHeadersTag) == _Miberia_Dirty_RowHeadersTag;
      case "RowHeightMin":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_RowHeightMin) == _Miberia_Dirty_RowHeightMin;
      case "Scroll":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_Scroll) == _Miberia_Dirty_Scroll;
      case "WordWrap":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_WordWrap) == _Miberia_Dirty_WordWrap;
      case "EnterCell":
        return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_EnterCell) == _Miberia_Dirty_EnterCell;
      default:
        return base._Miberia_HasChanges(propertyName);
    }
  }

  /// <summary>
  /// Value-typed intercepted properties share one pattern. The getter reports the read to Track,
  /// and the setter sets its dirty bit and control bit 0x2 before storing, even when the value does
  /// not change.
  /// </summary>
  [Intercepted()]
  private int RowsCountInternal
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return rowsCountInternal;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_RowsCountInternal);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          rowsCountInternal = value;
      }
  }
  /// <summary>
  /// Reference-typed intercepted properties share another pattern. A read with the loaded bit clear
  /// fetches the value from its _Miberia_References slot, here slot 0 through GetObservable. A
  /// write sets the dirty bit only when the Set call returns true, but always sets the loaded and
  /// control bits.
  /// </summary>
  [Intercepted()]
  private FlexGridRowCollection GridItems_
  {
      get 
      {
          if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_GridItems_) == 0u)
          {
              gridItems = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetObservable<Miberia.Web.VBUC.FlexGridRowCollection>(this, _Miberia_References, 0);
              _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_GridItems_);
          }
          return gridItems;
      }
      set 
      {
          if (Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.SetObservable<Miberia.Web.VBUC.FlexGridRowCollection>(this, _Miberia_References, 0, gridItems, value))
          {
              _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_GridItems_);
          }
          // Setting the loaded bit keeps the next read from fetching over the value just written.
          _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_GridItems_);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          gridItems = value;
      }
  }
  /// <summary>
  /// Dirty bit 0x4; follows the same value pattern as RowsCountInternal.
  /// </summary>
  [Intercepted()]
  public int Version
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return version;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_Version);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          version = value;
      }
  }
  [Intercepted()]
  public int FixedColumns
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return fixedColumns;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_FixedColumns);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          fixedColumns = value;
      }
  }
  /// <summary>
  /// Raw store behind CurrentRowIndex. Writing here skips RowSel and CellEnter, as ClearSelection
  /// and the constructor do.
  /// </summary>
  [Intercepted()]
  public int CurrentRowIndexInternal
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return currentRowIndexInternal;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_CurrentRowIndexInternal);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          currentRowIndexInternal = value;
      }
  }
  /// <summary>
  /// Raw store behind ColSel.
  /// </summary>
  [Intercepted()]
  public int ColSelInternal
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return colSelInternal;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_ColSelInternal);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          colSelInternal = value;
      }
  }
  /// <summary>
  /// Raw store behind RowSel.
  /// </summary>
  [Intercepted()]
  public int RowSelInternal
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return rowSelInternal;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_RowSelInternal);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          rowSelInternal = value;
      }
  }
  /// <summary>
  /// Raw store behind CurrentColumnIndex, written directly by ClearSelection and the constructor.
  /// </summary>
  [Intercepted()]
  public int CurrentColumnIndexInternal
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return currentColumnIndexInternal;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_CurrentColumnIndexInternal);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          currentColumnIndexInternal = value;
      }
  }
  /// <summary>
  /// Raw store behind FixedRows; writing here changes the count without moving data between the
  /// titles and Items.
  /// </summary>
  [Intercepted()]
  public int FixedRowsCount
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return fixedRowsCount;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_FixedRowsCount);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          fixedRowsCount = value;
      }
  }

  /// <summary>
  /// Handler kept in reference slot 1.
  /// </summary>
  [Intercepted()]
  public DataGridViewCellEventHandler CellLeave
  {
      get 
      {
          if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_CellLeave) == 0u)
          {
              cellLeave = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetNonObservable<DataGridViewCellEventHandler>(this, _Miberia_References, 1);
              _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_CellLeave);
          }
          return cellLeave;
      }
      set 
      {
          if (Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.SetNonObservable<DataGridViewCellEventHandler>(this, _Miberia_References, 1, cellLeave, value))
          {
              _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_CellLeave);
          }
          _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_CellLeave);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          cellLeave = value;
      }
  }
  [Intercepted()]
  public string CellPicture
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return cellPicture;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_CellPicture);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          cellPicture = value;
      }
  }
  /// <summary>
  /// Raw store behind ColumnsCount; writing here skips resizing the rows, Columns and ColData.
  /// </summary>
  [Intercepted()]
  public int ColCount_
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return colCount;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_ColCount_);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          colCount = value;
      }
  }

  /// <summary>
  /// Array kept in reference slot 2.
  /// </summary>
  [Intercepted()]
  public int[] ColData
  {
      get 
      {
          if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_ColData) == 0u)
          {
              colData = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetNonObservable<int[]>(this, _Miberia_References, 2);
              _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_ColData);
          }
          return colData;
      }
      set 
      {
          if (Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.SetNonObservable<int[]>(this, _Miberia_References, 2, colData, value))
          {
              _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_ColData);
          }
          _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_ColData);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          colData = value;
      }
  }
  /// <summary>
  /// Array kept in reference slot 3; the constructor gives it four entries.
  /// </summary>
  [Intercepted()]
  public int[] GridCellCoordinates
  {
      get 
      {
          if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_GridCellCoordinates) == 0u)
          {
              gridCellCoordinates = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetNonObservable<int[]>(this, _Miberia_References, 3);
              _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_GridCellCoordinates);
          }
          return gridCellCoordinates;
      }
      set 
      {
          if (Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.SetNonObservable<int[]>(this, _Miberia_References, 3, gridCellCoordinates, value))
          {
              _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_GridCellCoordinates);
          }
          _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_GridCellCoordinates);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          gridCellCoordinates = value;
      }
  }
  /// <summary>
  /// Every assignment in this class sets it to true, after a change to row text or to the row
  /// count.
  /// </summary>
  [Intercepted()]
  public bool NeedsRefresh
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return needsRefresh;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_NeedsRefresh);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          needsRefresh = value;
      }
  }
  /// <summary>
  /// Every assignment in this class sets it to true, after a change to the titles or to the column
  /// count.
  /// </summary>
  [Intercepted()]
  public bool NeedsRefreshColumns
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return needsRefreshColumns;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_NeedsRefreshColumns);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          needsRefreshColumns = value;
      }
  }
  /// <summary>
  /// Value kept in reference slot 4.
  /// </summary>
  [Intercepted()]
  public object RowHeadersTag
  {
      get 
      {
          if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_RowHeadersTag) == 0u)
          {
              rowHeadersTag = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetNonObservable<object>(this, _Miberia_References, 4);
              _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_RowHeadersTag);
          }
          return rowHeadersTag;
      }
      set 
      {
          if (Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.SetNonObservable<object>(this, _Miberia_References, 4, rowHeadersTag, value))
          {
              _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_RowHeadersTag);
          }
          _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_RowHeadersTag);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          rowHeadersTag = value;
      }
  }
  /// <summary>
  /// Value-typed; the constructor sets it to 0.
  /// </summary>
  [Intercepted()]
  public long RowHeightMin
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return rowHeightMin;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_RowHeightMin);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          rowHeightMin = value;
      }
  }
  /// <summary>
  /// Handler kept in reference slot 5.
  /// </summary>
  [Intercepted()]
  public ScrollEventHandler Scroll
  {
      get 
      {
          if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_Scroll) == 0u)
          {
              scroll = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetNonObservable<ScrollEventHandler>(this, _Miberia_References, 5);
              _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_Scroll);
          }
          return scroll;
      }
      set 
      {
          if (Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.SetNonObservable<ScrollEventHandler>(this, _Miberia_References, 5, scroll, value))
          {
              _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_Scroll);
          }
          _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_Scroll);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          scroll = value;
      }
  }
  [Intercepted()]
  public bool WordWrap
  {
      get 
      {
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          return wordWrap;
      }
      set 
      {
          _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_WordWrap);
          Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.Track(this);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          wordWrap = value;
      }
  }
  /// <summary>
  /// Handler kept in reference slot 6 and raised by OnEnterCell.
  /// </summary>
  [Intercepted()]
  public System.EventHandler EnterCell
  {
      get 
      {
          if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_EnterCell) == 0u)
          {
              enterCell = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetNonObservable<System.EventHandler>(this, _Miberia_References, 6);
              _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_EnterCell);
          }
          return enterCell;
      }
      set 
      {
          if (Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.SetNonObservable<System.EventHandler>(this, _Miberia_References, 6, enterCell, value))
          {
              _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_EnterCell);
          }
          _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_EnterCell);
          _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
          enterCell = value;
      }
  }
  /// <summary>
  /// Base entries go in first. Each name then gets the Identifier from the slot its property passes
  /// to the Instrumentation calls.
  /// </summary>
  protected override Miberia.WebMap.Common.Core.ReferenceMap _Miberia_GetReferenceMap(Miberia.WebMap.Common.Core.ReferenceMap refs)
  {
      base._Miberia_GetReferenceMap(refs);
      refs["GridItems_"] = _Miberia_References[0];
      refs["CellLeave"] = _Miberia_References[1];
      refs["ColData"] = _Miberia_References[2];
      refs["GridCellCoordinates"] = _Miberia_References[3];
      refs["RowHeadersTag"] = _Miberia_References[4];
      refs["Scroll"] = _Miberia_References[5];
      refs["EnterCell"] = _Miberia_References[6];
      return refs;
  }

  /// <summary>
  /// A new object with no references keeps its flags. Otherwise the dirty, loaded and control bits
  /// are zeroed, so the next read of each reference property fetches again from its slot. The base
  /// is cleaned in both cases.
  /// </summary>
  protected override void _Miberia_CleanChanges()
  {
    if (!this.IsNew || this.RefCount > 0)
    {
      _Miberia_DirtyFlag_0 = 0u;
      _Miberia_LoadedFlag_0 = 0u;
      _Miberia_ControlFlag = 0u;
    }
    base._Miberia_CleanChanges();
  }

  /// <summary>
  /// Reading each property here runs its lazy fetch. Values other than GridItems_ are converted
  /// through GetAsObservable, and nulls are skipped.
  /// </summary>
  protected override System.Collections.Generic.IEnumerable<Miberia.WebMap.Common.Core.IObservable> _Miberia_GetReferences()
  {
	    foreach (var baseRef in base._Miberia_GetReferences())
        yield return baseRef;
    Miberia.WebMap.Common.Core.IObservable ref_GridItems_ = GridItems_;
    if (ref_GridItems_ != null) yield return ref_GridItems_;
    var ref_CellLeave = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetAsObservable(CellLeave);
    if (ref_CellLeave != null) yield return ref_CellLeave;
    var ref_ColData = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetAsObservable(ColData);
    if (ref_ColData != null) yield return ref_ColData;
    var ref_GridCellCoordinates = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetAsObservable(GridCellCoordinates);
    if (ref_GridCellCoordinates != null) yield return ref_GridCellCoordinates;
    var ref_RowHeadersTag = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetAsObservable(RowHeadersTag);
    if (ref_RowHeadersTag != null) yield return ref_RowHeadersTag;
    var ref_Scroll = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetAsObservable(Scroll);
    if (ref_Scroll != null) yield return ref_Scroll;
    var ref_EnterCell = Miberia.WebMap.Common.Core.Context.CoreContext.Services.Instrumentation.GetAsObservable(EnterCell);
    if (ref_EnterCell != null) yield return ref_EnterCell;
  }

  }
}
