using System;

namespace Daldevik.Utility.Mvvm.Abstracts
{
    /// <summary>
    /// Payload of BindingBase.PropertyChanging: the property name with its value before and after
    /// the change.
    /// </summary>
    public class PropertyChangingEvent : EventArgs
    {
        public PropertyChangingEvent(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }
}
