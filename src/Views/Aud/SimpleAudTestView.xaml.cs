/*
 * Test view that takes the given object as its DataContext before its XAML is loaded.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    public partial class SimpleAudTestView : UserControl
    {
        public SimpleAudTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
