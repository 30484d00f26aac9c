/*
 * Holds a FlexGrid's data rows in a list that the host can reference and that the grid reads
 * through the rows-collection interface. Adding, inserting, removing, clearing and sorting pass
 * straight to the list.
 */
using System.Collections.Generic;
using Miberia.Web.Controls.Interfaces;
using Miberia.WebMap.Common.Attributes;
using Miberia.WebMap.Common.Core;

namespace Miberia.Web.VBUC
{
    /// <summary>
    /// The data rows of a FlexGrid; the fixed rows are not in it.
    /// </summary>
    [Observable]
    public class FlexGridRowCollection : IObservable, IDataGridViewRowsCollection<FlexGrid, FlexGridRow>
    {
        private readonly List<FlexGridRow> rows = new List<FlexGridRow>();

        /// <summary>
        /// Counts the host's references to this collection; nothing in this class changes it.
        /// </summary>
        public int RefCount { get; set; }

        public int Count => rows.Count;

        public FlexGridRow this[int index] => rows[index];

        public void Add(FlexGridRow row)
        {
            rows.Add(row);
        }

        public void Insert(int index, FlexGridRow row)
        {
            rows.Insert(index, row);
        }

        public void RemoveAt(int index)
        {
            rows.RemoveAt(index);
        }

        public void Clear()
        {
            rows.Clear();
        }

        public void Sort(IComparer<DataGridViewRow> comparer)
        {
            // List.Sort is not stable, so rows that the comparer finds equal may change their
            // order.
            rows.Sort(comparer);
        }
    }
}
