/*
 * Keeps an ADORecordSetHelper in step with a list of Binding objects, moving values between the
 * recordset's current row and the bound controls. Bound controls send edits through PullChange,
 * which converts each value to the column's .NET type before writing it into the current row. Each
 * AfterMove of the recordset runs PushChanges, which sends the new row's values back to every
 * binding. The navigation delegates, the ConnectionString setter and Refresh drive the recordset.
 * Every property records its changes in bit flags, and the serialization overrides at the end read
 * those flags to report changed properties and references.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization;
using UpgradeHelpers.DB;
using UpgradeHelpers.DB.ADO;
using Miberia.WebMap.Common.Attributes;
using System.Collections.Generic;
using Miberia.WebMap.Common.Core;
using Miberia.WebMap.Common.Core.Context;

// NOTE
// - ConnectionString sets on ADORecordSet so no need to be configure the recordset after the datacontrol.

namespace Miberia.Web.VBUC
{
    /// <summary>
    /// The Recordset property is the shared state for navigation, binding and sync code. Replace it
    /// through UpdateRecordSet so that the AfterMove hookup carries over to the new recordset.
    /// </summary>
    [Observable]
    public class ADODataControlHelper : UserControl, IBindingSource
    {
        /// <summary>
        /// These are backing fields for the intercepted properties below. Outside the accessors,
        /// the class reads and writes them only through those properties, which keeps the dirty and
        /// loaded bits current.
        /// </summary>
        private CursorLocationEnum cursorLocation;
        private string databaseName;
        private string factoryName;
        private string userName;
        private string password;
        private int queryTimeout;
        private CommandType queryType;
        private ADORecordSetHelper recordset;
        private string recordSource;
        private LockTypeEnum lockType;
        /// <summary>
        /// These hold the four navigation delegates, which are backed by slots 0 to 3 of the
        /// reference array.
        /// </summary>
        private EventHandler firstClick;
        private EventHandler lastClick;
        private EventHandler nextClick;
        private EventHandler previousClick;
        private IList<Binding> bindingsInternal;
        private string connectionStringInternal;

        /// <summary>
        /// The recordset is created before the handlers are added. Each navigation delegate starts
        /// out holding its internal handler, so invoking FirstClick and the others moves the
        /// recordset. Bindings is not read here, so AfterMove is not hooked until the list is first
        /// requested.
        /// </summary>
        public ADODataControlHelper()
        {
            Recordset = new ADORecordSetHelper();

            // Using += on a delegate-typed property reads the getter, combines the handlers and
            // writes the result back through the setter. Each of these four lines therefore marks
            // its property both dirty and loaded.
            PreviousClick += B_prev_Click;
            NextClick += B_next_Click;
            FirstClick += B_first_Click;
            LastClick += B_last_Click;

            Name = nameof(ADODataControlHelper);
        }

        #region IObjectWithBindings

        /// <summary>
        /// The getter creates the list lazily, and only at that moment attaches PushChanges to the
        /// recordset's AfterMove. The setter stores the list without touching AfterMove.
        /// </summary>
        public IList<Binding> Bindings
        {
            get
            {
                if (BindingsInternal == null)
                {
                    BindingsInternal = new List<Binding>();
                    // The cast is needed because PushChanges is an explicit interface
                    // implementation, which cannot be reached through this otherwise.
                    Recordset.AfterMove += ((IBindingSource)this).PushChanges;
                }

                return BindingsInternal;
            }
            set => BindingsInternal = value;
        }

        #endregion

        #region IBindingSource

        /// <summary>
        /// Adding goes through the Bindings getter, so the first added binding also hooks
        /// AfterMove.
        /// </summary>
        public void AddBinding(Binding binding)
        {
            Bindings.Add(binding);
        }

        /// <summary>
        /// Removing also goes through the Bindings getter. Calling it before any binding exists
        /// still creates the list and hooks AfterMove.
        /// </summary>
        public void RemoveBinding(Binding binding)
        {
            Bindings.Remove(binding);
        }

        /// <summary>
        /// Writes a bound control's value into the current row under dataMember. Example: for an
        /// Int32 column, "42" becomes the integer 42, while "abc" fails conversion and becomes
        /// DBNull. If the row already holds 42, the first case writes nothing. A null value skips
        /// the column type lookup entirely.
        /// </summary>
        void IBindingSource.PullChange(string dataMember, object newValue)
        {
            // NOTE All the object are text because came from WinForms, but the RecordSet works with .NET objects, try to convert, if not set to DBNull
            newValue = newValue == null ? DBNull.Value : GetValueForType(newValue, GetColumnType(dataMember));
            // Values are compared with Equals, so an unchanged value leaves the row as it is.
            var valueMustBeUpdated = !Equals(Recordset.CurrentRow[dataMember], newValue);
            if (valueMustBeUpdated)
            {
                Recordset.CurrentRow[dataMember] = newValue;
            }
        }

        /// <summary>
        /// Runs as the AfterMove handler, and the sender and e arguments are ignored. For each
        /// binding, it reads the value stored under that binding's DataMember in the new current
        /// row.
        /// </summary>
        void IBindingSource.PushChanges(object sender, EventArgs e)
        {
            foreach (var itemBinding in Bindings)
            {
                // The raw row value goes to the binding unconverted, whereas PullChange converts
                // values in the other direction.
                var valueForBinding = Recordset.CurrentRow[itemBinding.DataMember];
                itemBinding.PushData(valueForBinding);
            }
        }
         
        #endregion

        /// <summary>
        /// Runs the sync again with the current ConnectionString and RecordSource. If RecordSource
        /// is empty, only the connection string is copied and nothing is opened.
        /// </summary>
        public void Refresh()
        {
            SyncRecordset();
        }

        /// <summary>
        /// Replaces the recordset. When either the current recordset or rs is null, nothing
        /// happens. The AfterMove delegate is copied before Recordset is overwritten, because
        /// otherwise PushChanges would no longer run on moves of the new recordset.
        /// </summary>
        public void UpdateRecordSet(ADORecordSetHelper rs)
        {
            if (Recordset != null && rs != null)
            {
                // If the recordset is updated, use same event handler for push changes
                rs.AfterMove = Recordset.AfterMove;

                Recordset = rs;

                // Calls the recordset's own Refresh, not this control's. As a result, this
                // control's ConnectionString and RecordSource are not applied to rs.
                Recordset.Refresh();
            }
        }

        #region PublicProperties

        /// <summary>
        /// The setter stores the value through ConnectionStringInternal, which carries the dirty
        /// bit, and only then syncs. The order matters because SyncRecordset reads ConnectionString
        /// back. If RecordSource is already set, this opens the recordset.
        /// </summary>
        public string ConnectionString
        {
            get => ConnectionStringInternal;
            set
            {
                ConnectionStringInternal = value;
                SyncRecordset();
            }
        }

        /// <summary>
        /// Shows the pattern shared by the value properties. The getter calls Track and then
        /// returns the field. The setter sets the property's dirty bit, calls Track, ORs 0x2 into
        /// the control flag, and then stores the value. This property uses dirty bit 0.
        /// </summary>
        [Intercepted]
        public CursorLocationEnum CursorLocation
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return cursorLocation;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_CursorLocation);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                cursorLocation = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 1. A set always marks the bit, whether or not the new value differs from
        /// the old one.
        /// </summary>
        [Intercepted]
        public string DatabaseName
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return databaseName;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_DatabaseName);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                databaseName = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 2, following the same pattern as CursorLocation.
        /// </summary>
        [Intercepted]
        public string FactoryName
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return factoryName;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_FactoryName);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                factoryName = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 13.
        /// </summary>
        [Intercepted]
        public string UserName
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return userName;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_UserName);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                userName = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 7. The value is kept as a plain string field, like the other value
        /// properties.
        /// </summary>
        [Intercepted]
        public string Password
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return password;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_Password);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                password = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 9.
        /// </summary>
        [Intercepted]
        public int QueryTimeout
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return queryTimeout;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_QueryTimeout);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                queryTimeout = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 10.
        /// </summary>
        [Intercepted]
        public CommandType QueryType
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return queryType;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_QueryType);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                queryType = value;
            }
        }

        /// <summary>
        /// Reference-typed properties work differently from value properties. While the loaded bit
        /// is clear, the getter fetches the value from slot 4 of the reference array and then
        /// caches it in the field. The setter marks the property dirty only when SetNonObservable
        /// returns true. It always sets the loaded bit, so the next get reads the field.
        /// </summary>
        [Intercepted]
        public ADORecordSetHelper Recordset
        {
            get
            {
                if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_Recordset) == 0u)
                {
                    // After the flag-clearing override resets the loaded bits, the next read
                    // fetches the recordset again from slot 4.
                    recordset = CoreContext.Services.Instrumentation.GetNonObservable<ADORecordSetHelper>(this, _Miberia_References, 4);
                    _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_Recordset);
                }
                return recordset;
            }
            set
            {
                // The old value passed here is the field itself, not the getter. A set made before
                // any get therefore passes whatever the field currently holds.
                if (CoreContext.Services.Instrumentation.SetNonObservable<ADORecordSetHelper>(this, _Miberia_References, 4, recordset, value))
                {
                    _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_Recordset);
                }
                _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_Recordset);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                recordset = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 12. SyncRecordset reads this value, but setting it alone does not trigger
        /// a sync; only the ConnectionString setter and Refresh do that.
        /// </summary>
        [Intercepted]
        public string RecordSource
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return recordSource;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_RecordSource);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                recordSource = value;
            }
        }

        /// <summary>
        /// Uses dirty bit 5.
        /// </summary>
        [Intercepted]
        public LockTypeEnum LockType
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return lockType;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_LockType);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                lockType = value;
            }
        }

        /// <summary>
        /// Uses slot 0, loaded bit 0 and dirty bit 3.
        /// </summary>
        [Intercepted]
        public EventHandler FirstClick
        {
            get
            {
                if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_FirstClick) == 0u)
                {
                    firstClick = CoreContext.Services.Instrumentation.GetNonObservable<EventHandler>(this, _Miberia_References, 0);
                    _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_FirstClick);
                }
                return firstClick;
            }
            set
            {
                if (CoreContext.Services.Instrumentation.SetNonObservable<EventHandler>(this, _Miberia_References, 0, firstClick, value))
                {
                    _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_FirstClick);
                }
                _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_FirstClick);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                firstClick = value;
            }
        }

        /// <summary>
        /// Uses slot 1, loaded bit 1 and dirty bit 4.
        /// </summary>
        [Intercepted]
        public EventHandler LastClick
        {
            get
            {
                if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_LastClick) == 0u)
                {
                    lastClick = CoreContext.Services.Instrumentation.GetNonObservable<EventHandler>(this, _Miberia_References, 1);
                    _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_LastClick);
                }
                return lastClick;
            }
            set
            {
                if (CoreContext.Services.Instrumentation.SetNonObservable<EventHandler>(this, _Miberia_References, 1, lastClick, value))
                {
                    _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_LastClick);
                }
                _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_LastClick);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                lastClick = value;
            }
        }

        /// <summary>
        /// Uses slot 2, loaded bit 2 and dirty bit 6.
        /// </summary>
        [Intercepted]
        public EventHandler NextClick
        {
            get
            {
                if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_NextClick) == 0u)
                {
                    nextClick = CoreContext.Services.Instrumentation.GetNonObservable<EventHandler>(this, _Miberia_References, 2);
                    _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_NextClick);
                }
                return nextClick;
            }
            set
            {
                if (CoreContext.Services.Instrumentation.SetNonObservable<EventHandler>(this, _Miberia_References, 2, nextClick, value))
                {
                    _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_NextClick);
                }
                _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_NextClick);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                nextClick = value;
            }
        }

        /// <summary>
        /// Uses slot 3, loaded bit 3 and dirty bit 8.
        /// </summary>
        [Intercepted]
        public EventHandler PreviousClick
        {
            get
            {
                if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_PreviousClick) == 0u)
                {
                    previousClick = CoreContext.Services.Instrumentation.GetNonObservable<EventHandler>(this, _Miberia_References, 3);
                    _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_PreviousClick);
                }
                return previousClick;
            }
            set
            {
                if (CoreContext.Services.Instrumentation.SetNonObservable<EventHandler>(this, _Miberia_References, 3, previousClick, value))
                {
                    _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_PreviousClick);
                }
                _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_PreviousClick);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                previousClick = value;
            }
        }
        #endregion

        #region PrivateProperties

        /// <summary>
        /// Uses slot 5, loaded bit 5 and dirty bit 14. The Bindings getter relies on a null result
        /// here to decide when to create the list and hook AfterMove.
        /// </summary>
        [Intercepted]
        private IList<Binding> BindingsInternal
        {
            get
            {
                if ((_Miberia_LoadedFlag_0 & _Miberia_Loaded_BindingsInternal) == 0u)
                {
                    bindingsInternal = CoreContext.Services.Instrumentation.GetNonObservable<IList<Binding>>(this, _Miberia_References, 5);
                    _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_BindingsInternal);
                }
                return bindingsInternal;
            }
            set
            {
                if (CoreContext.Services.Instrumentation.SetNonObservable<IList<Binding>>(this, _Miberia_References, 5, bindingsInternal, value))
                {
                    _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_BindingsInternal);
                }
                _Miberia_LoadedFlag_0 = (_Miberia_LoadedFlag_0 | _Miberia_Loaded_BindingsInternal);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                bindingsInternal = value;
            }
        }

        /// <summary>
        /// Holds the value behind ConnectionString, so the public setter can add the sync step
        /// while dirty tracking stays here. It uses dirty bit 15, the highest bit in use. Changes
        /// are reported under this name, not under ConnectionString.
        /// </summary>
        [Intercepted]
        private string ConnectionStringInternal
        {
            get
            {
                CoreContext.Services.Instrumentation.Track(this);
                return connectionStringInternal;
            }
            set
            {
                _Miberia_DirtyFlag_0 = (_Miberia_DirtyFlag_0 | _Miberia_Dirty_ConnectionStringInternal);
                CoreContext.Services.Instrumentation.Track(this);
                _Miberia_ControlFlag = (_Miberia_ControlFlag | 0x2);
                connectionStringInternal = value;
            }
        }

        #endregion

        #region InternalHandlers

        /// <summary>
        /// Moves only when at least one record exists, so an empty recordset is left as it is.
        /// </summary>
        internal void B_first_Click(object eventSender, EventArgs eventArgs)
        {
            if (Recordset.RecordCount > 0)
            {
                Recordset.MoveFirst();
            }
        }

        /// <summary>
        /// Uses the same guard as the first-record handler: a RecordCount of 0 means no move.
        /// </summary>
        internal void B_last_Click(object eventSender, EventArgs eventArgs)
        {
            if (Recordset.RecordCount > 0)
            {
                Recordset.MoveLast();
            }
        }

        /// <summary>
        /// When CanMoveNext is false, nothing happens, so no exception is raised at the end of the
        /// data.
        /// </summary>
        internal void B_next_Click(object eventSender, EventArgs eventArgs)
        {
            if (Recordset.CanMoveNext)
            {
                Recordset.MoveNext();
            }
        }

        /// <summary>
        /// Mirrors the next-record handler, guarding the move with CanMovePrevious.
        /// </summary>
        internal void B_prev_Click(object eventSender, EventArgs eventArgs)
        {
            if (Recordset.CanMovePrevious)
            {
                Recordset.MovePrevious();
            }
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Resolves dataMember to an index first, and then uses that index on the column list to
        /// read the DataType.
        /// </summary>
        private Type GetColumnType(string dataMember)
        {
            var columns = Recordset.GetColumns();
            var columnIndex = Recordset.GetColumnIndexByName(dataMember);
            return columns[columnIndex].DataType;
        }

        /// <summary>
        /// Any conversion exception is caught and turned into DBNull, so an unconvertible value
        /// clears the column instead of throwing. Convert.ChangeType uses the current culture, so
        /// "3,5" and "3.5" convert to Double differently depending on the culture.
        /// </summary>
        private object GetValueForType(object value, Type typeToConvert)
        {
            try
            {
                return Convert.ChangeType(value, typeToConvert);
            }
            catch
            {
                return Convert.DBNull;
            }
        }

        /// <summary>
        /// Called from SyncRecordset only when the recordset is opened. The connection state is
        /// read before Close, so the reopen decision reflects the connection as it was before
        /// closing.
        /// </summary>
        private void OpenActiveConnection()
        {
            // If is open, it means that the recordset has an open connection and should be closed for rebind
            var includeActiveConnection = Recordset.ActiveConnection.State == ConnectionState.Open;
            // It includes an close connection because it is needed to re-open the recordset
            Recordset.Close();

            // It calls open in the connection only if it was active.
            if (includeActiveConnection)
            {
                try
                {
                    Recordset.ActiveConnection.Open();
                }
                catch (Exception ex)
                {
                    // Only the message is traced and the exception stops here. SyncRecordset then
                    // still sets Source and calls Open.
                    Trace.TraceError("Problem while trying to reopen the active connection when synchronizing the RecorSet. Error details " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Works in a fixed order: connection string first, then, if RecordSource is non-empty,
        /// close and reopen if needed, set Source, and Open. Example: if ConnectionString is "A"
        /// and the recordset already has "A", there is no copy. If RecordSource is empty, nothing
        /// opens. If RecordSource is "T" and the recordset is opened, it closes, reopens the
        /// connection if needed, sets Source to "T" and opens. An empty ConnectionString leaves the
        /// recordset's own value unchanged.
        /// </summary>
        private void SyncRecordset()
        {
            if (null != Recordset)
            {
                // A changed ConnectionString reaches the recordset, also one that already has one.
                if (!String.IsNullOrEmpty(ConnectionString) && Recordset.ConnectionString != ConnectionString)
                {
                    Recordset.ConnectionString = ConnectionString;
                }

                // Set also CommandText
                if (!String.IsNullOrEmpty(RecordSource))
                {
                    // If the recordset it was open, it do a reopen with the new connection. 
                    if (Recordset.Opened)
                    {
                        // Runs only if the recordset is already open, so the Open below starts
                        // from a closed recordset.
                        OpenActiveConnection();
                    }

                    // At this point the recordset is opened with the possible new command text
                    Recordset.Source = RecordSource;
                    // Opens with whatever connection string the recordset holds at this point,
                    // which may be one set earlier outside this control.
                    Recordset.Open();
                }
            }
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// A plain field outside the dirty and loaded tracking, so it is never reported as a
        /// change.
        /// </summary>
        private bool _disposed = false; // To detect redundant calls

        /// <summary>
        /// Second and later calls return at once. The recordset is closed only when disposing is
        /// true, and reading Recordset here may still fetch it from slot 4 if it was not loaded.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                Recordset?.Close();
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        // This code added to correctly implement the disposable pattern.
        public new void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Yields the base names first, then one name per set dirty bit in ascending bit order.
        /// Example: flags equal to 0x1002 (bits 1 and 12) yield DatabaseName and then RecordSource.
        /// </summary>
        protected override IEnumerable<string> _Miberia_GetChanges()
        {
            foreach (var baseProp in base._Miberia_GetChanges())
            {
                yield return baseProp;
            }
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_CursorLocation) != 0)
                yield return nameof(CursorLocation);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_DatabaseName) != 0)
                yield return nameof(DatabaseName);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_FactoryName) != 0)
                yield return nameof(FactoryName);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_FirstClick) != 0)
                yield return nameof(FirstClick);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_LastClick) != 0)
                yield return nameof(LastClick);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_LockType) != 0)
                yield return nameof(LockType);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_NextClick) != 0)
                yield return nameof(NextClick);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_Password) != 0)
                yield return nameof(Password);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_PreviousClick) != 0)
                yield return nameof(PreviousClick);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_QueryTimeout) != 0)
                yield return nameof(QueryTimeout);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_QueryType) != 0)
                yield return nameof(QueryType);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_Recordset) != 0)
                yield return nameof(Recordset);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_RecordSource) != 0)
                yield return nameof(RecordSource);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_UserName) != 0)
                yield return nameof(UserName);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_BindingsInternal) != 0)
                yield return nameof(BindingsInternal);
            if ((_Miberia_DirtyFlag_0 & _Miberia_Dirty_ConnectionStringInternal) != 0)
                yield return nameof(ConnectionStringInternal);
        }

        /// <summary>
        /// Names not listed here, including the public ConnectionString, fall through to the base
        /// class.
        /// </summary>
        protected override bool _Miberia_HasChanges(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(CursorLocation): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_CursorLocation) != 0;
                case nameof(DatabaseName): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_DatabaseName) != 0;
                case nameof(FactoryName): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_FactoryName) != 0;
                case nameof(FirstClick): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_FirstClick) != 0;
                case nameof(LastClick): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_LastClick) != 0;
                case nameof(LockType): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_LockType) != 0;
                case nameof(NextClick): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_NextClick) != 0;
                case nameof(Password): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_Password) != 0;
                case nameof(PreviousClick): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_PreviousClick) != 0;
                case nameof(QueryTimeout): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_QueryTimeout) != 0;
                case nameof(QueryType): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_QueryType) != 0;
                case nameof(Recordset): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_Recordset) != 0;
                case nameof(RecordSource): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_RecordSource) != 0;
                case nameof(UserName): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_UserName) != 0;
                case nameof(BindingsInternal): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_BindingsInternal) != 0;
                case nameof(ConnectionStringInternal): return (_Miberia_DirtyFlag_0 & _Miberia_Dirty_ConnectionStringInternal) != 0;
            }
            return base._Miberia_HasChanges(propertyName);
        }


        /// <summary>
        /// Adds one entry per reference-typed property to the base map, keyed by property name.
        /// </summary>
        protected override Miberia.WebMap.Common.Core.ReferenceMap _Miberia_GetReferenceMap(Miberia.WebMap.Common.Core.ReferenceMap refs)
        {
            base._Miberia_GetReferenceMap(refs);
            // Slots 0 to 5 follow the same property order as the loaded flags and must stay in
            // step with _Miberia_References, which holds exactly six entries.
            refs[nameof(FirstClick)] = _Miberia_References[0];
            refs[nameof(LastClick)] = _Miberia_References[1];
            refs[nameof(NextClick)] = _Miberia_References[2];
            refs[nameof(PreviousClick)] = _Miberia_References[3];
            refs[nameof(Recordset)] = _Miberia_References[4];
            refs[nameof(BindingsInternal)] = _Miberia_References[5];
            return refs;
        }


        /// <summary>
        /// Clears all three flag words only when the object is not new or is still referenced; a
        /// new object with RefCount 0 keeps its flags. Clearing the loaded bits makes every
        /// reference property fetch again from its slot on the next read.
        /// </summary>
        protected override void _Miberia_CleanChanges()
        {
            if (!IsNew || RefCount > 0)
            {
                _Miberia_DirtyFlag_0 = 0;
                _Miberia_LoadedFlag_0 = 0;
                _Miberia_ControlFlag = 0;
            }
            base._Miberia_CleanChanges();
        }


        /// <summary>
        /// Reads each reference property through its getter, so any property not yet loaded is
        /// fetched from its slot as a side effect. Null results from GetAsObservable are skipped,
        /// so at most six items follow the base references.
        /// </summary>
        protected override IEnumerable<IObservable> _Miberia_GetReferences()
        {
            foreach (var baseRef in base._Miberia_GetReferences())
            {
                yield return baseRef;
            }
            IObservable ref_FirstClick = CoreContext.Services.Instrumentation.GetAsObservable(this.FirstClick);
            if (ref_FirstClick != null) yield return ref_FirstClick;
            IObservable ref_LastClick = CoreContext.Services.Instrumentation.GetAsObservable(this.LastClick);
            if (ref_LastClick != null) yield return ref_LastClick;
            IObservable ref_NextClick = CoreContext.Services.Instrumentation.GetAsObservable(this.NextClick);
            if (ref_NextClick != null) yield return ref_NextClick;
            IObservable ref_PreviousClick = CoreContext.Services.Instrumentation.GetAsObservable(this.PreviousClick);
            if (ref_PreviousClick != null) yield return ref_PreviousClick;
            IObservable ref_Recordset = CoreContext.Services.Instrumentation.GetAsObservable(this.Recordset);
            if (ref_Recordset != null) yield return ref_Recordset;
            IObservable ref_BindingsInternal = CoreContext.Services.Instrumentation.GetAsObservable(this.BindingsInternal);
            if (ref_BindingsInternal != null) yield return ref_BindingsInternal;
        }

        #endregion

        #region Dirty Flags

        /// <summary>
        /// There is one bit per tracked property, using 16 of the 32 bits. Adding a property means
        /// adding a new bit here plus matching lines in the change-listing and change-query
        /// overrides.
        /// </summary>
        private uint _Miberia_DirtyFlag_0 = 0;
        private const uint _Miberia_Dirty_CursorLocation = 1 << 0;
        private const uint _Miberia_Dirty_DatabaseName = 1 << 1;
        private const uint _Miberia_Dirty_FactoryName = 1 << 2;
        private const uint _Miberia_Dirty_FirstClick = 1 << 3;
        private const uint _Miberia_Dirty_LastClick = 1 << 4;
        private const uint _Miberia_Dirty_LockType = 1 << 5;
        private const uint _Miberia_Dirty_NextClick = 1 << 6;
        private const uint _Miberia_Dirty_Password = 1 << 7;
        private const uint _Miberia_Dirty_PreviousClick = 1 << 8;
        private const uint _Miberia_Dirty_QueryTimeout = 1 << 9;
        private const uint _Miberia_Dirty_QueryType = 1 << 10;
        private const uint _Miberia_Dirty_Recordset = 1 << 11;
        private const uint _Miberia_Dirty_RecordSource = 1 << 12;
        private const uint _Miberia_Dirty_UserName = 1 << 13;
        private const uint _Miberia_Dirty_BindingsInternal = 1 << 14;
        private const uint _Miberia_Dirty_ConnectionStringInternal = 1 << 15;


        #endregion

        #region Loaded Flags

        /// <summary>
        /// Only reference-typed properties have a loaded bit, and bit n corresponds to slot n of
        /// the reference array.
        /// </summary>
        private uint _Miberia_LoadedFlag_0 = 0;
        private const uint _Miberia_Loaded_FirstClick = 1 << 0;
        private const uint _Miberia_Loaded_LastClick = 1 << 1;
        private const uint _Miberia_Loaded_NextClick = 1 << 2;
        private const uint _Miberia_Loaded_PreviousClick = 1 << 3;
        private const uint _Miberia_Loaded_Recordset = 1 << 4;
        private const uint _Miberia_Loaded_BindingsInternal = 1 << 5;


        #endregion

        #region References

        /// <summary>
        /// Six slots, indexed 0 to 5 by the reference properties. NonSerialized keeps this field
        /// out of formatter-based serialization.
        /// </summary>
        [NonSerialized]
        private Identifier[] _Miberia_References = new Identifier[6];

        #endregion
    }
}
