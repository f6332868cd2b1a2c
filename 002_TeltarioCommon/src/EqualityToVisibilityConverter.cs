/*
 * Equality converter that shows the element on a match and collapses it otherwise.
 */
using System.Windows;

namespace Teltario.Common
{
    public class EqualityToVisibilityConverter : EqualityConverter<Visibility>
    {
        public EqualityToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
