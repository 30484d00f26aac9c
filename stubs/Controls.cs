// Stand-in for the web controls' base classes (Miberia.Web): the component that the host tracks, the
// control and user control built on it, and the data binding between a control and a data source.
using System;
using System.Collections.Generic;
using Miberia.WebMap.Common.Core;

namespace Miberia.Web
{
    public interface IContainer
    {
    }

    /// <summary>
    /// The host reaches the _Miberia_ members, which the controls override, through the interfaces.
    /// </summary>
    public class Component : IObservable, ITrackable, IDisposable
    {
        public uint _Miberia_ControlFlag;

        public bool IsNew { get; set; } = true;

        public int RefCount { get; set; }

        IEnumerable<string> ITrackable.GetChanges()
        {
            return _Miberia_GetChanges();
        }

        bool ITrackable.HasChanges(string propertyName)
        {
            return _Miberia_HasChanges(propertyName);
        }

        ReferenceMap ITrackable.GetReferenceMap()
        {
            return _Miberia_GetReferenceMap(new ReferenceMap());
        }

        IEnumerable<IObservable> ITrackable.GetReferences()
        {
            return _Miberia_GetReferences();
        }

        void ITrackable.CleanChanges()
        {
            _Miberia_CleanChanges();
        }

        protected virtual IEnumerable<string> _Miberia_GetChanges()
        {
            return new string[0];
        }

        protected virtual bool _Miberia_HasChanges(string propertyName)
        {
            return false;
        }

        protected virtual ReferenceMap _Miberia_GetReferenceMap(ReferenceMap refs)
        {
            return refs;
        }

        protected virtual void _Miberia_CleanChanges()
        {
        }

        protected virtual IEnumerable<IObservable> _Miberia_GetReferences()
        {
            return new IObservable[0];
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public class Control : Component
    {
        public string Name { get; set; }
    }

    public class UserControl : Control
    {
    }

    /// <summary>
    /// Binds a property of a control to a column (DataMember) of a data source.
    /// </summary>
    public class Binding
    {
        private readonly Control control;
        private readonly string propertyName;

        public Binding(Control control, string propertyName, string dataMember)
        {
            this.control = control;
            this.propertyName = propertyName;
            DataMember = dataMember;
        }

        public string DataMember { get; }

        /// <summary>
        /// Writes the value into the control's property, converted to its type; DBNull writes null.
        /// </summary>
        public void PushData(object value)
        {
            var property = control.GetType().GetProperty(propertyName);
            property.SetValue(control, value is DBNull ? null : Convert.ChangeType(value, property.PropertyType));
        }
    }

    public interface IBindingSource
    {
        void AddBinding(Binding binding);

        void RemoveBinding(Binding binding);

        void PullChange(string dataMember, object newValue);

        void PushChanges(object sender, EventArgs e);
    }
}
