// Stand-in for the host framework's instrumentation (Miberia.WebMap.Common.Core.Context): the
// service that the tracked properties of the controls read and write their reference values through.
using System.Collections.Generic;
using Miberia.WebMap.Common.Core.ObservableWrapper;

namespace Miberia.WebMap.Common.Core.Context
{
    public static class CoreContext
    {
        public static Services Services { get; set; } = new Services();
    }

    public class Services
    {
        public Instrumentation Instrumentation { get; set; } = new Instrumentation();
    }

    public class Instrumentation
    {
        /// <summary>
        /// The catalog that GetAsObservable looks wrappers up in; the host sets the one it registered.
        /// </summary>
        public ObservableWrapperCatalog Wrappers { get; set; } = new ObservableWrapperCatalog();

        /// <summary>
        /// The host notes here which objects a request touched; this stand-in serves no requests,
        /// so there is nothing to note.
        /// </summary>
        public void Track(object owner)
        {
        }

        public T GetObservable<T>(object owner, Identifier[] refs, int slot)
        {
            return Get<T>(refs, slot);
        }

        public bool SetObservable<T>(object owner, Identifier[] refs, int slot, T oldValue, T newValue)
        {
            return Set(refs, slot, oldValue, newValue);
        }

        public T GetNonObservable<T>(object owner, Identifier[] refs, int slot)
        {
            return Get<T>(refs, slot);
        }

        public bool SetNonObservable<T>(object owner, Identifier[] refs, int slot, T oldValue, T newValue)
        {
            return Set(refs, slot, oldValue, newValue);
        }

        /// <summary>
        /// An observable is its own; any other value gets its registered wrapper, or null.
        /// </summary>
        public IObservable GetAsObservable(object value)
        {
            if (value == null)
            {
                return null;
            }
            return value as IObservable ?? Wrappers.GetWrapper(value);
        }

        private static T Get<T>(Identifier[] refs, int slot)
        {
            return refs[slot]?.Value is T value ? value : default(T);
        }

        private static bool Set<T>(Identifier[] refs, int slot, T oldValue, T newValue)
        {
            refs[slot] = newValue == null ? null : new Identifier(newValue);
            return !EqualityComparer<T>.Default.Equals(oldValue, newValue);
        }
    }
}
