using System.Windows;
using Common.Icons;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.Views;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// Asks whether to clear the current test's data (OK), every test's data (YesToAll, where allowed) or nothing
    /// (Cancel).
    /// </summary>
    public class ClearTestDataDialogViewModel : BaseDialogViewModel
    {
        public ClearTestDataDialogViewModel(bool allowClearAll)
        {
            AllowClearAll = allowClearAll;
            Title = Resources.Clear_data_for_current_test;
            Icon = new GarbageCanIcon();
        }

        public bool AllowClearAll { get; }

        protected override FrameworkElement GenerateView() => new ClearTestDataDialogView(this);
    }
}
