using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.BaseModule.Views
{
    public partial class BaseModuleView : UserControl
    {
        private readonly BooleanToVisibilityConverter m_booleanToVisibility = new BooleanToVisibilityConverter();

        /// <summary>
        /// Sets DataContext before InitializeComponent, so bindings see the context from the start.
        /// </summary>
        public BaseModuleView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        /// <summary>
        /// Applies an action's optional enabled and visible bindings to its button; the visible binding is copied with
        /// the converter it lacks.
        /// </summary>
        private void ActionButton_OnLoaded(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (button.DataContext is BaseAction action)
            {
                if (action.IsEnabledBinding != null)
                {
                    button.SetBinding(IsEnabledProperty, action.IsEnabledBinding);
                }
                if (action.IsVisibleBinding is Binding visible)
                {
                    var binding = new Binding { Path = visible.Path, Converter = m_booleanToVisibility };
                    if (visible.Source != null)
                    {
                        binding.Source = visible.Source;
                    }
                    button.SetBinding(VisibilityProperty, binding);
                }
            }
        }

        /// <summary>
        /// An extra action closes the popup it was picked from.
        /// </summary>
        private void ExtraActions_OnClick(object sender, RoutedEventArgs e)
        {
            MoreButton.IsChecked = false;
        }
    }

    /// <summary>
    /// Names a setup or setup tab by its type, since neither has a name of its own.
    /// </summary>
    public class TypeNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.GetType().Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
