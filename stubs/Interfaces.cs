// Stand-in for the suite's interface library Common.Interfaces: enums, their extensions and the interfaces between the suite and its modules.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces
{
    /// <summary>
    /// The licence of the suite: tells whether a test may be used.
    /// </summary>
    public interface ILicenseManager
    {
        bool IsFeatureAllowed(TestId testId);
    }
}

namespace Common.Interfaces.Enums
{
    public enum Earside
    {
        Left,
        Right,
        Both,
        Binaural = Both
    }

    public enum ModuleId
    {
        Unknown,
        Aud
    }

    public enum TestId
    {
        Unknown,
        Simple,
        AudTonePureAuto
    }

    public enum Commands
    {
        Undefined,
        Back,
        OneLevelBack,
        ShowHelp,
        ClearData,
        LeftEarSelect,
        RightEarSelect
    }

    public enum ThresholdType
    {
        Air,
        Bone,
        Mcl,
        Discomfort,
        Ucl = Discomfort
    }

    public enum TransducerType
    {
        Insert,
        Headphone
    }

    public enum AudStatus
    {
        NotApplicable,
        SampleBeingTested,
        ResponseSelected,
        NoResponseTimeout,
        Forced,
        Valid
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The slot of the ear: left 0, right 1, both 2.
        /// </summary>
        public static int Index(this Earside earside) => (int)earside;

        public static Earside Opposite(this Earside earside)
        {
            switch (earside)
            {
                case Earside.Left:
                    return Earside.Right;
                case Earside.Right:
                    return Earside.Left;
                default:
                    return earside;
            }
        }

        /// <summary>
        /// The module whose session holds the module's data: each module of this suite keeps its own.
        /// </summary>
        public static ModuleId DataSaveIn(this ModuleId moduleId) => moduleId;

        /// <summary>
        /// The module whose hardware the module's sessions are measured with: each module of this suite uses its own.
        /// </summary>
        public static ModuleId HardwareNeeded(this ModuleId moduleId) => moduleId;

        public static ModuleId ToModuleId(this TestId testId) => testId == TestId.Unknown ? ModuleId.Unknown : ModuleId.Aud;
    }
}

namespace Common.Interfaces.Access
{
    /// <summary>
    /// Access levels from the lowest, Factory, up.
    /// </summary>
    public enum AccessLevel
    {
        Factory,
        User,
        Service
    }

    public static class AccessLevelExtensions
    {
        /// <summary>
        /// Only the service level may edit the access levels.
        /// </summary>
        public static bool CanChangeAccess(this AccessLevel accessLevel) => accessLevel >= AccessLevel.Service;
    }

    public interface IAccessManager : INotifyPropertyChanged
    {
        AccessLevel CurrentAccessLevel { get; }

        AccessLevel HighestAccessLevel { get; }

        bool TryToSetAccessLevel(AccessLevel accessLevel);
    }
}

namespace Common.Interfaces.Data
{
    public interface IObservableData : INotifyPropertyChanged
    {
        bool HasNewData { get; }
    }

    public interface IDataSet : IObservableData
    {
        TestId TestId { get; }
    }

    public interface ISession : IObservableCollection<IDataSet>, IObservableData
    {
        ModuleId ModuleId { get; }

        Earside Earside { get; }

        DateTime CreationDate { get; }

        string DeviceName { get; set; }

        string DeviceSerial { get; set; }
    }

    public interface IClient
    {
        IEnumerable<ISession> Sessions { get; }
    }

    public interface IDatabase
    {
        IClient SelectedClient { get; }
    }

    public interface IFileExportImport
    {
        void Load(List<ISession> sessions);

        void Save(List<ISession> sessions, string fileName);
    }
}

namespace Common.Interfaces.Hardware
{
    public enum LedColors
    {
        White,
        Red,
        Cyan,
        Orange
    }

    public interface IProductInfo
    {
        string Serial { get; }
    }

    public interface IHardwareDevice
    {
        void SetLed(LedColors color);

        T GetInterface<T>() where T : class;
    }

    public interface IHardware
    {
        string Name { get; }

        IHardwareDevice Device { get; }
    }
}

namespace Common.Interfaces.Setup
{
    public interface ISettings
    {
    }

    public interface ISetupTab
    {
        bool Contains(ISettings settings);
    }

    public interface ISetup : INotifyPropertyChanged
    {
        bool IsShown { get; }

        string HelpFile { get; }

        IList<ISetupTab> SetupTabs { get; }

        ISetupTab SelectedSetupTab { get; set; }
    }

    public interface ISettingsManager
    {
        T GetSetting<T>() where T : class, ISettings, new();

        void Save();
    }
}

namespace Common.Interfaces.Core.Aud
{
    public interface ITransducer
    {
        TransducerType Type { get; }
    }

    public interface ITransducerManager
    {
        IEnumerable<ITransducer> Transducers { get; }

        ITransducer GetTransducer(TransducerType transducerType);
    }

    public interface IAudCore
    {
        ITransducerManager TransducerManager { get; }
    }
}

namespace Common.Interfaces.ModuleInterface
{
    public interface IAction
    {
    }

    public interface IModuleViewModel
    {
    }

    public interface IKeyboardModifierSource
    {
    }

    public interface IKeyboardHandler
    {
        bool HandlePreviewKeyDown(string keyCombination, bool repeat);

        bool HandlePreviewKeyUp(string keyCombination);

        bool HandleKeyDown(string keyCombination, bool repeat);

        bool HandleKeyUp(string keyCombination);
    }

    public interface IKeyboardOverrider
    {
        bool PreviewMode { get; set; }

        bool Disable { get; }

        bool Stop { get; }

        Func<Commands, bool?> OverrideCommand { get; set; }

        Func<string, bool, bool> OverridePreviewKeyDown { get; }

        Func<string, bool> OverridePreviewKeyUp { get; }

        Func<string, bool, bool> OverrideKeyDown { get; }

        Func<string, bool> OverrideKeyUp { get; }
    }

    public interface IEarsideController : INotifyPropertyChanged
    {
        Earside Earside { get; set; }
    }

    public interface ITest : INotifyPropertyChanged
    {
        TestId TestId { get; }

        bool IsShown { get; set; }

        bool IsFeatureAllowed { get; }

        bool CanClearData { get; }

        IEnumerable<IAction> Actions { get; }

        FrameworkElement View { get; }

        ISetup Setup { get; }

        string HelpFile { get; }

        IKeyboardHandler KeyboardHandler { get; }

        void ClearData();

        void UpdateDataSet(ISession session);

        void Activate(bool loadDefaults);

        void Deactivate(bool saveSettings);

        void OnSetup(bool isShowingSetup);

        bool CommandExecuter(Commands command);
    }

    /// <summary>
    /// A module of the suite as the suite loads it, and the module selected in the module controller.
    /// </summary>
    public class Module
    {
        public Module(IModuleController moduleController, ModuleId moduleId)
        {
            ModuleController = moduleController;
            ModuleId = moduleId;
        }

        public IModuleController ModuleController { get; }

        public ModuleId ModuleId { get; }

        public IKeyboardHandler KeyboardHandler { get; set; }

        public ITest SelectedTest { get; set; }

        /// <summary>
        /// What the suite hands the module when opening it, such as the test to start with.
        /// </summary>
        public object Parameters { get; set; }
    }

    public interface IModuleController
    {
        IObservableCollection<ISession> Sessions { get; }

        Module SelectedModule { get; }

        IEarsideController EarsideController { get; }

        ISettingsManager SettingsManager { get; }

        IKeyboardOverrider KeyboardOverrider { get; }

        IDatabase Database { get; }

        bool IsShowingJournalEditor { get; set; }

        bool SaveSessions(bool askUser);

        void Close();

        void Back();

        void Print(bool direct);

        IHardware GetHardware(ModuleId moduleId);
    }
}
