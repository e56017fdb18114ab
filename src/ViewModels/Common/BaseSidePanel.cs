/*
 * Holds a side panel's icon and view, both fixed once the panel is built, and an IsExpanded flag
 * that raises a change notification when it is set.
 */
using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// A panel beside a test's view, chosen by its icon.
    /// </summary>
    public class BaseSidePanel : PropertyChangeHelper
    {
        private bool m_isExpanded;

        public BaseSidePanel(UIElement icon, UIElement view, bool isExpanded)
        {
            Icon = icon;
            View = view;
            // The start state is written straight to the field, so no change is raised during
            // construction.
            m_isExpanded = isExpanded;
        }

        public UIElement Icon { get; }

        public UIElement View { get; }

        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set { SetProperty(value, ref m_isExpanded); }
        }
    }
}
