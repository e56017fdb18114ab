using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// An action shown as a button: its text, icon and command, and optional bindings for whether it is enabled and
    /// visible.
    /// </summary>
    public class BaseAction : IAction
    {
        public BaseAction(string text, ICommand command, UIElement icon, BindingBase isEnabledBinding = null, BindingBase isVisibleBinding = null)
        {
            Text = text;
            Command = command;
            Icon = icon;
            IsEnabledBinding = isEnabledBinding;
            IsVisibleBinding = isVisibleBinding;
        }

        public string Text { get; }

        public ICommand Command { get; }

        public UIElement Icon { get; }

        public BindingBase IsEnabledBinding { get; }

        public BindingBase IsVisibleBinding { get; }
    }
}
