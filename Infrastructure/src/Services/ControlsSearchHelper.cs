/*
 * Walks the WPF visual tree to find FrameworkElements of a given type, optionally filtered by
 * Name. A null or empty name matches any element of that type. The parent search climbs through
 * VisualTreeHelper.GetParent, and the child searches recurse depth first through GetChild.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Infrastructure.Services
{
    public static class ControlsSearchHelper
    {
        /// <summary>
        /// The search starts at the parent of obj, so obj itself is never returned. It yields null
        /// once the root has been passed.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj, string name)
          where T : FrameworkElement
        {

            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if (parent is T && (((T)parent).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);

            }
            return null;
        }
        /// <summary>
        /// Searches depth first: child i is tested before its own subtree, and that subtree is
        /// fully searched before child i+1. The first match in that order wins.
        /// </summary>
        public static T GetChildObject<T>(DependencyObject obj, string name)
where T : FrameworkElement
        {


            DependencyObject child = null;
            T childValue = null;

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && (((T)child).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)child;
                }
                else
                {
                    childValue = GetChildObject<T>(child, name);
                    if (childValue != null)
                    {
                        return childValue;
                    }
                }
            }

            return null;
        }
        public static List<T> GetChildObjects<T>(DependencyObject obj, string name)
where T : FrameworkElement
        {

            DependencyObject child = null;
            List<T> childs = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    if (((T)child).Name == name || string.IsNullOrEmpty(name))
                    {
                        childs.Add((T)child);
                    }
                }

                // The recursion passes the same name, so the filter holds at every level. Matched
                // children are descended into too.
                childs.AddRange(GetChildObjects<T>(child, name));

            }

            return childs;
        }
    }

}
