/*
 * Helpers that walk up from an element to an enclosing ItemsControl or other ancestor type, and
 * look up a named part inside a control's applied template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UnderGradFlash
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Tries the logical parent, then the ItemsControl that generated this element as an item
        /// container, then any ItemsControl ancestor in the visual tree.
        /// </summary>
        public static ItemsControl FindItemsControlParent(this FrameworkElement target)
        {
            var parent = target.Parent as ItemsControl;
            if (parent != null)
                return parent;
            parent = ItemsControl.ItemsControlFromItemContainer(target);
            if (parent != null)
                return parent;
            return FindVisualParent<ItemsControl>(target);
        }

        /// <summary>
        /// Recurses up through VisualTreeHelper parents and returns null at the root or when a
        /// parent is not a FrameworkElement.
        /// </summary>
        public static T FindVisualParent<T>(FrameworkElement target) where T : FrameworkElement
        {
            if (target == null)
                return null;

            var parent = VisualTreeHelper.GetParent(target);
            var parentTar = parent as T;
            if (parentTar != null)
                return parentTar;
            else return FindVisualParent<T>(parent as FrameworkElement);
        }

        public static T GetTemplateChild<T>(this Control target, string templatePartName) where T : FrameworkElement
        {
            if (target == null)
                throw new ArgumentNullException("target", "Target can not be null!");

            int count = VisualTreeHelper.GetChildrenCount(target);
            if (count == 0) return null;
            // The template root is the first visual child, and FindName searches its namescope, so
            // this returns null before the template is applied or when the part is not a T.
            return ((VisualTreeHelper.GetChild(target, 0)) as FrameworkElement).FindName(templatePartName) as T;
        }
    }
}
