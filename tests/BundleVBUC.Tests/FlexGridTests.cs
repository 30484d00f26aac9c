/*
 * Drives FlexGrid through its row and cell API and checks what the host sees through ITrackable.
 * NewGrid builds a two-column grid whose row 0 holds the Name and Age titles and adds each
 * tab-separated item as a data row. Text reads a cell back as a string. Cell access counts the
 * header as row 0, while Rows and Items count only data rows.
 */
using System;
using System.Data;
using System.Drawing;
using Miberia.Web.VBUC;
using Miberia.WebMap.Common.Core;
using Xunit;

namespace Miberia.Web.BundleVBUC.Tests
{
    public class FlexGridTests
    {
        private static FlexGrid NewGrid(params string[] items)
        {
            var grid = new FlexGrid { ColumnsCount = 2 };
            // SetCellValue takes the column first and the row second, the reverse of GetCellValue
            // in Text; both calls fill header row 0.
            grid.SetCellValue(0, 0, "Name");
            grid.SetCellValue(1, 0, "Age");
            foreach (var item in items)
            {
                grid.AddItem(item);
            }
            return grid;
        }

        private static string Text(FlexGrid grid, int row, int column)
        {
            return (string)grid.GetCellValue(row, column).Value;
        }

        [Fact]
        public void AddItemAndIndexerFillTheGridThatSortsByTheCurrentColumn()
        {
            var grid = NewGrid("Bob\t25", "ann\t7");
            grid.AddItem("Cy");
            // The indexer stores an int, yet Text reads back the string 30.
            grid[3, 1] = new DataGridViewCell(3, 1) { Value = 30 };

            Assert.Equal(4, grid.RowsCount);
            Assert.Equal("Name", grid[0, 0].Value);
            Assert.Equal("30", Text(grid, 3, 1));

            grid.CurrentColumnIndex = 1;
            // Sorting on column 1 orders the data rows by age 7, 25, 30 and leaves the header row
            // in place.
            grid.Sort(FlexSortSettings.SortNumericAscending);

            Assert.Equal(new[] { "ann", "Bob", "Cy" }, new[] { Text(grid, 1, 0), Text(grid, 2, 0), Text(grid, 3, 0) });
            Assert.Equal("Age", Text(grid, 0, 1));
        }

        [Fact]
        public void ChangedPropertiesReachTheHostAndRowsSurviveTheClean()
        {
            var grid = NewGrid("Bob\t25");
            var host = (ITrackable)grid;

            Assert.Contains("ColCount_", host.GetChanges());
            Assert.True(host.HasChanges("RowsCountInternal"));
            Assert.NotNull(host.GetReferenceMap()["GridItems_"]);

            // Only with IsNew cleared does CleanChanges empty the change list; the grid's data and
            // column count survive it.
            grid.IsNew = false;
            host.CleanChanges();

            Assert.Empty(host.GetChanges());
            Assert.Equal("Bob", Text(grid, 1, 0));
            Assert.Equal(2, grid.ColumnsCount);
            grid.WordWrap = true;
            Assert.Equal(new[] { "WordWrap" }, host.GetChanges());
        }

        [Fact]
        public void ANewGridNobodyReferencesKeepsItsChangesOnClean()
        {
            var grid = NewGrid();

            ((ITrackable)grid).CleanChanges();

            Assert.Contains("ColCount_", ((ITrackable)grid).GetChanges());
        }

        [Fact]
        public void ReadingOutsideTheGridThrowsWithTheIndexes()
        {
            var grid = NewGrid("Bob\t25");

            // With one data row, row 2 is past the end and column 2 is past the two columns; the
            // message carries the indexes as 2,1.
            var error = Assert.Throws<IndexOutOfRangeException>(() => grid.GetCellValue(2, 1));
            Assert.Contains("2,1", error.Message);
            Assert.Throws<IndexOutOfRangeException>(() => grid.GetCellValue(0, 2));
        }

        [Fact]
        public void RemoveItemAndClearWorkOnGridRows()
        {
            var grid = NewGrid("Bob\t25", "Ann\t7", "Cy\t30");

            // Index 2 is Ann, the second data row, so Cy moves up to row 2 and the count drops
            // from 4 to 3.
            grid.RemoveItem(2);

            Assert.Equal(3, grid.RowsCount);
            Assert.Equal("Cy", Text(grid, 2, 0));

            // Clear keeps the rows but blanks the cells: the header cell reads a single space and
            // data cells read empty.
            grid.Clear();

            Assert.Equal(" ", Text(grid, 0, 0));
            Assert.Equal(string.Empty, Text(grid, 2, 1));
        }

        [Fact]
        public void DataSourceTableFillsTheRows()
        {
            var grid = NewGrid();
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add("Bob", 25);
            table.Rows.Add("Ann", 7);

            grid.DataSource = table;

            // Rows counts the two table rows, while RowsCount adds the header row.
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal(3, grid.RowsCount);
            Assert.Equal("7", Text(grid, 2, 1));
            Assert.True(grid.DataSourceRefresh);

            grid.AddItem("Cy\t30");

            Assert.Equal(4, grid.RowsCount);
            Assert.Equal(new[] { "Bob", "Ann", "Cy" }, new[] { Text(grid, 1, 0), Text(grid, 2, 0), Text(grid, 3, 0) });
        }

        [Fact]
        public void MovingTheCurrentCellRaisesCellEnterOnlyOnAChange()
        {
            var grid = NewGrid("Bob\t25", "Ann\t7");
            var entered = 0;
            grid.CellEnter += (sender, e) => entered++;

            // The repeated move to row 2 raises nothing, so the count of 2 comes from the first
            // row move and the column move.
            grid.CurrentRowIndex = 2;
            grid.CurrentRowIndex = 2;
            grid.CurrentColumnIndex = 1;

            Assert.Equal(2, entered);
            Assert.Equal("7", grid.CurrentCell.Value);
            Assert.Equal("Ann", grid.CurrentRow.Cells[0].Value);
        }

        [Fact]
        public void OnEnterCellReachesAnEnterCellHandler()
        {
            var grid = NewGrid();
            var entered = 0;
            grid.EnterCell += (sender, e) => entered++;

            grid.OnEnterCell();

            Assert.Equal(1, entered);
        }

        [Fact]
        public void AddItemAtAPositionKeepsEveryRow()
        {
            var grid = NewGrid("Bob\t25", "Ann\t7");

            // Position 0 is the first data row below the header, so Cy lands above Bob, and the
            // later AddItem appends Dee.
            grid.AddItem("Cy\t30", 0);
            grid.AddItem("Dee\t40");

            Assert.Equal(5, grid.RowsCount);
            Assert.Equal(new[] { "Cy", "Bob", "Ann", "Dee" }, new[] { Text(grid, 1, 0), Text(grid, 2, 0), Text(grid, 3, 0), Text(grid, 4, 0) });
        }

        [Fact]
        public void FixedRowsZeroTurnsTheHeaderIntoTheFirstDataRowAndOneTurnsItBack()
        {
            var grid = NewGrid("Bob\t25", "Ann\t7");

            // With no fixed rows the Name title becomes the first data row, yet every cell keeps
            // its row index.
            grid.FixedRows = 0;

            Assert.Equal(new[] { "Name", "Bob", "Ann" }, new[] { Text(grid, 0, 0), Text(grid, 1, 0), Text(grid, 2, 0) });
            Assert.Equal("7", Text(grid, 2, 1));

            grid.FixedRows = 1;

            Assert.Equal(new[] { "Name", "Bob", "Ann" }, new[] { Text(grid, 0, 0), Text(grid, 1, 0), Text(grid, 2, 0) });
            // Restoring one fixed row turns the titles back into the header, so Rows again counts
            // two.
            Assert.Equal(2, grid.Rows.Count);
        }

        [Fact]
        public void CellColorsStayOnTheCurrentCell()
        {
            var grid = NewGrid("Bob\t25", "Ann\t7");

            grid.CurrentRowIndex = 1;
            grid.CellBackColor = Color.Red;
            grid.CurrentRowIndex = 2;
            grid.CellBackColor = Color.Green;
            grid.CellForeColor = Color.Blue;

            // Items is indexed by data row, so Items[0] is row 1 and keeps the red set there after
            // the current cell moved to row 2.
            Assert.Equal(Color.Red, grid.Items[0].CellsBackColor[0]);
            Assert.Equal(Color.Green, grid.CellBackColor);
            Assert.Equal(Color.Blue, grid.CellForeColor);
        }
    }
}
