// Stand-in for the suite's tool library Common.SuiteTools: dialogs, message boxes, the wait cursor and the service registry as the suite offers them.
using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Common.SuiteTools
{
    public enum ButtonType
    {
        Cancel,
        OK,
        Yes,
        No,
        YesToAll
    }

    public static class ButtonTypeExtensions
    {
        public static bool IsOK(this ButtonType buttonType) => buttonType == ButtonType.OK || buttonType == ButtonType.Yes || buttonType == ButtonType.YesToAll;
    }

    /// <summary>
    /// Shows dialogs and message boxes; the host registers it.
    /// </summary>
    public interface IDialogService
    {
        ButtonType ShowDialog(BaseDialogViewModel dialogViewModel);

        bool QuestionMessageBox(string message, string caption, MessageBoxButton button);

        void ErrorMessageBox(string message);
    }

    public static class SuiteProps
    {
        public static IDialogService Dialog => Resolve<IDialogService>();

        public static T Resolve<T>() => SeldavexServiceProvider.Resolve<T>();

        public static void ErrorMessageBox(string message) => Dialog.ErrorMessageBox(message);

        public static bool QuestionMessageBox(string message, string caption = null, MessageBoxButton button = MessageBoxButton.YesNo) => Dialog.QuestionMessageBox(message, caption, button);

        public static void StartWaitCursor() => Resolve<IBusyCursorService>()?.StartBusy();
    }
}
