/*
 * Copies and compares objects by matching their public properties through reflection. Values are
 * moved by plain assignment, so reference-type properties end up shared between source and copy
 * rather than cloned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Infrastructure.Services
{
    public static class CopyServices
    {

        /// <summary>
        /// The copy is made through the type's public parameterless constructor. Every property is
        /// both read and written, so a property without a setter makes SetValue throw.
        /// </summary>
        public static object DeepCopy(object source)
        {
            Type type = source.GetType();
            var target = type.Assembly.CreateInstance(type.FullName);
            foreach (var pi in type.GetProperties())
            {

                pi.SetValue(target, pi.GetValue(source, null), null);
            }
            return target;
        }

        /// <summary>
        /// Properties come from the target's type and are matched by exact name. Each one must also
        /// exist on the source, or First throws. Returns the same target instance, or null if
        /// either argument is null.
        /// </summary>
        public static object CopySourceToTaget(object source, object target)
        {
            if (source == null || target == null)
            { return null; }
            Type type = source.GetType();
            var pis = target.GetType().GetProperties();
            foreach (var info in pis)
            {
                var value = (type.GetProperties().Where(pi => pi.Name == info.Name)).First().GetValue(source, null);
                info.SetValue(target, value, null);
            }

            return target;
        }

        /// <summary>
        /// Uses the same name matching as above, but copies into a new T made by
        /// Activator.CreateInstance.
        /// </summary>
        public static object CopySourceToTaget<T>(object source)
        {
            if (source == null)
            { return null; }
            Type type = source.GetType();
            var cla = Activator.CreateInstance<T>();
            var pis = typeof(T).GetProperties();
            foreach (var info in pis)
            {
                var value = (type.GetProperties().Where(pi => pi.Name == info.Name)).First().GetValue(source, null);
                info.SetValue(cla, value, null);
            }

            return cla;
        }

        /// <summary>
        /// Returns, keyed by name, the target property values that differ from the source. A null
        /// source reports every target property. Values are compared by their ToString text
        /// ignoring case, so "ABC" and "abc" count as equal, and two nulls match.
        /// </summary>
        public static Dictionary<string, object> FindDifference(object source, object target)
        {
            if (target == null)
            {
                throw new Exception("Target objce can't be null.");
            }
            Dictionary<string, object> dicDifference = new Dictionary<string, object>();
            Type type = source?.GetType();
            var pis = target.GetType().GetProperties();

            foreach (var info in pis)
            {
                var targetValue = info.GetValue(target, null);
                if (source == null)
                {
                    dicDifference.Add(info.Name, targetValue);
                    continue;
                }
                var sourceValue = (type.GetProperties().Where(pi => pi.Name == info.Name)).First().GetValue(source, null);
                if (!string.Equals(sourceValue?.ToString(), targetValue?.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    dicDifference.Add(info.Name, targetValue);
                }

            }

            return dicDifference;
        }
    }
}
