/*
 * Lazily walks upward from an element, yielding it first and then each parent until one is null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Teltario.Common
{
    public static class Extensions
    {
        public static IEnumerable<DependencyObject> GetVisualAncestry(this DependencyObject leaf)
        {
            while (leaf != null)
            {
                yield return leaf;
                // Visual and 3D elements follow the visual tree; other objects, such as content
                // elements, follow the logical tree.
                leaf = leaf is Visual || leaf is System.Windows.Media.Media3D.Visual3D
                           ? VisualTreeHelper.GetParent(leaf)
                           : LogicalTreeHelper.GetParent(leaf);
            }
        }
    }
}
