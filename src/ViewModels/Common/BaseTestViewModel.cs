/*
 * Base class for the module's tests. Each test keeps its name, TestId, shown and active state,
 * actions and side panels. Earside is not stored here: it is read from and written to the module
 * controller's EarsideController, and that controller's Earside change is raised again as this
 * object's own. A keyboard handler is built on first use from the key map of the test's module,
 * and it passes commands to the virtual CommandExecuter, which handles nothing until a subclass
 * overrides it. Subclasses fill m_actions and m_sidePanels and implement ClearData and
 * UpdateDataSet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Config.Suite;
using Common.Interfaces;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// Base of the module's tests: shown state, actions, side panels, help file, key handling and the ear side of the
    /// module controller.
    /// </summary>
    public abstract class BaseTestViewModel : BaseViewModel, ITest
    {
        protected readonly IModuleController m_moduleController;
        protected readonly IObservableCollection<IAction> m_actions = new ObservableCollection<IAction>();
        protected readonly IObservableCollection<BaseSidePanel> m_sidePanels = new ObservableCollection<BaseSidePanel>();
        private bool m_isShown = true;
        private bool m_isActive;
        private BaseSidePanel m_activeSidePanel;
        private IKeyboardHandler m_keyboardHandler;

        protected BaseTestViewModel(IModuleController moduleController, TestId testId, string name)
        {
            m_moduleController = moduleController;
            TestId = testId;
            Name = name;
            m_moduleController.EarsideController.PropertyChanged += (sender, args) =>
            {
                // Only the controller's Earside change is relayed, so views bound to this test's
                // Earside refresh whenever the ear is changed through the controller.
                if (args.PropertyName == nameof(Earside))
                {
                    OnPropertyChanged(nameof(Earside));
                }
            };
        }

        public string Name { get; }

        public TestId TestId { get; }

        public bool IsShown
        {
            get { return m_isShown; }
            set { SetProperty(value, ref m_isShown); }
        }

        /// <summary>
        /// Gives false when no ILicenseManager is registered: the null-conditional call yields
        /// null, and null == true is false.
        /// </summary>
        public bool IsFeatureAllowed => SeldavexServiceProvider.Resolve<ILicenseManager>()?.IsFeatureAllowed(TestId) == true;

        public virtual bool CanClearData => true;

        public bool IsActive
        {
            get { return m_isActive; }
            // Only Activate and Deactivate change IsActive, so an override keeps it in step only
            // if it calls the base method.
            private set { SetProperty(value, ref m_isActive); }
        }

        public IEnumerable<IAction> Actions => m_actions;

        public IObservableCollection<BaseSidePanel> SidePanels => m_sidePanels;

        public BaseSidePanel ActiveSidePanel
        {
            get { return m_activeSidePanel; }
            set { SetProperty(value, ref m_activeSidePanel); }
        }

        public Earside Earside
        {
            get { return m_moduleController.EarsideController.Earside; }
            set { m_moduleController.EarsideController.Earside = value; }
        }

        public ISetup Setup { get; protected set; }

        /// <summary>
        /// For TestId AudTonePureAuto this gives Help/AudTonePureAuto.html under the application's
        /// base directory; subclasses may override it.
        /// </summary>
        public virtual string HelpFile => Path.Combine(AppContext.BaseDirectory, "Help", TestId + ".html");

        /// <summary>
        /// Runs the keys of the module's key map through CommandExecuter, before the module handles them.
        /// </summary>
        public IKeyboardHandler KeyboardHandler
        {
            get
            {
                if (m_keyboardHandler == null)
                {
                    // The handler is built once, on first access, so KeyMapSettings must be
                    // registered before then. If the settings are missing or hold no map for the
                    // test's module, keyMap stays null.
                    KeyMapSetting keyMap = null;
                    SeldavexServiceProvider.Resolve<KeyMapSettings>()?.ModuleKeyMaps.TryGetValue(TestId.ToModuleId(), out keyMap);
                    // The repeat flag is dropped; whether a key was used is whatever
                    // CommandExecuter returns.
                    m_keyboardHandler = new BaseKeyboardHandler(keyMap, (command, repeat) => CommandExecuter(command));
                }
                return m_keyboardHandler;
            }
        }

        public virtual bool CommandExecuter(Commands command) => false;

        /// <summary>
        /// loadDefaults is ignored at this level; the method only marks the test active.
        /// </summary>
        public virtual void Activate(bool loadDefaults = true)
        {
            IsActive = true;
        }

        /// <summary>
        /// saveSettings is ignored at this level; the method only marks the test inactive.
        /// </summary>
        public virtual void Deactivate(bool saveSettings)
        {
            IsActive = false;
        }

        public virtual void OnSetup(bool isShowingSetup)
        {
        }

        public abstract void ClearData();

        public abstract void UpdateDataSet(ISession session);
    }
}
