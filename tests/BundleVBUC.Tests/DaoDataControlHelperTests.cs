/*
 * Exercises the data control helper, which turns its Connect, DatabaseName and RecordSource
 * settings into a connection string and a query, and fills Recordset on Refresh. Each test sets
 * the properties first and calls Refresh last. The Access tests point DatabaseName at a SQLite
 * file built by TestDatabase. The init test shows that properties set between BeginInit and
 * EndInit take effect once EndInit runs.
 */
using System;
using System.IO;
using Miberia.Web.VBUC;
using Xunit;

namespace Miberia.Web.BundleVBUC.Tests
{
    public class DaoDataControlHelperTests
    {
        [Fact]
        public void AccessConnectOnATableNameOpensItsRowsAndRaisesReposition()
        {
            var file = TestDatabase.Create(("Ann", 30), ("Bob", 25));
            var data = new DaoDataControlHelper { Connect = "Access", DatabaseName = file };
            var repositioned = 0;
            data.Reposition += (sender, e) => repositioned++;

            // A bare table name is expanded to SELECT * FROM People, as the asserts below check;
            // the two seeded rows give a RecordCount of 2 and a single Reposition.
            data.RecordSource = "People";
            data.Refresh();

            Assert.Equal("Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + file + ";", data.ConnectionString);
            Assert.Equal("SELECT * FROM People", data.SqlSelectQuery);
            Assert.Equal(2, data.Recordset.RecordCount);
            Assert.Equal(1, repositioned);
        }

        [Fact]
        public void SqlServerConnectKeepsAFullStatement()
        {
            var data = new DaoDataControlHelper
            {
                Connect = "SQLServer",
                DataSourceName = TestDatabase.Create(("Ann", 30), ("Bob", 25)),
                DatabaseName = "Sales",
                UserName = "sa",
                RecordSource = "SELECT Name FROM People WHERE Age > 26"
            };

            // A full SELECT statement is passed through unchanged, so only Ann (30) passes the Age
            // > 26 filter out of the two seeded rows.
            data.Refresh();

            Assert.Contains("Initial Catalog=Sales;User ID=sa; Password=;", data.ConnectionString);
            Assert.Equal(1, data.Recordset.RecordCount);
            Assert.Equal("Ann", data.Recordset.CurrentRow["Name"]);
        }

        [Fact]
        public void RefreshWithoutAConnectionDropsTheRecordSet()
        {
            var data = new DaoDataControlHelper();

            data.Refresh();

            Assert.Null(data.Recordset);
        }

        [Fact]
        public void UnknownConnectAndMissingFileAreRefused()
        {
            var data = new DaoDataControlHelper { Connect = "Access", RecordSource = "People" };

            // An unsupported Connect value throws, and the previous value, Access, stays in place.
            Assert.Throws<NotSupportedException>(() => data.Connect = "Oracle");
            Assert.Equal("Access", data.Connect);
            // A fresh GUID name under the temp folder names a file that does not exist, which the
            // DatabaseName setter refuses.
            Assert.Throws<InvalidOperationException>(() => data.DatabaseName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb"));
        }

        [Fact]
        public void ExclusiveAndReadOnlyAreSeparateFlags()
        {
            var data = new DaoDataControlHelper { Exclusive = true, ReadOnly = true };

            data.Exclusive = false;

            Assert.False(data.Exclusive);
            Assert.True(data.ReadOnly);
        }

        [Fact]
        public void EndInitBuildsTheConnectionFromThePropertiesSetDuringInitialization()
        {
            var data = new DaoDataControlHelper();

            data.BeginInit();
            data.Connect = "Access";
            data.DatabaseName = TestDatabase.Create(("Ann", 30));
            data.RecordSource = "People";
            data.EndInit();
            data.Refresh();

            Assert.Equal(1, data.Recordset.RecordCount);
        }
    }
}
