// Stand-in for the suite host's module controller: sessions, settings, ear side, keyboard overrider, saving, printing, closing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SuiteHost
{
    /// <summary>
    /// The host's side of a module: its current sessions, services, and what the suite does on save, print, close and back.
    /// </summary>
    public class ModuleController : IModuleController
    {
        private readonly Database m_database;
        private readonly IHardware m_hardware;

        public ModuleController(Database database, IHardware hardware)
        {
            m_database = database;
            m_hardware = hardware;
        }

        public IObservableCollection<ISession> Sessions { get; } = new ObservableCollection<ISession>();

        public Module SelectedModule { get; set; }

        public IEarsideController EarsideController { get; } = new EarsideController();

        public ISettingsManager SettingsManager { get; } = new SettingsManager();

        public IKeyboardOverrider KeyboardOverrider { get; } = new KeyboardOverrider();

        public IDatabase Database => m_database;

        public bool IsShowingJournalEditor { get; set; }

        /// <summary>
        /// Stores the current sessions with the selected client; answers false when the user declines or no client is selected.
        /// </summary>
        public bool SaveSessions(bool askUser)
        {
            var client = m_database.SelectedClient;
            if (client == null || (askUser && !SuiteProps.QuestionMessageBox("Save the session?")))
            {
                return false;
            }
            client.Sessions.AddRange(Sessions.Where(session => !client.Sessions.Contains(session)));
            return true;
        }

        public void Close() => Application.Current.MainWindow?.Close();

        /// <summary>
        /// The suite would go back to its menu; the stand-in has none, so it closes.
        /// </summary>
        public void Back() => Close();

        public void Print(bool direct)
        {
            var dialog = new PrintDialog();
            if (Application.Current.MainWindow?.Content is Visual visual && (direct || dialog.ShowDialog() == true))
            {
                dialog.PrintVisual(visual, "Audiometry");
            }
        }

        public IHardware GetHardware(ModuleId moduleId) => m_hardware;
    }

    /// <summary>
    /// One settings object per type, on first use read from what an earlier run saved, or new; Save writes them all as
    /// JSON under the user's local app data.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        private static readonly string s_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BaseModuleExample");
        private static readonly string s_file = Path.Combine(s_folder, "settings.json");
        private readonly Dictionary<string, ISettings> m_settings = new Dictionary<string, ISettings>();
        private readonly JsonObject m_saved = File.Exists(s_file) ? JsonNode.Parse(File.ReadAllText(s_file)).AsObject() : new JsonObject();

        public T GetSetting<T>() where T : class, ISettings, new()
        {
            if (!m_settings.TryGetValue(typeof(T).Name, out var settings))
            {
                m_settings[typeof(T).Name] = settings = m_saved[typeof(T).Name]?.Deserialize<T>() ?? new T();
            }
            return (T)settings;
        }

        public void Save()
        {
            Directory.CreateDirectory(s_folder);
            var json = JsonSerializer.Serialize(m_settings.ToDictionary(pair => pair.Key, pair => (object)pair.Value), new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(s_file, json);
        }
    }

    /// <summary>
    /// The ear side the suite's tests share; it starts at both ears, the ear side of the session the start creates.
    /// </summary>
    public class EarsideController : PropertyChangeHelper, IEarsideController
    {
        private Earside m_earside = Earside.Both;

        public Earside Earside
        {
            get { return m_earside; }
            set { SetProperty(value, ref m_earside); }
        }
    }

    /// <summary>
    /// The suite's keyboard overrider: plain settable gates and overrides, read by the module's key handler.
    /// </summary>
    public class KeyboardOverrider : IKeyboardOverrider
    {
        public bool PreviewMode { get; set; }

        public bool Disable { get; set; }

        public bool Stop { get; set; }

        public Func<Commands, bool?> OverrideCommand { get; set; }

        public Func<string, bool, bool> OverridePreviewKeyDown { get; set; }

        public Func<string, bool> OverridePreviewKeyUp { get; set; }

        public Func<string, bool, bool> OverrideKeyDown { get; set; }

        public Func<string, bool> OverrideKeyUp { get; set; }
    }
}
