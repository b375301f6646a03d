/*
 * Collects property names and later replays a change notification for each of them through the
 * callback given to the constructor. Names are picked by a regex over a type's public properties,
 * or are given directly or by expression.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Cards.Micro
{
    public class PropertyChangedNotifier
    {
        /// <summary>
        /// Invoke PropertyChanged for all registered properties
        /// </summary>
        public void RaisePropertiesChanged()
        {
            foreach (var property in properties.Values)
            {
                raisePropertyChanged(property);
            }
        }

        private Action<string> raisePropertyChanged;
        /// <summary>
        /// This is used as a set: key and value are the same name, and the ContainsKey check keeps
        /// each name once, so a name registered twice is raised once.
        /// </summary>
        private Dictionary<string, string> properties;

        public PropertyChangedNotifier(Action<string> RaisePropertyChanged)
        {
            raisePropertyChanged = RaisePropertyChanged;
            properties = new Dictionary<string, string>();
        }

        public void RegisterProperties<T>(string matchRegex)
        {
            var regex = new Regex(matchRegex);
            RegisterProperties<T>(regex);
        }

        public void RegisterProperties(Type type, string matchRegex)
        {
            var regex = new Regex(matchRegex);
            RegisterProperties(type, regex);
        }

        public void RegisterProperties<T>(Regex regex)
        {
            var type = typeof(T);
            RegisterProperties(type, regex);
        }

        public void RegisterProperties(Type type, Regex regex)
        {
            foreach (var prop in type.GetProperties())
            {
                // IsMatch finds the pattern anywhere in the name unless it is anchored, so "Total"
                // matches both Total and SubTotal.
                if (regex.IsMatch(prop.Name))
                {
                    this.AddNotification(prop);
                }
            }
        }

        public void AddNotification(PropertyInfo prop)
        {
            AddNotification(prop.Name);
        }

        public void AddNotification<T>(Expression<Func<T>> propertyExpression)
        {
            // Only a direct member access such as () => Name registers, and other expression
            // bodies are ignored silently.
            if (propertyExpression.Body is MemberExpression memberExpression)
            {
                AddNotification(memberExpression.Member.Name);
            }
        }


        public void AddNotification(string property)
        {
            if (!properties.ContainsKey(property))
            {
                properties.Add(property, property);
            }
        }
    }
}
