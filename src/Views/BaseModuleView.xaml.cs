using System.Windows.Controls;

namespace Modules.BaseModule.Views
{
    public partial class BaseModuleView : UserControl
    {
        /// <summary>
        /// Sets DataContext before InitializeComponent, so bindings see the context from the start.
        /// </summary>
        public BaseModuleView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
