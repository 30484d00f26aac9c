// Stand-in for the record set helpers (UpgradeHelpers.DB, .ADO and .DAO) that the data controls
// open their rows through. It does the real work on SQLite files through Microsoft.Data.Sqlite: the
// file is the one that the connection string names by its Data Source; the other keys of an OLE DB
// string (Provider, passwords, Initial Catalog) are read past.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace UpgradeHelpers.DB
{
    public class RecordSetHelper
    {
        private string connectionString;
        private DataTable rows;
        private int position = -1;

        /// <summary>
        /// A different value closes the record set and replaces its connection.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                if (value != connectionString)
                {
                    Close();
                    ActiveConnection?.Dispose();
                    connectionString = value;
                    ActiveConnection = string.IsNullOrEmpty(value) ? null : new SqliteConnection(ToSqliteConnectionString(value));
                }
            }
        }

        public string Source { get; set; }

        /// <summary>
        /// Kept across Close, so that it can be opened again.
        /// </summary>
        public DbConnection ActiveConnection { get; private set; }

        public bool Opened { get; private set; }

        /// <summary>
        /// Raised after each move, and when Open or Refresh stands on a row.
        /// </summary>
        public EventHandler AfterMove { get; set; }

        public int RecordCount => rows?.Rows.Count ?? 0;

        public DataRow CurrentRow => position >= 0 && position < RecordCount ? rows.Rows[position] : null;

        public bool CanMoveNext => position < RecordCount - 1;

        public bool CanMovePrevious => position > 0;

        /// <summary>
        /// Opens the connection if it is closed, runs Source and stands on the first row.
        /// </summary>
        public void Open()
        {
            if (ActiveConnection.State != ConnectionState.Open)
            {
                ActiveConnection.Open();
            }
            using (var command = ActiveConnection.CreateCommand())
            {
                command.CommandText = Source;
                using (var reader = command.ExecuteReader())
                {
                    rows = new DataTable();
                    rows.Load(reader);
                }
            }
            Opened = true;
            position = -1;
            if (RecordCount > 0)
            {
                MoveFirst();
            }
        }

        public void Close()
        {
            ActiveConnection?.Close();
            rows = null;
            position = -1;
            Opened = false;
        }

        /// <summary>
        /// Runs Source again.
        /// </summary>
        public void Refresh()
        {
            Open();
        }

        public void MoveFirst()
        {
            Move(0);
        }

        public void MoveLast()
        {
            Move(RecordCount - 1);
        }

        public void MoveNext()
        {
            Move(position + 1);
        }

        public void MovePrevious()
        {
            Move(position - 1);
        }

        public DataColumn[] GetColumns()
        {
            return rows.Columns.Cast<DataColumn>().ToArray();
        }

        public int GetColumnIndexByName(string name)
        {
            return rows.Columns.IndexOf(name);
        }

        private void Move(int newPosition)
        {
            position = newPosition;
            AfterMove?.Invoke(this, EventArgs.Empty);
        }

        private static string ToSqliteConnectionString(string value)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = value };
            object dataSource;
            given.TryGetValue("Data Source", out dataSource);
            return new SqliteConnectionStringBuilder { DataSource = (string)dataSource }.ToString();
        }
    }
}

namespace UpgradeHelpers.DB.ADO
{
    public class ADORecordSetHelper : RecordSetHelper
    {
    }

    public enum CursorLocationEnum
    {
        adUseNone = 1,
        adUseServer = 2,
        adUseClient = 3
    }

    public enum LockTypeEnum
    {
        adLockUnspecified = -1,
        adLockReadOnly = 1,
        adLockPessimistic = 2,
        adLockOptimistic = 3,
        adLockBatchOptimistic = 4
    }
}

namespace UpgradeHelpers.DB.DAO
{
    public class DAORecordSetHelper : RecordSetHelper
    {
    }

    /// <summary>
    /// Which data access library the record set behaves as.
    /// </summary>
    public enum EmulationType
    {
        DAO,
        ADO
    }
}
