/*
 * View for the clear-data dialog; it takes the given object as its DataContext before its XAML is
 * loaded.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views
{
    public partial class ClearTestDataDialogView : UserControl
    {
        public ClearTestDataDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
