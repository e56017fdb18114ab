using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Items control for Symbol UI elements.
    /// Items are always wrapped in a generated container, also when they are UI elements.
    /// </summary>
    public class SymbolUIElementItemsControl : ItemsControl
    {
        /// <summary>
        /// Returning false makes WPF wrap every item, even a UIElement, in a generated
        /// ContentPresenter container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }
}
