// Stand-in for the host framework's observable wrappers (Miberia.WebMap.Common.Core.ObservableWrapper):
// the catalog that turns objects which are not observable themselves into wrappers the host can track.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Miberia.WebMap.Common.Core.ObservableWrapper
{
    public interface IObservableWrapperCatalog
    {
        void Register<TModel, TWrapper>() where TWrapper : ObservableWrapper<TModel>;

        void RegisterFactory<TFactory>() where TFactory : IObservableWrapperFactory, new();
    }

    /// <summary>
    /// Makes wrappers for the types it says it can wrap.
    /// </summary>
    public interface IObservableWrapperFactory
    {
        bool CanWrap(Type modelType);

        IObservable Create(object model);
    }

    /// <summary>
    /// Holds the wrapped object for the host. A derived wrapper takes the model in its constructor.
    /// </summary>
    public class ObservableWrapper<T> : IObservable
    {
        public ObservableWrapper(T model)
        {
            Model = model;
        }

        public T Model { get; }

        public int RefCount { get; set; }
    }

    public class ObservableWrapperCatalog : IObservableWrapperCatalog
    {
        private readonly Dictionary<Type, Func<object, IObservable>> wrappers = new Dictionary<Type, Func<object, IObservable>>();
        private readonly List<IObservableWrapperFactory> factories = new List<IObservableWrapperFactory>();
        private readonly ConditionalWeakTable<object, IObservable> made = new ConditionalWeakTable<object, IObservable>();

        public void Register<TModel, TWrapper>() where TWrapper : ObservableWrapper<TModel>
        {
            wrappers[typeof(TModel)] = model => (IObservable)Activator.CreateInstance(typeof(TWrapper), model);
        }

        public void RegisterFactory<TFactory>() where TFactory : IObservableWrapperFactory, new()
        {
            factories.Add(new TFactory());
        }

        /// <summary>
        /// The same object always gets the same wrapper; a type with no wrapper or factory gets null.
        /// </summary>
        public IObservable GetWrapper(object model)
        {
            var type = model.GetType();
            Func<object, IObservable> create;
            if (!wrappers.TryGetValue(type, out create))
            {
                var factory = factories.Find(candidate => candidate.CanWrap(type));
                create = factory == null ? null : (Func<object, IObservable>)factory.Create;
            }
            return create == null ? null : made.GetValue(model, key => create(key));
        }
    }
}
