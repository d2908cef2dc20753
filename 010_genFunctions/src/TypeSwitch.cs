/*
 * Runs the action registered for an object's exact runtime type, or else the single default
 * action. Case and Default return the same instance, so registrations chain and end with a call to
 * Switch.
 */
using System;
using System.Collections.Generic;

namespace genFunctions
{
    class TypeSwitch
    {
        private Dictionary<Type, Action<object>> matches = new Dictionary<Type, Action<object>>();
        private Dictionary<int, Action<object>> _default = new Dictionary<int, Action<object>>();

        public TypeSwitch Case<T>(Action<T> action)
        {
            // Matching is by exact type, so an object whose type derives from T does not use this
            // entry. Registering the same T twice makes Dictionary.Add throw.
            matches.Add(typeof(T), (x) => action((T)x));
            return this;
        }
        public TypeSwitch Default<T>(Action<T> action)
        {
            _default.Add(0, (x) => action((T)x));
            return this;
        }

        public void Switch(object x)
        {
            if (matches.ContainsKey(x.GetType()))
            {
                matches[x.GetType()](x);
            }
            else
            {
                // If no Default was registered, this lookup throws KeyNotFoundException.
                _default[0](x);
            }

        }
    }
}
