/*
 * Turns a FlexGrid into a FlexGridDto, the plain data its client draws: the column headers, a copy
 * of each data row's cell texts, the fixed row and column counts and the current cell. ModelType
 * is the key under which the mapper catalog finds this mapper.
 */
using System;
using System.Linq;
using Miberia.Web.VBUC;
using Miberia.WebMap.Common.Messaging;

namespace Miberia.Web.BundleVBUC.DTO
{
    /// <summary>
    /// What the grid's client needs to draw a FlexGrid.
    /// </summary>
    public class FlexGridDto
    {
        public string[] Columns { get; set; }

        public string[][] Rows { get; set; }

        public int FixedRows { get; set; }

        public int FixedColumns { get; set; }

        public int CurrentRow { get; set; }

        public int CurrentColumn { get; set; }
    }

    public class FlexGridMapper : IMapper
    {
        public Type ModelType => typeof(FlexGrid);

        public object Map(object model)
        {
            var grid = (FlexGrid)model;
            // Each row's cell array is cloned, so later edits to the grid leave a DTO that was
            // already made unchanged.
            return new FlexGridDto
            {
                Columns = grid.Columns.Select(column => column.Text).ToArray(),
                Rows = Enumerable.Range(0, grid.Rows.Count).Select(row => (string[])grid.Rows[row].RowContent.Clone()).ToArray(),
                FixedRows = grid.FixedRows,
                FixedColumns = grid.FixedColumns,
                CurrentRow = grid.CurrentRowIndex,
                CurrentColumn = grid.CurrentColumnIndex
            };
        }
    }
}
