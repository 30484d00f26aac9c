using System;
using System.Runtime.CompilerServices;
using Miberia.WebMap.Common.Core;
using Miberia.WebMap.Common.Core.ObservableWrapper;

namespace Miberia.Web.VBUC.ObservableWrappers.Factories
{
    /// <summary>
    /// Wraps weak dictionaries (ConditionalWeakTable) of any key and value type, which one fixed
    /// wrapper type cannot name.
    /// </summary>
    public class WeakDictionaryWrapperFactory : IObservableWrapperFactory
    {
        public bool CanWrap(Type modelType)
        {
            return modelType.IsGenericType && modelType.GetGenericTypeDefinition() == typeof(ConditionalWeakTable<,>);
        }

        public IObservable Create(object model)
        {
            return new ObservableWrapper<object>(model);
        }
    }
}
