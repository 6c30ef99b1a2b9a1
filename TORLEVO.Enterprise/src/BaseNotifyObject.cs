using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TORLEVO.Enterprise
{
    /// <summary>
    /// A property bag whose named values raise PropertyChanged when they change, so that derived
    /// classes (and their callers, by name) can keep any number of properties observable.
    /// </summary>
    public abstract class BaseNotifyObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The stored value of the property, or <paramref name="defaultValue"/> when none of that type is stored.</summary>
        protected T GetProperty<T>(string name, T defaultValue)
        {
            object value;
            lock (_properties)
            {
                if (!_properties.TryGetValue(name, out value))
                    return defaultValue;
            }
            return (value is T) ? (T)value : defaultValue;
        }

        public void SetProperty(string name, object value)
        {
            SetProperty(name, value, new string[0]);
        }

        /// <summary>
        /// Stores the value; when it differs from the stored one, raises PropertyChanged for the
        /// property and for each of <paramref name="alsoChanged"/>, the properties derived from it.
        /// </summary>
        public void SetProperty(string name, object value, string[] alsoChanged)
        {
            lock (_properties)
            {
                object old;
                if (_properties.TryGetValue(name, out old) && Equals(old, value))
                    return;
                _properties[name] = value;
            }
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null == handler)
                return;
            handler(this, new PropertyChangedEventArgs(name));
            foreach (string other in alsoChanged ?? new string[0])
            {
                handler(this, new PropertyChangedEventArgs(other));
            }
        }
    }
}
