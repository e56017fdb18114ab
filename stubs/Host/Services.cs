// Stand-in for the suite host's services: access levels, dialogs, wait cursor, licence, transducers and the audiometer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Interfaces;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace SuiteHost
{
    /// <summary>
    /// Access levels from Factory up to the highest one; any level in that range is accepted.
    /// </summary>
    public class AccessManager : PropertyChangeHelper, IAccessManager
    {
        private AccessLevel m_currentAccessLevel;

        public AccessLevel CurrentAccessLevel
        {
            get { return m_currentAccessLevel; }
            private set { SetProperty(value, ref m_currentAccessLevel); }
        }

        public AccessLevel HighestAccessLevel => Enum.GetValues<AccessLevel>().Max();

        public bool TryToSetAccessLevel(AccessLevel accessLevel)
        {
            if (accessLevel < AccessLevel.Factory || accessLevel > HighestAccessLevel)
            {
                return false;
            }
            CurrentAccessLevel = accessLevel;
            return true;
        }
    }

    /// <summary>
    /// Shows a dialog view model's view in a window until its Result is set; message boxes are the system's.
    /// </summary>
    public class DialogService : IDialogService
    {
        public ButtonType ShowDialog(BaseDialogViewModel dialogViewModel)
        {
            var window = new Window
            {
                Title = dialogViewModel.Title,
                Content = dialogViewModel.View,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow
            };
            var answered = false;
            PropertyChangedEventHandler onResult = (sender, args) =>
            {
                if (args.PropertyName == nameof(BaseDialogViewModel.Result))
                {
                    answered = true;
                    window.Close();
                }
            };
            dialogViewModel.PropertyChanged += onResult;
            window.ShowDialog();
            dialogViewModel.PropertyChanged -= onResult;
            window.Content = null;
            return answered ? dialogViewModel.Result : ButtonType.Cancel;
        }

        public bool QuestionMessageBox(string message, string caption, MessageBoxButton button)
        {
            var result = MessageBox.Show(message, caption ?? "", button, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }

        public void ErrorMessageBox(string message) => MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// The wait cursor, shown until the dispatcher goes idle.
    /// </summary>
    public class BusyCursorService : IBusyCursorService
    {
        public void StartBusy()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => Mouse.OverrideCursor = null));
        }
    }

    /// <summary>
    /// The licence: no licence can be had here, so no feature is allowed.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        public bool IsFeatureAllowed(TestId testId) => false;
    }

    /// <summary>
    /// A transducer of the audiometer.
    /// </summary>
    public record Transducer(TransducerType Type) : ITransducer;

    /// <summary>
    /// The audiometry core and its transducer manager: one insert and one headphone transducer.
    /// </summary>
    public class AudCore : IAudCore, ITransducerManager
    {
        private readonly List<ITransducer> m_transducers = new List<ITransducer> { new Transducer(TransducerType.Insert), new Transducer(TransducerType.Headphone) };

        public ITransducerManager TransducerManager => this;

        public IEnumerable<ITransducer> Transducers => m_transducers;

        public ITransducer GetTransducer(TransducerType transducerType) => m_transducers.FirstOrDefault(t => t.Type == transducerType);
    }

    /// <summary>
    /// The audiometer: its name, and a device that keeps the LED colour and tells its serial.
    /// </summary>
    public class Audiometer : IHardware, IHardwareDevice, IProductInfo
    {
        public string Name => "Example audiometer";

        public IHardwareDevice Device => this;

        public string Serial => "EX-0001";

        public LedColors Led { get; private set; }

        public void SetLed(LedColors color) => Led = color;

        public T GetInterface<T>() where T : class => this as T;
    }
}
