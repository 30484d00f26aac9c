/*
 * Wraps a DAO recordset in a bindable control that builds an OLE DB connection string and a SELECT
 * statement from separate settings, either for an Access (Jet) file or for SQL Server. Each of the
 * Connect, DatabaseName, DataSourceName, Password, RecordSource and UserName setters rebuilds
 * ConnectionString and SqlSelectQuery once enough values are present. BeginInit and EndInit
 * bracket bulk assignment so the rebuild runs once, at EndInit. Refresh then closes and reopens
 * the recordset with the built strings and raises Reposition.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.PlatformAbstractions;
using UpgradeHelpers.DB.DAO;
using Miberia.WebMap.Common.Core;
using Miberia.WebMap.Common.Attributes;
using Miberia.WebMap.Common.Core.Context;


#pragma warning disable CA1303
namespace Miberia.Web.VBUC
{
	/// <summary>
	/// Stores each setting in an intercepted backing property; Exclusive, ReadOnly and the
	/// initialization flag share one bit-field.
	/// </summary>
	[Observable]
    public class DaoDataControlHelper : UserControl
    {

        /// <summary>
        /// Bit values let the three booleans be set independently in PropertiesState; for example,
        /// Exclusive plus ReadOnly gives 3.
        /// </summary>
        [Flags]
		private enum DaoDataControlProperties
		{
			None = 0,
			Exclusive = 1,
			ReadOnly = 1 << 1,
			OnInitialization = 1 << 2
		}

		/// <summary>
		/// An empty recordset exists from construction, so Recordset is non-null until
		/// RefreshResultSet clears it for missing strings.
		/// </summary>
		public DaoDataControlHelper() : base()
        {
            this.Recordset = new DAORecordSetHelper();
        }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		public string ConnectionString { get; set; }
        /// <summary>
        /// Only the four values accepted by IsValidConnect can be stored; null or any other text
        /// throws NotSupportedException and leaves the previous value and connection string
        /// unchanged.
        /// </summary>
        public string Connect 
        {
            get { return this.ConnectInternal; }
            set {
                if (IsValidConnect(value))
                {
                    this.ConnectInternal = value;
                    this.UpdateConnectionString();
                }
                else
                    throw new System.NotSupportedException("Connect value is not valid");
            } 
        }

        public string DatabaseName 
        {
            get => DatabaseNameInternal;
            set
            {
                DatabaseNameInternal = value;
                this.UpdateConnectionString();
            }
        }

        public string DataSourceName 
        {
            get => DataSourceNameInternal;
            set 
            {
                DataSourceNameInternal = value;
                this.UpdateConnectionString();
            } 
        }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
        public int DefaultType { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		public EmulationType EmulationType { get; set; }

        /// <summary>
        /// Only records the flag; the code shown never reads Exclusive or ReadOnly when building
        /// the connection or opening the recordset.
        /// </summary>
        public bool Exclusive
        {
            get
            {
                return this.PropertiesState.HasFlag(DaoDataControlProperties.Exclusive);
            }
            set
            {
                if (value)
                {
                    this.PropertiesState |= DaoDataControlProperties.Exclusive;
                }
                else
                {
                    this.PropertiesState &= ~(DaoDataControlProperties.Exclusive);
                }
            }
        }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		public int Options { get; set; }

        public string Password 
        {
            get => PasswordInternal;
            set 
            {
                PasswordInternal = value;
                this.UpdateConnectionString();
            } 
        }

        public bool ReadOnly
        {
            get
            {
                return this.PropertiesState.HasFlag(DaoDataControlProperties.ReadOnly);
            }
            set
            {
                if (value)
                {
                    this.PropertiesState |= DaoDataControlProperties.ReadOnly;
                }
                else
                {
                    this.PropertiesState &= ~(DaoDataControlProperties.ReadOnly);
                }
            }
        }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		public DAORecordSetHelper Recordset { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		public int RecordsetType { get; set; }

        public string RecordSource 
        {
            get => RecordSourceInternal;
            set 
            {
                RecordSourceInternal = value;
                this.UpdateConnectionString();
            } 
        }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		public EventHandler Reposition { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		public string SqlSelectQuery { get; set; }

        public string UserName 
        {
            get => UserNameInternal;
            set 
            {
                UserNameInternal = value;
                this.UpdateConnectionString();
            } 
        }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		private string ConnectInternal { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		private string DatabaseNameInternal { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		private string DataSourceNameInternal { get; set; }

        /// <summary>
        /// While true, UpdateConnectionString, RefreshResultSet and OnReposition return early
        /// without doing anything.
        /// </summary>
        private bool OnInitialization
        {
            get
            {
                return this.PropertiesState.HasFlag(DaoDataControlProperties.OnInitialization);
            }
            set
            {
                if (value)
                {
                    this.PropertiesState |= DaoDataControlProperties.OnInitialization;
                }
                else
                {
                    this.PropertiesState &= ~(DaoDataControlProperties.OnInitialization);
                }
            }
        }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		private string PasswordInternal { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		private DaoDataControlProperties PropertiesState { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		private string RecordSourceInternal { get; set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Intercepted]
		private string UserNameInternal { get; set; }

		public void BeginInit()
		{
			this.OnInitialization = true;
        }

		/// <summary>
		/// Clears the flag before rebuilding, because UpdateConnectionString does nothing while the
		/// flag is set.
		/// </summary>
		public void EndInit()
		{
			this.OnInitialization = false;
			this.UpdateConnectionString();
        }

        /// <summary>
        /// Setters only rebuild strings; the recordset is reopened only through this call.
        /// </summary>
        public void Refresh()
        {
            this.RefreshResultSet();
        }


        /// <summary>
        /// Suppressed during initialization, so the handler does not run while settings are
        /// incomplete or the recordset is being reconfigured.
        /// </summary>
        protected virtual void OnReposition()
        {
            if (!this.OnInitialization)
            {
                this.Reposition?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// A relative name resolves against the application base path; for example, "data\db.mdb"
        /// becomes that base path joined with "data\db.mdb". A rooted path is used unchanged.
        /// </summary>
        private string GetDbFileLocation()
        {
            string dbFileLocation;
			if (!Path.IsPathRooted(this.DatabaseName))
			{
				dbFileLocation = Path.Combine(PlatformServices.Default.Application.ApplicationBasePath, this.DatabaseName);
			}
			else
			{
				dbFileLocation = this.DatabaseName;
			}
            return dbFileLocation;
        }

        /// <summary>
        /// A RecordSource without a space, such as "Customers", becomes "SELECT * FROM Customers";
        /// one containing a space is used verbatim as the query.
        /// </summary>
        private void HandleSelectQuery()
        {
            this.SqlSelectQuery = this.IsSingleTable() ? this.RecordSource : "SELECT * FROM " + this.RecordSource;
        }

        private bool IsSingleTable()
        {
            return this.RecordSource.IndexOf(" ", StringComparison.Ordinal) != -1;
        }

        /// <summary>
        /// Compares lowercase text, so "ACCESS" and "SqlServer" are accepted; these match the cases
        /// in UpdateConnectionString.
        /// </summary>
        private bool IsValidConnect(string value)
        {
            string lower = value?.ToLower();
            return string.Equals(lower, "access", StringComparison.Ordinal)
                   || string.Equals(lower, "access 2000;", StringComparison.Ordinal)
                   || string.Equals(lower, "ms access", StringComparison.Ordinal)
                   || string.Equals(lower, "sqlserver", StringComparison.Ordinal);
        }

		/// <summary>
		/// The old recordset is closed before either branch, so a failed precondition leaves
		/// Recordset null rather than open with stale values.
		/// </summary>
		private void RefreshResultSet()
		{
            if(this.OnInitialization)
                return;
            this.Recordset?.Close();
			if (string.IsNullOrEmpty(this.ConnectionString) || string.IsNullOrEmpty(this.SqlSelectQuery))
			{
				this.Recordset = null;
				return;
			}

			// Raising the flag while the recordset's ConnectionString and Source are assigned
			// makes any UpdateConnectionString or OnReposition on this control return early. It is
			// cleared before Open so that the OnReposition call at the end actually raises the
			// event.
			this.OnInitialization = true;
            if (this.Recordset == null)
                this.Recordset = new DAORecordSetHelper();
            this.Recordset.ConnectionString = this.ConnectionString;
			this.Recordset.Source = this.SqlSelectQuery;
			this.OnInitialization = false;
            this.Recordset.Open();
            this.OnReposition();
		}

        private void UpdateConnectionString()
        {
            // Setters run in any order during initialization, so rebuilding is deferred until
            // values are complete; EndInit rebuilds then.
            if(this.OnInitialization)
                return;
            // With Connect null, as it is before first assignment, no case matches and
            // ConnectionString keeps its previous value.
            switch (this.Connect?.ToLower(CultureInfo.InvariantCulture))
            {
                case "access":
                case "access 2000;":
                case "ms access":
                    UpdateConnectionStringGivenAccessDataBase();
                    break;
                case "sqlserver":
                    UpdateConnectionStringGivenSqlServer();
                    break;
            }
        }
		/// <summary>
		/// Does nothing unless both DatabaseName and RecordSource are set, so partial settings
		/// leave ConnectionString and SqlSelectQuery unchanged.
		/// </summary>
		private void UpdateConnectionStringGivenAccessDataBase()
		{
			string dbFileLocation = string.Empty;

			if (!string.IsNullOrEmpty(this.DatabaseName) && !string.IsNullOrEmpty(this.RecordSource))
			{
				dbFileLocation = this.GetDbFileLocation();

				// A missing file throws out of whichever setter or EndInit call triggered the
				// rebuild, after writing a trace line.
				if (!File.Exists(dbFileLocation))
				{
					Trace.WriteLine("Couldn't find file " + this.DatabaseName + "'in method: UpdateConnectionStringGivenAccessDataBase");
					throw new InvalidOperationException("Couldn't find file " + this.DatabaseName + "'");
				}

				// With an empty password, the Jet password key is left out of the string.
				if (string.IsNullOrEmpty(this.Password))
                {
                    this.ConnectionString = "Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + dbFileLocation + ";";
                }
				else
				{
                    this.ConnectionString = "Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + dbFileLocation + ";JET OLEDB:Database Password=" + this.Password + ";";
				}

				this.HandleSelectQuery();
			}
		}

        /// <summary>
        /// Needs DatabaseName, DataSourceName, UserName and RecordSource; Password may be empty and
        /// is then written as an empty value.
        /// </summary>
        private void UpdateConnectionStringGivenSqlServer()
        {
            if (!string.IsNullOrEmpty(this.DatabaseName) && !string.IsNullOrEmpty(this.DataSourceName) && 
                !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.RecordSource))
            {
                // For example, server "srv", catalog "db", user "u" and password "p" give
                // "Provider=SQLOLEDB;Data Source=srv;Initial Catalog=db;User ID=u; Password=p;".
                this.ConnectionString =
                    "Provider=SQLOLEDB;" +
                    "Data Source=" + this.DataSourceName + ";" + 
                    "Initial Catalog=" + this.DatabaseName + ";" + 
                    "User ID=" + this.UserName + ";" +
                    " Password=" + this.Password + ";";

                this.HandleSelectQuery();
            }
        }
    }
}
#pragma warning restore CA1303
