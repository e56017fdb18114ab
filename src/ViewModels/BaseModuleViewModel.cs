/*
 * Drives one module's screen: it holds the module's tests and setups and exposes filtered views of
 * the ones marked shown. It keeps track of the selected test and setup and builds the action lists
 * offered to the view. It also mirrors this module's data sessions into per-ear slots and turns
 * keyboard commands into navigation. The constructor subscribes to the database manager, the
 * module controller's session collection, the ear-side controller and the access manager, and
 * later events keep the save commands, visibility and LED in step. Activate and Deactivate bracket
 * the time the module is on screen, and the selected test is activated only within that window.
 */
namespace Modules.BaseModule.ViewModels
{
	using global::Common.Config.Suite;
	using global::Common.Config.TestSettings.Common;
	using global::Common.Data.Common;
	using global::Common.Icons;
	using global::Common.Interfaces.Access;
	using global::Common.Interfaces.Data;
	using global::Common.Interfaces.Enums;
	using global::Common.Interfaces.Hardware;
	using global::Common.Interfaces.ModuleInterface;
	using global::Common.Interfaces.Setup;
	using global::Common.Localization.Properties;
	using global::Common.SuiteTools;
	using Seldavex.MvvmTools.Collections;
	using Seldavex.MvvmTools.Collections.Interfaces;
	using Seldavex.MvvmTools.Commands;
	using Seldavex.MvvmTools.Helpers.Implementations;
	using Seldavex.MvvmTools.Helpers.Interfaces;
	using Seldavex.MvvmTools.Services;
	using Modules.BaseModule.ViewModels.Common;
	using Modules.BaseModule.ViewModels.Setup;
	using Modules.BaseModule.Views;
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	/// <summary>
	/// Derived modules adjust behaviour through the virtual members: clearing rules, help file,
	/// setup generation, access-level and test-selection hooks, and command handling.
	/// </summary>
	public class BaseModuleViewModel : BaseViewModel, IModuleViewModel
	{
		protected readonly Module m_module;
		protected readonly IModuleController m_moduleController;

		/// <summary>
		/// Every test of the module; m_visibleTest filters it by IsShown, but the filter is only
		/// re-evaluated when Update is called from OnTestsCollectionPropertyChanged.
		/// </summary>
		private readonly IObservableCollection<ITest> m_tests = new AsyncObservableCollection<ITest>();
		private readonly FilteredObservableCollection<ITest> m_visibleTest;
		/// <summary>
		/// Filled lazily by CreateSetups on the first setup request; both filters below also guard
		/// against null entries.
		/// </summary>
		private readonly IObservableCollection<ISetup> m_setups = new ObservableCollection<ISetup>();
		private readonly FilteredObservableCollection<ISetup> m_visibleSetups;

		private ITest m_selectedTest;
		private ISetup m_selectedSetup;
		private ShownTestSettings m_shownTestSettings;
		private UIElement m_currentView;
		private bool m_isShowingSetup;

		private List<ISession> m_sessions;
		/// <summary>
		/// Three ear slots: SetSession and the Left/Right/Both properties use fixed indices 0, 1
		/// and 2, while the constructor fills them by Earside.Index().
		/// </summary>
		private readonly ISession[] m_session = new ISession[3];

		private readonly IObservableCollection<IAction> m_commonActions =
			new ObservableCollection<IAction>();

		/// <summary>
		/// Not filled anywhere in this class; exposed through Actions.
		/// </summary>
		protected readonly IObservableCollection<IAction> m_actions =
			new ObservableCollection<IAction>();

		/// <summary>
		/// Holds the constructor's extra actions plus the actions of the selected test, which the
		/// SelectedTest setter swaps in and out.
		/// </summary>
		protected readonly IObservableCollection<IAction> m_extraActions =
			new ObservableCollection<IAction>();

		private bool m_isActive;

		/// <summary>
		/// Created only when the database supports saving, so every use goes through a
		/// null-conditional Update.
		/// </summary>
		private ManualCommand SaveCommand { get; set; }
		/// <summary>
		/// Created in either constructor branch, because the save-to-file action moves between the
		/// common and extra lists.
		/// </summary>
		private ManualCommand SaveToFileCommand { get; set; }

		/// <summary>
		/// Created on first read of KeyboardHandler, with the key map that was looked up in the
		/// constructor.
		/// </summary>
		protected BaseModuleKeyboardHandler m_keyboardHandler;
		protected KeyMapSetting m_keyMapSetting;

		protected UIElement m_tools;

		protected UIElement m_toolControls;

		protected IAccessManager m_accessManager;

		public BaseModuleViewModel(Module module)
		{
			m_module = module;
			m_moduleController = m_module.ModuleController;

			BackCommand = new ManualCommand(Back);
			SelectTestCommand = new GenericManualCommand<ITest>(SelectTest);
			UnlockSettingsCommand = new ManualCommand(UnlockSettings);
			ShowHelpCommand = new Command(ShowHelp);
			
			// With database saving, the common actions get save-and-exit and save, and the file
			// save/open pair goes to the extra actions further down. Without it, that pair becomes
			// common actions, so each file action is offered exactly once.
			if (DatabaseManager.SupportDataSave)
			{
				SaveCommand = new ManualCommand(Save, CanSave);
				m_commonActions.Add(
					new BaseAction(
						Resources.Save_Session_And_Exit,
						new ManualCommand(SaveAndExit),
						new SaveExitIcon()));
				m_commonActions.Add(
					new BaseAction(
						Resources.Save_Session,
						SaveCommand,
						new SaveIcon()));
			}
			else
			{
				m_commonActions.Add(new BaseAction(Resources.Save_Current_Session_To_File, SaveToFileCommand = new ManualCommand(SaveToFile, CanSaveToFile), new SaveToFileIcon()));
				m_commonActions.Add(new BaseAction(Resources.Open_Session_From_File, new ManualCommand(OpenFromFile), new FolderOpenIcon()));
			}

			m_commonActions.Add(new BaseAction(
				Resources.Print,
				new GenericManualCommand<bool>(Print),
				new PrintIcon()));
			
			if (DatabaseManager.IsJournalSupported)
			{
				m_commonActions.Add(new BaseAction(
					Resources.Show_journal,
					new ManualCommand(ShowJournal),
					new JournalIcon()));
			}

			m_commonActions.Add(
				new BaseAction(
					Resources.Show_settings,
					new ManualCommand(ToggleShowSetup),
					new SettingsIcon()));

			// FindResource throws if the application has no "HelpIcon" resource.
			m_commonActions.Add(
				new BaseAction(
					Resources.Show_help,
					new ManualCommand(ShowHelp),
					new ContentControl { Style = (Style)Application.Current.FindResource("HelpIcon") }));

			// Enabled state and visibility are bound to CanClearData and ShowClearData on this
			// view model, so those properties must raise change notifications for the button to
			// follow.
			m_extraActions.Add(
				new BaseAction(
					Resources.Clear_data_for_current_test,
					new ManualCommand(ClearTestData),
					new GarbageCanIcon(),
					new Binding("CanClearData") { Source = this },
					new Binding("ShowClearData") { Source = this }));

			if (DatabaseManager.SupportDataSave)
			{
				m_extraActions.Add(
					new BaseAction(
						Resources.Save_Current_Session_To_File,
						SaveToFileCommand = new ManualCommand(SaveToFile, CanSaveToFile),
						new SaveToFileIcon()));
				m_extraActions.Add(
					new BaseAction(
						Resources.Open_Session_From_File,
						new ManualCommand(OpenFromFile),
						new FolderOpenIcon()));
			}
			
			// These three subscriptions feed the save-command updates, session slots and LED
			// colour handled in the event methods below.
			DatabaseManager.DatabaseManagerPropertyChanged += OnDatabaseManagerPropertyChanged;
			ModuleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;
			EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;

			// Hook up the local list of sessions with changes made in the underlying database session
			m_sessions = ModuleController.Sessions.Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
			foreach (ISession session in m_sessions)
			{
				m_session[session.Earside.Index()] = session;
				session.PropertyChanged += OnCurrentSessionPropertyChanged;
			}

			// Test visibility is driven by ITest.IsShown, which ShownTestSettings, Activate and
			// OnTestsToShowCollectionChanged set.
			m_visibleTest = new FilteredObservableCollection<ITest>(m_tests, test => test.IsShown);
			new CollectionElementPropertyObserver<ITest>(m_tests, OnTestsCollectionPropertyChanged);

			m_visibleSetups = new FilteredObservableCollection<ISetup>(m_setups, setup => (setup != null) && setup.IsShown);
			// The observer watches a null-free view of the setups, so an IsShown change on any
			// setup reaches OnSetupPropertyChanged.
			new CollectionElementPropertyObserver<ISetup>(new FilteredObservableCollection<ISetup>(m_setups, setup => (setup != null)), OnSetupPropertyChanged);

			// Assigned through the property so that CanEditAccessLevels is announced; the next
			// line subscribes through the field that this setter filled.
			AccessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
			m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;

			// If KeyMapSettings is not registered or has no entry for this module, m_keyMapSetting
			// stays null.
			SeldavexServiceProvider.Resolve<KeyMapSettings>()?.ModuleKeyMaps.TryGetValue(module.ModuleId, out m_keyMapSetting);
			// Must come after the key-map lookup, because reading KeyboardHandler creates the
			// handler with the key map it has at that moment.
			m_module.KeyboardHandler = KeyboardHandler;
		}

		public virtual bool ShowClearData
		{
			// Always visible in this class; the setter discards its value.
			get { return true; }
			set { }
		}

		public virtual bool CanClearData
		{
			get
			{
				// When clearing everything is allowed or forced, any test holding clearable data
				// enables the action. Otherwise only the selected test counts. For example, with
				// both flags false and no selected test, the result is false.
				return AllowClearAllData || AlwaysClearAllData ?
						 m_tests.Any(t => t.CanClearData) :
						 m_selectedTest?.CanClearData == true;
			}
		}
		protected virtual bool AllowClearAllData => false;
		protected virtual bool AlwaysClearAllData => false;

		/// <summary>
		/// Asks through a dialog first. An OK answer clears the selected test. When clearing all is
		/// forced or the answer was YesToAll, it also clears every test and the session of the
		/// selected module's data-save id, and resets the selected test's data set. CanClearData is
		/// re-announced whatever the answer.
		/// </summary>
		protected virtual void ClearTestData()
		{
			if (CanClearData)
			{
				var result = SuiteProps.Dialog.ShowDialog(new ClearTestDataDialogViewModel(AllowClearAllData));
				if (result.IsOK())
				{
					m_selectedTest?.ClearData();
					if (AlwaysClearAllData || result == ButtonType.YesToAll)
					{
						foreach (ITest test in m_tests)
							test.ClearData();
						// Delete data in all modules
						var dataSessionModuleId = m_moduleController.SelectedModule.ModuleId.DataSaveIn();
						m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == dataSessionModuleId)?.Clear();
						m_selectedTest?.UpdateDataSet(null);
					}
				}
				OnPropertyChanged(nameof(CanClearData));
			}
		}

		protected virtual void OpenFromFile()
		{
			try
			{
				// Loads into the sessions chosen by GetSessionBasedOnTestsShown. Nothing happens
				// if no IFileExportImport is registered, and any exception is reported in a
				// message box instead of propagating.
				SuiteProps.Resolve<IFileExportImport>()?.Load(GetSessionBasedOnTestsShown());
			}
			catch (Exception e)
			{
				SuiteProps.ErrorMessageBox(e.Message);
			}
		}

		protected virtual void SaveToFile()
		{
			try
			{
				// Saves the same session selection, passing null as the second argument; failures
				// are reported like OpenFromFile's.
				SuiteProps.Resolve<IFileExportImport>()?.Save(GetSessionBasedOnTestsShown(), null);
			}
			catch (Exception e)
			{
				SuiteProps.ErrorMessageBox(e.Message);
			}
		}

		protected List<ISession> GetSessionBasedOnTestsShown()
		{
			// With a tests-to-show list, each test id is mapped to a module id and duplicates are
			// dropped. For example, three listed tests that map to two module ids return every
			// session of those two ids.
			if (ShownTestSettings?.TestsToShow != null)
			{
				var distinctModuleId = ShownTestSettings.TestsToShow.Select(x => x.ToModuleId()).Distinct();
				return ModuleController.Sessions.Where(x => distinctModuleId.Contains(x.ModuleId)).ToList();
			}
			// Without a tests-to-show list only this module's own sessions are used, found by the
			// data-save id as everywhere else.
			return ModuleController.Sessions.Where(x => x.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
		}

		private void SaveAndExit()
		{
			// The module closes only when SaveSessions reports success.
			if (ModuleController.SaveSessions(false))
				ModuleController.Close();
		}

		private void OnSelectedTestPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(CanClearData))
				OnPropertyChanged(nameof(CanClearData));
		}

		private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IAccessManager.CurrentAccessLevel))
			{
				OnAccessLevelChanged(AccessManager.CurrentAccessLevel);
				OnPropertyChanged(nameof(CanEditAccessLevels));
			}
		}

		protected virtual void OnAccessLevelChanged(AccessLevel accessLevel)
		{ }

		private void OnSetupPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ISetup.IsShown))
			{
				// The index is taken before the filter refresh, so a setup that just became hidden
				// is replaced by the one now at its old position, or by the last one. For example,
				// with visible [A, B, C] and B selected at 1, hiding B selects C. With C selected
				// at 2, hiding C clamps the index to 1 and selects B. A selection that was not
				// visible beforehand gives -1 and stays unchanged.
				var index = m_visibleSetups.IndexOf(m_selectedSetup);
				m_visibleSetups.Update();
				if (!m_visibleSetups.Contains(m_selectedSetup))
				{
					if (index >= m_visibleSetups.Count)
						index = m_visibleSetups.Count - 1;
					// An empty list leaves the selection as it is.
					if (index >= 0)
						SelectedSetup = m_visibleSetups[index];
				}

			}
		}

		/// <summary>
		/// False when no access manager was resolved.
		/// </summary>
		public bool CanEditAccessLevels => AccessManager?.CurrentAccessLevel.CanChangeAccess() == true;

		/// <summary>
		/// Cycles the access level. Ctrl steps down, wrapping from below Factory to the highest
		/// level; otherwise it steps up, wrapping past the highest back to Factory. The request
		/// goes through TryToSetAccessLevel, and its outcome is not checked here.
		/// </summary>
		private static void UnlockSettings()
		{
			var accessManager = SeldavexServiceProvider.Resolve<IAccessManager>();
			AccessLevel accessLevel;
			if (KeyboardHelper.IsCtrlDown)
			{
				accessLevel = accessManager.CurrentAccessLevel - 1;
				if (accessLevel < AccessLevel.Factory)
					accessLevel = accessManager.HighestAccessLevel;
			}
			else
			{
				accessLevel = accessManager.CurrentAccessLevel + 1;
				if (accessLevel > accessManager.HighestAccessLevel)
					accessLevel = AccessLevel.Factory;
			}
			accessManager.TryToSetAccessLevel(accessLevel);
		}

		/// <summary>
		/// While setup is shown the selected setup's help is used; otherwise the selected test's,
		/// or null when no test is selected.
		/// </summary>
		protected virtual string HelpFile => IsShowingSetup ? m_selectedSetup.HelpFile : m_selectedTest?.HelpFile;

		public virtual void ShowHelp()
		{
			ShowHelp(HelpFile);
		}

		protected void ShowHelp(string helpFile)
		{
			Help.HelpManager.ShowHelp(helpFile);
		}

		private void Save()
		{
			// The success result is ignored here, unlike SaveAndExit.
			ModuleController.SaveSessions(false);
		}

		private bool CanSave()
		{
			return DatabaseManager.CanSave;
		}

		protected virtual bool CanSaveToFile()
		{
			return DatabaseManager.HasData;
		}

		protected virtual void Print(bool direct)
		{
			ModuleController.Print(direct);
		}

		private void ShowJournal()
		{
			ModuleController.IsShowingJournalEditor = !ModuleController.IsShowingJournalEditor;
		}

		private void ToggleShowSetup()
		{
			ShowSetup(!IsShowingSetup);
		}

		/// <summary>
		/// Opening builds the setups if needed, turns off keyboard preview and installs an override
		/// that routes Back, OneLevelBack and ShowHelp here. It then picks a setup: the one given,
		/// else the shown selected test's setup, else the first setup whose tab count is not zero.
		/// A setup with null SetupTabs also passes that test, because the null count is not equal
		/// to 0. IsShowingSetup is set last, so the test's OnSetup call sees the chosen setup.
		/// Closing clears the flag, saves settings and restores preview mode with no override.
		/// </summary>
		protected virtual void ShowSetup(bool show, ISetup selectedSetup = null)
		{
			SuiteProps.StartWaitCursor();
			if (show)
			{
				CreateSetups();
				var keyboardOverrider = ModuleController.KeyboardOverrider;
				keyboardOverrider.PreviewMode = false;
				keyboardOverrider.OverrideCommand = cmd =>
					{
						switch (cmd)
						{
							case Commands.Back:
							case Commands.OneLevelBack:
								Back();
								return true;
							case Commands.ShowHelp:
								ShowHelp();
								return true;
						}
						return false;
					};

				if (selectedSetup != null)
					SelectedSetup = selectedSetup;
				else if ((m_selectedTest != null) && m_selectedTest.IsShown && (m_selectedTest.Setup != null))
					SelectedSetup = m_selectedTest.Setup;
				else
					SelectedSetup = m_setups.FirstOrDefault(x => x.SetupTabs?.Count != 0);


				IsShowingSetup = true;
			}
			else
			{
				IsShowingSetup = false;
				ModuleController.SettingsManager.Save();
				var keyboardOverrider = SeldavexServiceProvider.Resolve<IKeyboardOverrider>();
				keyboardOverrider.PreviewMode = true;
				keyboardOverrider.OverrideCommand = null;
			}
		}

		private void SelectTest(ITest test)
		{
			SelectedTest = test;
		}

		/// <summary>
		/// Back leaves setup first; only from the test view does it go back through the module
		/// controller.
		/// </summary>
		private void Back()
		{
			if (IsShowingSetup)
				ShowSetup(false);
			else
				ModuleController.Back();
		}

		private void OnTestsCollectionPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(ITest.IsShown))
			{
				// Both filters are refreshed, since a test's visibility can also hide or show its
				// setup.
				VisibleTest.Update();
				m_visibleSetups.Update();
			}
		}

		private void OnDatabaseManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(DatabaseManager.HasData))
			{
				SaveCommand?.Update();
				SaveToFileCommand?.Update();
			}
		}

		/// <summary>
		/// Only sessions stored under this module's data-save id are tracked. Every handled case
		/// jumps to Move, so the save commands are refreshed after any change. Remove and Replace
		/// skip sessions that were never tracked, which avoids detaching a handler that was not
		/// attached. Any other action value throws.
		/// </summary>
		private void OnCurrentSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (ISession newSession in args.NewItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
					{
						newSession.PropertyChanged += OnCurrentSessionPropertyChanged;
						m_sessions.Add(newSession);
						SetSession(newSession.Earside, newSession);
					}
					goto case NotifyCollectionChangedAction.Move;

				case NotifyCollectionChangedAction.Remove:
					foreach (ISession oldSession in args.OldItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
					{
						if (m_sessions.Contains(oldSession))
						{
							oldSession.PropertyChanged -= OnCurrentSessionPropertyChanged;
							m_sessions.Remove(oldSession);
							SetSession(oldSession.Earside, null);
						}
					}
					goto case NotifyCollectionChangedAction.Move;

				case NotifyCollectionChangedAction.Replace:
					foreach (ISession oldSession in args.OldItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
					{
						if (m_sessions.Contains(oldSession))
						{
							oldSession.PropertyChanged -= OnCurrentSessionPropertyChanged;
							m_sessions.Remove(oldSession);
							SetSession(oldSession.Earside, null);
						}
					}
					foreach (ISession newSession in args.NewItems.Cast<ISession>().Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()))
					{
						newSession.PropertyChanged += OnCurrentSessionPropertyChanged;
						m_sessions.Add(newSession);
						SetSession(newSession.Earside, newSession);
					}
					goto case NotifyCollectionChangedAction.Move;

				case NotifyCollectionChangedAction.Reset:
					// On Reset the old subscriptions are dropped and the ear slots cleared before the
					// list is rebuilt; without this, sessions still alive would raise the handler
					// twice, and a slot whose session vanished would keep it.
					foreach (ISession session in m_sessions)
					{
						session.PropertyChanged -= OnCurrentSessionPropertyChanged;
						SetSession(session.Earside, null);
					}
					m_sessions = ModuleController.Sessions.Where(n => n.ModuleId == m_module.ModuleId.DataSaveIn()).ToList();
					foreach (ISession session in m_sessions)
					{
						session.PropertyChanged += OnCurrentSessionPropertyChanged;
						SetSession(session.Earside, session);
					}
					goto case NotifyCollectionChangedAction.Move;

				case NotifyCollectionChangedAction.Move:
					SaveCommand?.Update();
					SaveToFileCommand?.Update();
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// New data changes whether saving is possible. This handler is only attached to sessions
		/// with the data-save id, so the device name and serial are copied only when that id also
		/// equals the hardware-needed id and hardware is present.
		/// </summary>
		private void OnCurrentSessionPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(IObservableData.HasNewData))
			{
				SaveCommand?.Update();
				SaveToFileCommand?.Update();

				// extract name and serial number from hardware into the session
				if (sender is ISession session &&
					session.HasNewData &&
					session.ModuleId == m_module.ModuleId.HardwareNeeded() &&
					Hardware != null)
				{
					session.DeviceName = Hardware.Name;
					session.DeviceSerial = Hardware.Device?.GetInterface<IProductInfo>()?.Serial;
				}
			}
		}

		private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(Earside))
			{
				// The ear side is relayed as this view model's own property, and the LED colour
				// follows it.
				OnPropertyChanged(nameof(Earside));
				UpdateLed();
			}
		}

		/// <summary>
		/// Only the first added or removed id is examined, and other actions are ignored. An added
		/// id shows its test only if the feature is allowed; a removed id hides its test.
		/// </summary>
		protected virtual void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					var testId = (TestId)args.NewItems[0];
					var test = m_tests.FirstOrDefault(n => n.TestId == testId);
					if (test != null)
					{
						// if new setting is added
						test.IsShown = test.IsFeatureAllowed;
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					var oldTestId = (TestId)args.OldItems[0];
					var oldTest = m_tests.FirstOrDefault(n => n.TestId == oldTestId);
					if (oldTest != null)
						oldTest.IsShown = false;
					break;
			}
		}

		public IObservableCollection<ITest> Tests => m_tests;

		public virtual ITest SelectedTest
		{
			get { return m_selectedTest; }
			// The order matters. The old test is detached, deactivated and its actions removed
			// before the new one is stored and pushed to the selected module. The new test is
			// activated only while the module is active, because Activate does that itself
			// otherwise. Setting null leaves CurrentView showing the previous test's view.
			set
			{
				if (value == m_selectedTest)
					return;

				SeldavexServiceProvider.Resolve<IBusyCursorService>().StartBusy();
				if (m_selectedTest != null)
				{
					m_selectedTest.PropertyChanged -= OnSelectedTestPropertyChanged;
					m_selectedTest.Deactivate(true);
					foreach (IAction action in m_selectedTest.Actions)
						m_extraActions.Remove(action);
				}

				var oldTest = m_selectedTest;
				m_selectedTest = value;
				ModuleController.SelectedModule.SelectedTest = m_selectedTest;
				if (m_selectedTest != null)
				{
					if (m_isActive)
						m_selectedTest.Activate(true);
					CurrentView = m_selectedTest.View;
					foreach (IAction action in m_selectedTest.Actions)
						m_extraActions.Add(action);
					m_selectedTest.PropertyChanged += OnSelectedTestPropertyChanged;
				}
				OnPropertyChanged(nameof(SelectedTest));
				OnPropertyChanged(nameof(CanClearData));
				OnTestSelected(oldTest, m_selectedTest);
			}
		}

		protected virtual void OnTestSelected(ITest oldTest, ITest newTest)
		{
		}

		public UIElement CurrentView
		{
			get { return m_currentView; }
			set { SetProperty(value, ref m_currentView); }
		}

		private void CreateSetups()
		{
			// Runs only while the list is empty, so it builds once. The general setup comes first,
			// followed by each test's distinct non-null setup, compared by reference.
			if (m_setups.Count == 0)
			{
				var generalSetup = GenerateGeneralSetup();
				if (generalSetup != null)
					m_setups.Add(generalSetup);
				foreach (var test in Tests)
				{
					if ((test.Setup != null) && !m_setups.Any(x => x == test.Setup))
						m_setups.Add(test.Setup);
				}
			}
		}

		/// <summary>
		/// Opens setup on the first setup that has a tab containing the given settings, selecting
		/// that tab; returns false, with the wait cursor already started, when no tab matches.
		/// </summary>
		public bool ShowSetup(ISettings settings)
		{
			SuiteProps.StartWaitCursor();
			CreateSetups();

			foreach (var setup in m_setups)
			{
				if (setup != null)
				{
					var tab = setup.SetupTabs?.FirstOrDefault(x => x.Contains(settings));
					if (tab != null)
					{
						setup.SelectedSetupTab = tab;
						ShowSetup(true, setup);
						return true;
					}
				}
			}
			return false;
		}

		public bool IsShowingSetup
		{
			get { return m_isShowingSetup; }
			set
			{
				// The selected test is told only when the flag actually changes.
				if (SetProperty(value, ref m_isShowingSetup))
				{
					m_selectedTest?.OnSetup(m_isShowingSetup);
				}
			}
		}
		public IObservableCollection<IAction> Actions => m_actions;
		public IObservableCollection<IAction> ExtraActions => m_extraActions;
		public UIElement Tools => m_tools;

		public UIElement ToolControls => m_toolControls;

		public virtual IList<ISession> Sessions => m_sessions;

		public virtual ISession[] Session => m_session;

		protected void SetSession(Earside earside, ISession session)
		{
			// Ear sides other than Left, Right and Binaural are ignored.
			switch (earside)
			{
				case Earside.Left:
					LeftSession = session;
					break;
				case Earside.Right:
					RightSession = session;
					break;
				case Earside.Binaural:
					BothSession = session;
					break;
			}
		}

		public virtual ISession LeftSession
		{
			get { return m_session[0]; }
			set { SetProperty(value, ref m_session[0]); }
		}

		public virtual ISession RightSession
		{
			get { return m_session[1]; }
			set { SetProperty(value, ref m_session[1]); }
		}

		public virtual ISession BothSession
		{
			get { return m_session[2]; }
			set { SetProperty(value, ref m_session[2]); }
		}

		public IObservableCollection<ISetup> Setups => m_setups;

		public FilteredObservableCollection<ITest> VisibleTest => m_visibleTest;

		public ISetup SelectedSetup
		{
			get { return m_selectedSetup; }
			set { SetProperty(value, ref m_selectedSetup); }
		}

		protected ShownTestSettings ShownTestSettings
		{
			get => m_shownTestSettings;
			// Moves the TestsToShow subscription to the new settings and recomputes visibility.
			// With settings, a test is shown only if its feature is allowed and its id is listed,
			// so an allowed but unlisted test is hidden. With null, every allowed test is shown.
			set
			{
				if (m_shownTestSettings != null)
					m_shownTestSettings.TestsToShow.CollectionChanged -= OnTestsToShowCollectionChanged;
				m_shownTestSettings = value;
				if (m_shownTestSettings != null)
				{
					m_shownTestSettings.TestsToShow.CollectionChanged += OnTestsToShowCollectionChanged;
					foreach (ITest test in Tests)
						test.IsShown = test.IsFeatureAllowed && m_shownTestSettings.TestsToShow.Contains(test.TestId);
				}
				else
				{
					foreach (ITest test in Tests)
						test.IsShown = test.IsFeatureAllowed;
				}
			}
		}

		public FilteredObservableCollection<ISetup> VisibleSetups => m_visibleSetups;

		public Module Module => m_module;

		public IModuleController ModuleController => m_moduleController;

		public virtual IEarsideController EarsideController => m_moduleController.EarsideController;

		public virtual Earside Earside
		{
			get { return EarsideController.Earside; }
			set { EarsideController.Earside = value; }
		}

		public IAccessManager AccessManager
		{
			get { return m_accessManager; }
			// A change re-announces CanEditAccessLevels, which depends on the manager.
			private set { if (SetProperty(value, ref m_accessManager)) OnPropertyChanged(nameof(CanEditAccessLevels)); }
		}

		public IObservableCollection<IAction> CommonActions => m_commonActions;

		public bool IsActive => m_isActive;

		public virtual void Activate()
		{
			// Calling it again while active returns at once. Visibility is recomputed first, so
			// the fallback below picks a shown test. A default test id from the selected module's
			// parameters is used once: the parameters are cleared even when no test matches, and
			// then the first shown test is used instead.
			lock (this)
			{
				if (m_isActive)
					return;
				if (m_shownTestSettings != null)
				{
					foreach (ITest test in Tests)
						test.IsShown = test.IsFeatureAllowed && ShownTestSettings.TestsToShow.Contains(test.TestId);
				}

				if (m_selectedTest == null)
				{
					if (ModuleController.SelectedModule.Parameters is TestId defaultTestId &&
						defaultTestId != TestId.Unknown)
					{
						SelectedTest = m_tests.FirstOrDefault(t => t.TestId == defaultTestId);
						ModuleController.SelectedModule.Parameters = null;
					}
					if (SelectedTest == null)
						SelectedTest = m_tests.FirstOrDefault(t => t.IsShown);
				}

				// The flag is set only now, so the setter above does not activate a test it selects;
				// the selected test is activated here, once.
				m_isActive = true;
				if (m_selectedTest != null)
				{
					m_selectedTest.Activate(true);
					CurrentView = m_selectedTest.View;
				}
				// Keyboard preview is turned on for the test view, and the LED is refreshed now
				// that the module counts as active.
				SeldavexServiceProvider.Resolve<IKeyboardOverrider>().PreviewMode = true;
				OnPropertyChanged(nameof(CanClearData));
				UpdateLed();
			}
		}

		public virtual IHardware Hardware
		{
			// Looked up on every read; the protected setter discards its value.
			get { return ModuleController.GetHardware(m_module.ModuleId); }
			protected set { }
		}

		public virtual void Deactivate()
		{
			// Reverses Activate. The selected test is deactivated, the view is cleared, the LED is
			// set to red and keyboard preview is turned off.
			lock (this)
			{
				if (!m_isActive)
					return;
				m_selectedTest?.Deactivate(true);
				CurrentView = null;
				Hardware?.Device?.SetLed(LedColors.Red);
				SeldavexServiceProvider.Resolve<IKeyboardOverrider>().PreviewMode = false;
				m_isActive = false;
			}
		}

		private void UpdateLed()
		{
			// Only while the module is active and the hardware setting asks for it: cyan for left,
			// orange for right, red for binaural and white otherwise.
			if (m_isActive && ModuleController.SettingsManager.GetSetting<HardwareSettings>().ShowEarsideOnLed)
			{
				var hardwareDevice = Hardware?.Device;
				if (hardwareDevice != null)
				{
					switch (Earside)
					{
						case Earside.Left:
							hardwareDevice.SetLed(LedColors.Cyan);
							break;
						case Earside.Right:
							hardwareDevice.SetLed(LedColors.Orange);
							break;
						case Earside.Binaural:
							hardwareDevice.SetLed(LedColors.Red);
							break;
						default:
							hardwareDevice.SetLed(LedColors.White);
							break;
					}
				}
			}
		}

		#region Commands
		public ManualCommand BackCommand { get; set; }
		public GenericManualCommand<ITest> SelectTestCommand { get; set; }
		public ICommand ShowHelpCommand { get; set; }
		public ICommand UnlockSettingsCommand { get; set; }

		#endregion

		#region IKeyboardHandler Members
		public IKeyboardHandler KeyboardHandler => m_keyboardHandler ?? (m_keyboardHandler = new BaseModuleKeyboardHandler(this, m_keyMapSetting, CommandExecuter));

		/// <summary>
		/// In setup only OneLevelBack and ShowHelp are handled. Otherwise the selected test gets
		/// the first chance at the command. ClearData here clears the selected test without the
		/// confirmation dialog and reports the command as handled even when nothing was cleared.
		/// </summary>
		protected virtual bool CommandExecuter(Commands command)
		{
			if (IsShowingSetup)
			{
				switch (command)
				{
					case Commands.OneLevelBack:
						ShowSetup(false);
						return true;

					case Commands.ShowHelp:
						ShowHelp();
						return true;
				}
				return false;
			}

			if (m_selectedTest?.CommandExecuter(command) == true)
				return true;
			switch (command)
			{
				case Commands.ClearData:
					if (SelectedTest?.CanClearData == true)
						SelectedTest.ClearData();
					return true;
				case Commands.Back:
					Back();
					return true;
				case Commands.ShowHelp:
					ShowHelp();
					return true;
				case Commands.LeftEarSelect:
					Earside = Earside.Left;
					return true;
				case Commands.RightEarSelect:
					Earside = Earside.Right;
					return true;
			}
			return false;
		}
		#endregion
		#region abstract implementations

		protected virtual ISetup GenerateGeneralSetup()
		{
			// Receives the tests-to-show settings current at the first setup build, because
			// CreateSetups runs only once.
			return new GeneralModuleSetup(m_shownTestSettings, this);
		}

		protected override FrameworkElement GenerateView()
		{
			return new BaseModuleView(this);
		}

		/// <summary>
		/// Requires View to be a BaseModuleView, which GenerateView here produces.
		/// </summary>
		public UIElement ExtraActionsButton => ((BaseModuleView)View).MoreButton;

		#endregion
	}
}
