/*
 * Checks that Registrations plugs its mappers and observable wrappers into the catalogs the host
 * uses. The mapper test turns a FlexGrid into a FlexGridDto. The wrapper test installs its catalog
 * on CoreContext instrumentation before registering, so GetAsObservable resolves through it.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging.Abstractions;
using Miberia.Web.BundleVBUC.DTO;
using Miberia.Web.VBUC;
using Miberia.Web.VBUC.ObservableWrappers;
using Miberia.WebMap.Common.Core.Context;
using Miberia.WebMap.Common.Core.ObservableWrapper;
using Miberia.WebMap.Common.Messaging;
using UpgradeHelpers.DB.ADO;
using UpgradeHelpers.DB.DAO;
using Xunit;

namespace Miberia.Web.BundleVBUC.Tests
{
    public class RegistrationsTests
    {
        [Fact]
        public void RegisterMappersRegistersTheFlexGridMapperThatMapsTitlesAndRows()
        {
            var catalog = new MapperCatalog();
            new Registrations().RegisterMappers(catalog, NullLogger.Instance);
            var grid = new FlexGrid { ColumnsCount = 2 };
            grid.SetCellValue(0, 0, "Name");
            grid.SetCellValue(1, 0, "Age");
            grid.AddItem("Bob\t25");

            var dto = (FlexGridDto)catalog.GetMapper(typeof(FlexGrid)).Map(grid);

            // Columns carries the header titles, Rows carries each data row as strings, and the
            // header row counts as one fixed row.
            Assert.Equal(new[] { "Name", "Age" }, dto.Columns);
            Assert.Equal(new[] { "Bob", "25" }, Assert.Single(dto.Rows));
            Assert.Equal(1, dto.FixedRows);
        }

        [Fact]
        public void RegisteredWrappersLetTheHostTrackRecordSetsAndWeakDictionaries()
        {
            var catalog = new ObservableWrapperCatalog();
            // The catalog must be installed before RegisterWrappers and GetAsObservable run, since
            // the lookups below go through CoreContext.Services.Instrumentation, whose catalog
            // this test replaces.
            CoreContext.Services.Instrumentation.Wrappers = catalog;
            new Registrations().RegisterWrappers(catalog);
            var instrumentation = CoreContext.Services.Instrumentation;
            var dao = new DAORecordSetHelper();
            var ado = new ADORecordSetHelper();
            var weak = new ConditionalWeakTable<string, object>();

            Assert.IsType<DaoRecordSetHelperObservableWrapper>(instrumentation.GetAsObservable(dao));
            Assert.IsType<AdoRecordSetHelperObservableWrapper>(instrumentation.GetAsObservable(ado));
            // A weak dictionary has no dedicated wrapper and gets the generic object wrapper.
            Assert.IsType<ObservableWrapper<object>>(instrumentation.GetAsObservable(weak));
        }
    }
}
