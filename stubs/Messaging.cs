// Stand-in for the host framework's messaging (Miberia.WebMap.Common.Messaging and the start-up
// registration in Miberia.WebMap.Common.Core): mappers turn a control into the DTO its client draws.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Miberia.WebMap.Common.Core.ObservableWrapper;
using Miberia.WebMap.Common.Messaging;

namespace Miberia.WebMap.Common.Messaging
{
    public interface IMapper
    {
        Type ModelType { get; }

        object Map(object model);
    }

    public interface IMapperCatalog
    {
        void Add(IMapper mapper);
    }

    public class MapperCatalog : IMapperCatalog
    {
        private readonly Dictionary<Type, IMapper> mappers = new Dictionary<Type, IMapper>();

        public void Add(IMapper mapper)
        {
            mappers[mapper.ModelType] = mapper;
        }

        public IMapper GetMapper(Type modelType)
        {
            IMapper mapper;
            return mappers.TryGetValue(modelType, out mapper) ? mapper : null;
        }
    }
}

namespace Miberia.WebMap.Common.Core
{
    /// <summary>
    /// What the host calls on a bundle at start-up.
    /// </summary>
    public interface IRegistration
    {
        void RegisterMappers(IMapperCatalog catalog, ILogger logger);

        void RegisterWrappers(IObservableWrapperCatalog catalog);
    }

    public static class AssemblyRegistration
    {
        /// <summary>
        /// Adds one instance of each public mapper class of the assembly to the catalog.
        /// </summary>
        public static void RegisterMappers(Assembly assembly, ILogger logger, IMapperCatalog catalog)
        {
            foreach (var type in assembly.GetExportedTypes())
            {
                if (type.IsClass && !type.IsAbstract && typeof(IMapper).IsAssignableFrom(type))
                {
                    var mapper = (IMapper)Activator.CreateInstance(type);
                    catalog.Add(mapper);
                    logger.LogInformation("Registered mapper {Mapper} for {Model}", type.FullName, mapper.ModelType.FullName);
                }
            }
        }
    }
}
