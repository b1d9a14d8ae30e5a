using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.SoftFrontPanel.Controls.Extensions;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>Helpers for controls.</summary>
    public static class ControlExtensions
    {
        /// <summary>Returns the window that holds <paramref name="element"/>, or null.</summary>
        public static Window GetParentWindow(this DependencyObject element)
        {
            return element?.FindAncestor<Window>();
        }

        /// <summary>Returns the visual descendants of <paramref name="element"/> of type <typeparamref name="T"/>, depth first.</summary>
        public static List<T> FindAllChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var found = new List<T>();
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                {
                    found.Add(match);
                }
                found.AddRange(child.FindAllChildrenOfType<T>());
            }
            return found;
        }
    }
}

namespace NationalInstruments.SoftFrontPanel.Controls.Extensions
{
    /// <summary>Walks the visual tree.</summary>
    internal static class VisualTreeExtensions
    {
        /// <summary>Returns the nearest visual ancestor of type <typeparamref name="T"/>, or null.</summary>
        internal static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (T)element;
        }
    }
}
