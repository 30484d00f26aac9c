// Stand-in for the host framework's core (Miberia.WebMap.Common.Core): the interfaces through which
// the host tracks changed properties and references of the objects it sends to its client.
using System.Collections.Generic;

namespace Miberia.WebMap.Common.Core
{
    /// <summary>
    /// An object the host can reference; RefCount counts the host's references to it.
    /// </summary>
    public interface IObservable
    {
        int RefCount { get; set; }
    }

    /// <summary>
    /// An object whose changes the host reads and cleans after each exchange with its client.
    /// </summary>
    public interface ITrackable
    {
        bool IsNew { get; set; }

        IEnumerable<string> GetChanges();

        bool HasChanges(string propertyName);

        ReferenceMap GetReferenceMap();

        IEnumerable<IObservable> GetReferences();

        void CleanChanges();
    }

    /// <summary>
    /// Names the value that a reference property holds.
    /// </summary>
    public sealed class Identifier
    {
        public Identifier(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// The identifiers of an object's reference properties, by property name.
    /// </summary>
    public class ReferenceMap : Dictionary<string, Identifier>
    {
    }
}
