using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Daldevik.Utility.Extensions
{
    public static class WpfEx
    {
        /// <summary>
        /// Drops the element's bindings and local values, so nothing it references keeps it alive.
        /// </summary>
        public static void ClearDependencies(this DependencyObject element)
        {
            BindingOperations.ClearAllBindings(element);
            var properties = new List<DependencyProperty>();
            var values = element.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                if (!values.Current.Property.ReadOnly)
                    properties.Add(values.Current.Property);
            }
            properties.ForEach(element.ClearValue);
        }

        public static T As<T>(this object o) where T : class
        {
            return o as T;
        }

        /// <summary>
        /// Visual descendants of type T, depth first, collected before the caller walks them.
        /// Declared on FrameworkElement so that, where
        /// Microsoft.VisualStudio.PlatformUI (whose FindDescendants takes a DependencyObject) is
        /// imported too, this more specific overload is chosen instead of an ambiguity.
        /// </summary>
        public static IEnumerable<T> FindDescendants<T>(this FrameworkElement element) where T : class
        {
            return Descendants(element).OfType<T>().ToList();
        }

        static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }
}
