/*
 * Starts a WPF window that hosts the audiometry module by itself. Main builds the core, the
 * database and the module controller, and puts an Aud key map into the controller's key map
 * settings. It then registers these and other services with SeldavexServiceProvider; the test view
 * models resolve some of them later, so registration has to come before the first key press or
 * license check. Next it gives the client two earlier sessions made by EarlierSession, adds a
 * current session, and builds and activates the module view model with one test. The window's key
 * events go to the module's keyboard handler unless a text box sent them, and closing the window
 * deactivates the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Interfaces;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using SuiteHost;

namespace Example
{
    /// <summary>
    /// The start: does the suite host's part for the audiometry module, and no more.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF needs its UI thread in a single-threaded apartment; creating the Application or
        /// Window on an MTA thread throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var audCore = new AudCore();
            var database = new Database();
            var moduleController = new ModuleController(database, new Audiometer());
            var keyMapSettings = moduleController.SettingsManager.GetSetting<KeyMapSettings>();
            // The map is keyed by ModuleId.Aud because a test's key handler looks its map up by
            // TestId.ToModuleId(). The key names are the ones KeyName produces, so "back" is the
            // Backspace key (Key.Back).
            keyMapSettings.ModuleKeyMaps[ModuleId.Aud] = new KeyMapSetting
            {
                DownMap =
                {
                    ["escape"] = Commands.Back,
                    ["f1"] = Commands.ShowHelp,
                    ["delete"] = Commands.ClearData,
                    ["l"] = Commands.LeftEarSelect,
                    ["r"] = Commands.RightEarSelect,
                    ["back"] = Commands.OneLevelBack
                }
            };
            SeldavexServiceProvider.Register<IAccessManager>(new AccessManager());
            SeldavexServiceProvider.Register(keyMapSettings);
            SeldavexServiceProvider.Register(moduleController.KeyboardOverrider);
            SeldavexServiceProvider.Register<IBusyCursorService>(new BusyCursorService());
            SeldavexServiceProvider.Register<IDialogService>(new DialogService());
            SeldavexServiceProvider.Register<IFileExportImport>(new FileExportImport(audCore));
            SeldavexServiceProvider.Register<IAudCore>(audCore);
            SeldavexServiceProvider.Register<ILicenseManager>(new LicenseManager());
            DatabaseManager.SupportDataSave = DatabaseManager.IsJournalSupported = DatabaseManager.CanSave = true;
            // Two earlier sessions, 400 and 30 days back, with base levels 20 and 35.
            database.SelectedClient.Sessions.Add(EarlierSession(audCore, 400, 20));
            database.SelectedClient.Sessions.Add(EarlierSession(audCore, 30, 35));

            var application = new Application();
            // Merging the dictionary into the application's resources lets any element of the
            // window look up the icons defined in the Stubs assembly.
            application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/Stubs;component/Icons/Icons.xaml") });
            moduleController.Sessions.Add(new Session(ModuleId.Aud, Earside.Both, DateTime.Now));
            var module = new Module(moduleController, ModuleId.Aud);
            moduleController.SelectedModule = module;
            var viewModel = new BaseModuleViewModel(module);
            viewModel.Tests.Add(new SimpleAudTestViewModel(moduleController));
            viewModel.Activate();

            var window = new Window { Title = "Audiometry", Content = viewModel.View, Width = 1280, Height = 800 };
            // Handled becomes true only when no text box sent the key and the handler reports it
            // as used. The Preview events tunnel down before the focused element sees the key; the
            // plain events bubble up after it.
            window.PreviewKeyDown += (sender, e) => e.Handled = !IsTyping(e) && module.KeyboardHandler.HandlePreviewKeyDown(KeyName(e), e.IsRepeat);
            window.PreviewKeyUp += (sender, e) => e.Handled = !IsTyping(e) && module.KeyboardHandler.HandlePreviewKeyUp(KeyName(e));
            window.KeyDown += (sender, e) => e.Handled = !IsTyping(e) && module.KeyboardHandler.HandleKeyDown(KeyName(e), e.IsRepeat);
            window.KeyUp += (sender, e) => e.Handled = !IsTyping(e) && module.KeyboardHandler.HandleKeyUp(KeyName(e));
            // F2 opens the settings at the tab holding the general settings, as the suite does for a test's settings.
            var generalSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
            window.InputBindings.Add(new KeyBinding(new ManualCommand(() => viewModel.ShowSetup(generalSettings)), Key.F2, ModifierKeys.None));
            // Closing fires while the window is still open, so the view model is deactivated
            // before Run returns.
            window.Closing += (sender, e) => viewModel.Deactivate();
            // Run blocks until the window is closed.
            application.Run(window);
        }

        /// <summary>
        /// Keys typed into a text box, such as a curve's comment, stay there.
        /// </summary>
        private static bool IsTyping(KeyEventArgs e) => e.OriginalSource is TextBoxBase;

        /// <summary>
        /// The key's name in lower case, as the key maps hold it ("escape", "f1", "l").
        /// </summary>
        private static string KeyName(KeyEventArgs e) => (e.Key == Key.System ? e.SystemKey : e.Key).ToString().ToLowerInvariant();

        /// <summary>
        /// An earlier Aud session of the client: a pure tone data set with an air curve per ear.
        /// </summary>
        private static Session EarlierSession(ITransducerManager transducers, int daysAgo, int level)
        {
            var dataSet = new AudiometryDataSet(TestId.AudTonePureAuto);
            foreach (var earside in new[] { Earside.Left, Earside.Right })
            {
                var curve = dataSet.CreateCurve();
                curve.Earside = earside;
                curve.ThresholdType = ThresholdType.Air;
                curve.TransducerData = new TransducerData(transducers.GetTransducer(TransducerType.Headphone));
                foreach (var frequency in new[] { 250, 500, 1000, 2000, 4000, 8000 })
                {
                    // Level rises with frequency through integer division: for base level 20, 250
                    // Hz gives 20, 1000 Hz gives 22 and 8000 Hz gives 40.
                    curve.Add(new AudiometryDataPoint { Frequency = frequency, Level = level + frequency / 400, Status = AudStatus.Valid });
                }
                // The curve is added only after its ear, threshold type, transducer and points
                // have been set.
                dataSet.Add(curve);
            }
            // The date is moved back by daysAgo, so the 400-day session comes before the 30-day
            // one.
            return new Session(ModuleId.Aud, Earside.Both, DateTime.Now.AddDays(-daysAgo), dataSet);
        }
    }
}
