/*
 * Marks a property whose value is computed from another property of the same class. When
 * NotifyPropertyChanged raises a change for that other property, it raises one for the marked
 * property too. A property may carry several of these, one per property it is computed from.
 */
using System;

namespace renriTra.Advanced
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class IsDependentOnAttribute : Attribute
    {
        public IsDependentOnAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// The name of the property the marked property is computed from.
        /// </summary>
        public string PropertyName { get; private set; }
    }
}
