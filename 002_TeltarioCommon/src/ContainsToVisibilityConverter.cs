/*
 * Contains converter that shows the element when found and collapses it otherwise.
 */
using System.Windows;

namespace Teltario.Common
{
    public class ContainsToVisibilityConverter : ContainsConverter<Visibility>
    {
        public ContainsToVisibilityConverter() : base(Visibility.Visible,Visibility.Collapsed) {  }
    }
}
