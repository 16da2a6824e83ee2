/*
 * Bindable, storable objects keep their property values in a dictionary keyed by property name,
 * reading them through GetValue and writing them through SetValue. SetValue raises
 * PropertyChanging before it stores a value and PropertyChanged after, and it stamps ModifiedDate.
 * Id, the two dates and Version are columns for the SQLite mapper, while ContextMenuItems stays
 * out of the table and out of JSON, and PropertyChanging stays out of JSON. Clean empties the
 * store and drops every handler. TriggerPropertiesChanged re-raises PropertyChanged for stored
 * names that match a property.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Daldevik.Database.SQLite;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Daldevik.Utility.Mvvm.Abstracts
{
    public abstract partial class BindingBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Written into Version by the constructor and by Upgrade, so a record loaded with a lower
        /// number can be recognised and upgraded.
        /// </summary>
        const int VERSION_NUMBER = 3;

        [JsonIgnore]
        public EventHandler<PropertyChangingEvent> PropertyChanging;

        public BindingBase()
        {
            Version = VERSION_NUMBER;
            // Both dates get the same instant.
            CreatedDate = ModifiedDate = DateTime.Now;

            ContextMenuItems = new ObservableCollection<BindingBase>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Ignore, JsonIgnore]
        public virtual ObservableCollection<BindingBase> ContextMenuItems { get; set; }

        public virtual DateTime CreatedDate { get; set; }

        [PrimaryKey, AutoIncrement]
        public virtual long Id { get; set; }

        public virtual DateTime ModifiedDate { get; set; }

        public virtual int Version { get; set; }

        public void Notify([CallerMemberName] string propertyName = "")
        {
            OnPropertyChanged(propertyName);
        }

        public virtual void Upgrade()
        {
            Version = VERSION_NUMBER;
        }
    }


    public partial class BindingBase
    {
        /// <summary>
        /// A property that was never set has no entry here, so it reads as default(T).
        /// </summary>
        Dictionary<string, object> storedValues = new Dictionary<string, object>();

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }




        protected virtual void OnPropertyChanging(string propertyName, object oldvalue, object newvalue)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEvent(propertyName, oldvalue, newvalue));
        }

        /// <summary>
        /// The stored object is cast to T, so reading a name with a different T than it was stored
        /// with throws InvalidCastException.
        /// </summary>
        protected T GetValue<T>([CallerMemberName] string name = "")
        {
            if (storedValues.TryGetValue(name, out var v))
            {
                return ((T)v);
            }

            return default(T);
        }

        /// <summary>
        /// After this, every property reads as its default and no listener is notified of later
        /// changes.
        /// </summary>
        public virtual void Clean()
        {
            storedValues.Clear();
            PropertyChanged = null;
            PropertyChanging = null;
        }

        /// <summary>
        /// The first set of a name always counts as a change, even when the value equals the
        /// default. For a new object, setting a bool to false adds the entry, raises
        /// PropertyChanging with old value null, and returns true. Later sets of an equal value
        /// return false and raise nothing.
        /// </summary>
        protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            object current = null;
            if (storedValues.TryGetValue(propertyName, out current))
            {

                if (EqualityComparer<T>.Default.Equals((T)current, value))
                {
                    return false;
                }
            }
            else
            {
                storedValues.Add(propertyName, value);
            }

            // Listeners see the old and new values while the store still holds the old one.
            OnPropertyChanging(propertyName, current, value);

            storedValues[propertyName] = value;

            // The callback runs after the value is stored and before PropertyChanged, so it can
            // read the new value.
            onChanged?.Invoke();

            // ModifiedDate is a plain property, so updating it raises no event of its own.
            ModifiedDate = DateTime.Now;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The event is raised only when the name equals the runtime type's name or names a public
        /// property, and other names are ignored.
        /// </summary>
        public void TriggerPropertyChanged(string name)
        {
            var t = GetType();
            if (t.Name.Equals(name))
                OnPropertyChanged(name);
            else if (t.GetProperty(name) != null)
                OnPropertyChanged(name);
        }

        public void TriggerPropertiesChanged()
        {
            // Only names set at least once are in the store, so properties that were never set are
            // not re-raised.
            TriggerPropertiesChanged(storedValues.Keys);
        }

        public void TriggerPropertiesChanged(IEnumerable<string> props)
        {
            foreach (var propertyName in props)
            {
                TriggerPropertyChanged(propertyName);
            }
        }
    }
}
