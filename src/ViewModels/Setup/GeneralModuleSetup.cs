/*
 * Offers the module's general settings as a setup with a single tab, and that tab is this object
 * itself, so SetupTabs and SelectedSetupTab both start at it. The GeneralSettings come from the
 * settings manager of the given module view model's controller. Contains tells whether a settings
 * object belongs to this setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Setup
{
    /// <summary>
    /// The module's own setup, one tab: the general settings.
    /// </summary>
    public class GeneralModuleSetup : PropertyChangeHelper, ISetup, ISetupTab
    {
        private readonly ShownTestSettings m_shownTestSettings;
        private ISetupTab m_selectedSetupTab;

        public GeneralModuleSetup(ShownTestSettings shownTestSettings, BaseModuleViewModel moduleViewModel)
        {
            m_shownTestSettings = shownTestSettings;
            GeneralSettings = moduleViewModel.ModuleController.SettingsManager.GetSetting<GeneralSettings>();
            SetupTabs = new List<ISetupTab> { this };
            m_selectedSetupTab = this;
        }

        public GeneralSettings GeneralSettings { get; }

        public bool IsShown => true;

        public string HelpFile => Path.Combine(AppContext.BaseDirectory, "Help", nameof(GeneralModuleSetup) + ".html");

        public IList<ISetupTab> SetupTabs { get; }

        public ISetupTab SelectedSetupTab
        {
            get { return m_selectedSetupTab; }
            set { SetProperty(value, ref m_selectedSetupTab); }
        }

        /// <summary>
        /// Comparison is by reference, so only the GeneralSettings instance read here or the
        /// ShownTestSettings passed in will match; null gives false.
        /// </summary>
        public bool Contains(ISettings settings) => settings != null && (settings == GeneralSettings || settings == m_shownTestSettings);
    }
}
