/*
 * xUnit tests of the ADO data control over small SQLite files made by TestDatabase. They cover
 * feeding a bound control from each row, writing edits back in the column's type, navigation at
 * the ends and on an empty set, refresh, swapping the record set, disposal, a changed connection
 * string, and what the host reads as changed. Every control is built through Open, which sets the
 * record source, then an optional binding, then the connection string; right after that the record
 * set already stands on its first row.
 */
using System;
using Miberia.Web.VBUC;
using Miberia.WebMap.Common.Core;
using UpgradeHelpers.DB.ADO;
using Xunit;

namespace Miberia.Web.BundleVBUC.Tests
{
    public class ADODataControlHelperTests
    {
        private static ADODataControlHelper Open(string file, Control nameBox = null)
        {
            var data = new ADODataControlHelper { RecordSource = "SELECT Name, Age FROM People" };
            if (nameBox != null)
            {
                // Binds the control's Name property to the Name column, so each move pushes that
                // column's value into the control.
                data.AddBinding(new Binding(nameBox, nameof(Control.Name), "Name"));
            }
            data.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file + ";";
            return data;
        }

        [Fact]
        public void NextClickFeedsTheBindingAndPullChangeWritesTheRowInTheColumnType()
        {
            var nameBox = new Control();
            var data = Open(TestDatabase.Create(("Ann", 30), ("Bob", 25)), nameBox);

            Assert.Equal("Ann", nameBox.Name);

            data.NextClick(data, EventArgs.Empty);
            ((IBindingSource)data).PullChange("Age", "42");

            Assert.Equal("Bob", nameBox.Name);
            // PullChange converts the text "42" to the type of the Age column, so the row holds
            // the long 42 and not a string.
            Assert.Equal(42L, data.Recordset.CurrentRow["Age"]);
        }

        [Fact]
        public void PullChangeWritesDBNullWhenTheValueDoesNotConvert()
        {
            var data = Open(TestDatabase.Create(("Ann", 30)));

            ((IBindingSource)data).PullChange("Age", "old");

            // Text that does not convert to the column's type is stored as DBNull, and so is a
            // null value.
            Assert.Equal(DBNull.Value, data.Recordset.CurrentRow["Age"]);
            ((IBindingSource)data).PullChange("Age", null);
            Assert.Equal(DBNull.Value, data.Recordset.CurrentRow["Age"]);
        }

        [Fact]
        public void NavigationStopsAtTheEndsAndDoesNothingOnAnEmptySet()
        {
            var data = Open(TestDatabase.Create(("Ann", 30), ("Bob", 25)));

            // Previous on the first row leaves it current, and Next on the last row leaves the
            // last row current.
            data.PreviousClick(data, EventArgs.Empty);
            Assert.Equal("Ann", data.Recordset.CurrentRow["Name"]);
            data.LastClick(data, EventArgs.Empty);
            data.NextClick(data, EventArgs.Empty);
            Assert.Equal("Bob", data.Recordset.CurrentRow["Name"]);
            data.FirstClick(data, EventArgs.Empty);
            Assert.Equal("Ann", data.Recordset.CurrentRow["Name"]);

            // A bound control is passed so that moves on an empty set also run the binding code;
            // none of the four moves throws, and no row becomes current.
            var empty = Open(TestDatabase.Create(), new Control());
            empty.FirstClick(empty, EventArgs.Empty);
            empty.LastClick(empty, EventArgs.Empty);
            empty.NextClick(empty, EventArgs.Empty);
            empty.PreviousClick(empty, EventArgs.Empty);
            Assert.Null(empty.Recordset.CurrentRow);
        }

        [Fact]
        public void RefreshReadsTheRowsAgain()
        {
            var data = Open(TestDatabase.Create(("Ann", 30)));
            ((IBindingSource)data).PullChange("Age", "42");

            data.Refresh();

            // Refresh runs the query again and loads new rows, so the earlier PullChange, which
            // only edited the loaded rows, is gone.
            Assert.Equal(30L, data.Recordset.CurrentRow["Age"]);
        }

        [Fact]
        public void UpdateRecordSetKeepsTheBoundControlsFed()
        {
            var nameBox = new Control();
            var data = Open(TestDatabase.Create(("Ann", 30)), nameBox);
            // The other record set is configured here but not opened; after UpdateRecordSet a
            // single Next reaches Yan, the second row, so the swap leaves the control on the new
            // set's first row and still feeding nameBox.
            var other = new ADORecordSetHelper
            {
                ConnectionString = "Data Source=" + TestDatabase.Create(("Zoe", 50), ("Yan", 60)),
                Source = "SELECT * FROM People"
            };

            data.UpdateRecordSet(other);
            data.NextClick(data, EventArgs.Empty);

            Assert.Same(other, data.Recordset);
            Assert.Equal("Yan", nameBox.Name);
        }

        [Fact]
        public void DisposeClosesTheRecordSet()
        {
            var data = Open(TestDatabase.Create(("Ann", 30)));

            data.Dispose();
            // A second Dispose must not throw.
            data.Dispose();

            Assert.False(data.Recordset.Opened);
        }

        [Fact]
        public void AChangedConnectionStringIsReadOnRefresh()
        {
            var data = Open(TestDatabase.Create(("Ann", 30)));

            // The new connection string names only the Data Source, and the following Refresh runs
            // the record source against that new file.
            data.ConnectionString = "Data Source=" + TestDatabase.Create(("Zoe", 50));
            data.Refresh();

            Assert.Equal("Zoe", data.Recordset.CurrentRow["Name"]);
        }

        [Fact]
        public void ChangedPropertiesReachTheHostAndValuesAndNavigationSurviveTheClean()
        {
            var nameBox = new Control();
            var data = Open(TestDatabase.Create(("Ann", 30), ("Bob", 25)), nameBox);
            data.DatabaseName = "People";
            var host = (ITrackable)data;

            Assert.Contains("DatabaseName", host.GetChanges());
            Assert.Contains("Recordset", host.GetChanges());
            Assert.True(host.HasChanges("Recordset"));
            Assert.NotNull(host.GetReferenceMap()["Recordset"]);

            ((IObservable)data).RefCount = 1;
            host.CleanChanges();
            data.NextClick(data, EventArgs.Empty);

            // After the clean, moving to another row reports no changes, while the stored property
            // value and the binding both remain.
            Assert.Empty(host.GetChanges());
            Assert.Equal("People", data.DatabaseName);
            Assert.Equal("Bob", nameBox.Name);
        }
    }
}
