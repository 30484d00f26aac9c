/*
 * Adds this bundle's mappers and observable wrappers to the catalogs it is given. Mappers are
 * gathered from a DTO assembly loaded by name, while wrappers pair the DAO and ADO record set
 * helper types with their wrapper types and add one wrapper factory type.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Miberia.Web.VBUC.ObservableWrappers.Factories;
using Miberia.WebMap.Common.Core;
using Miberia.WebMap.Common.Core.ObservableWrapper;
using Miberia.WebMap.Common.Messaging;
using UpgradeHelpers.DB.ADO;
using UpgradeHelpers.DB.DAO;
using AssemblyRegistration = Miberia.WebMap.Common.Core.AssemblyRegistration;

namespace Miberia.Web.BundleVBUC
{
    public class Registrations : IRegistration
    {
        public void RegisterMappers(IMapperCatalog catalog, ILogger logger)
        {
            // Loading by simple name needs the DTO assembly to be resolvable at runtime, because
            // Assembly.Load throws when it cannot find it.
            AssemblyRegistration.RegisterMappers(Assembly.Load("Miberia.Web.BundleVBUC.DTO"), logger, catalog);
        }

        public void RegisterWrappers(IObservableWrapperCatalog catalog)
        {
            catalog.Register<DAORecordSetHelper, VBUC.ObservableWrappers.DaoRecordSetHelperObservableWrapper>();
            catalog.Register<ADORecordSetHelper, VBUC.ObservableWrappers.AdoRecordSetHelperObservableWrapper>();

            catalog.RegisterFactory<WeakDictionaryWrapperFactory>();
        }
    }
}
