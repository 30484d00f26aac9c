// Stand-in for the host framework's attributes (Miberia.WebMap.Common.Attributes): they only mark
// the classes and properties whose changes the host tracks.
using System;

namespace Miberia.WebMap.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ObservableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InterceptedAttribute : Attribute
    {
    }
}
