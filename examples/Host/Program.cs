// Does the host's part at start-up, then what a migrated form does: fills a FlexGrid from a SQLite
// table through the ADO data control, sorts it, and prints what the host would send to the client.
// Arguments: the SQLite file, the table, and optionally the column to sort by (0 by default).
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Miberia.Web.VBUC;
using Miberia.WebMap.Common.Core;
using Miberia.WebMap.Common.Core.Context;
using Miberia.WebMap.Common.Core.ObservableWrapper;
using Miberia.WebMap.Common.Messaging;
using UpgradeHelpers.DB.DAO;

namespace Miberia.Web.BundleVBUC.Host
{
    /// <summary>
    /// Runs once and exits: a missing first or second argument throws IndexOutOfRangeException
    /// before anything prints, and a third argument that is not a number makes int.Parse throw.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var mappers = new MapperCatalog();
            var wrappers = new ObservableWrapperCatalog();
            // Must come before the lookups below, because GetAsObservable searches this catalog
            // and would otherwise search the empty one it starts with.
            CoreContext.Services.Instrumentation.Wrappers = wrappers;
            var registrations = new Registrations();
            registrations.RegisterMappers(mappers, new ConsoleLogger());
            registrations.RegisterWrappers(wrappers);

            // Quotes the table name as an SQL identifier and doubles any double quote inside it,
            // so a table named a"b becomes "a""b".
            var data = new ADODataControlHelper { RecordSource = "SELECT * FROM \"" + args[1].Replace("\"", "\"\"") + "\"" };
            data.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + args[0] + ";";
            // A model whose exact type has no registered wrapper and no factory that accepts it
            // prints an empty wrapper, since a null concatenates as nothing.
            foreach (var model in new object[] { data.Recordset, new DAORecordSetHelper(), new ConditionalWeakTable<object, object>() })
            {
                Console.WriteLine("Wrapper of " + model.GetType().Name + ": " + CoreContext.Services.Instrumentation.GetAsObservable(model));
            }

            var columns = data.Recordset.GetColumns();
            var grid = new FlexGrid { ColumnsCount = columns.Length };
            for (var i = 0; i < columns.Length; i++)
            {
                grid.SetCellValue(i, 0, columns[i].ColumnName);
            }
            // Counts down from RecordCount instead of testing the current row, because a move past
            // the last row leaves the last row current; an empty table adds no rows.
            for (var left = data.Recordset.RecordCount; left > 0; left--)
            {
                grid.AddItem(string.Join("\t", data.Recordset.CurrentRow.ItemArray));
                data.NextClick(data, EventArgs.Empty);
            }
            grid.CurrentColumnIndex = args.Length > 2 ? int.Parse(args[2]) : 0;
            grid.Sort(FlexSortSettings.SortGenericAscending);

            var dto = mappers.GetMapper(typeof(FlexGrid)).Map(grid);
            Console.WriteLine("Grid DTO: " + JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = true }));
            Console.WriteLine("Changed grid properties: " + string.Join(", ", ((ITrackable)grid).GetChanges()));
        }

        /// <summary>
        /// Writes only the formatted text of each message, at every level, and offers no scopes.
        /// </summary>
        private class ConsoleLogger : ILogger
        {
            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                return true;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                Console.WriteLine(formatter(state, exception));
            }
        }
    }
}
