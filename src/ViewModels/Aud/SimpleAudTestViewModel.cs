/*
 * Backs a simple audiometry test screen where the user clicks on audiogram graphs to place, move
 * and remove threshold points. Graph coordinates are snapped to the nearest standard frequency on
 * a log scale and to a 5 dB level step. The point is then written into the curve that the current
 * CurveType and ear select, and that curve is created if it is missing. The curves live in the Aud
 * session's data set for the Simple test. That set is filtered to insert, headphone, MCL and UCL
 * curves, wrapped in curve view models, and split by ear into legend entries. Handlers on the
 * session collections rebind DataSet when sessions or their data sets change, and the DataSet
 * setter passes each new set to the filter and the overlay controller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.Views.Aud;

namespace Modules.BaseModule.ViewModels.Aud
{

    /// <summary>
    /// Test view model that also acts as the store and data source for its own audiogram graphs and
    /// as the command source for their legend entries.
    /// </summary>
    public class SimpleAudTestViewModel : BaseTestViewModel, IAudiometryStoreViewModel, IAudiometryDataViewModel, ILegendCommands
    {
        #region Fields
        /// <summary>
        /// One graph per ear value, indexed by the Earside cast to int, so the left, right and both
        /// properties read slots filled in the constructor through i.ToEarside().
        /// </summary>
        private readonly AudiogramGraphViewModel[] m_audiogramGraphViewModels = new AudiogramGraphViewModel[3];
        /// <summary>
        /// Legend collections exist only for the left and right ears; the combined graph has no
        /// legend of its own.
        /// </summary>
        private readonly ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[] m_audiogramLegends = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[2];
        /// <summary>
        /// Standard audiometric frequencies in Hz; RoundFrequency snaps every clicked point to one
        /// of these.
        /// </summary>
        private static readonly List<int> m_frequencies = new List<int>() { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        private AudiometryDataSet m_dataSet;
        /// <summary>
        /// Keeps curves measured on insert or headphone transducers, plus any MCL or UCL curve
        /// whatever its transducer; other curves in the data set are not shown.
        /// </summary>
        private readonly FilteredObservableCollection<AudiometryCurveData> m_filteredAudiogramCurveData;
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;
        private readonly AudSettings m_audSettings;
        private readonly AudiometrySessionOverlayController m_sessionOverlayController;
        /// <summary>
        /// Transducer given to newly created Ac curves; Activate chooses it.
        /// </summary>
        private ITransducer m_acTransducer;
        /// <summary>
        /// Selects which curve StorePoint, DeletePoint and CanDeletePoint work on; defaults to Ac.
        /// </summary>
        private CurveType m_curveType = CurveType.Ac;
        private readonly GeneralSettings m_generalSettings;
        private readonly ITransducerManager m_transducerManager;
        #endregion

        #region Ctor
        public SimpleAudTestViewModel(IModuleController moduleController) : base(moduleController, TestId.Simple, Resources.Aud)
        {
            m_generalSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
            m_sessionOverlayController = new AudiometrySessionOverlayController(moduleController);

            // m_dataSet is still null at this point; the DataSet setter later replaces this
            // collection's base with the real data set.
            m_filteredAudiogramCurveData = new FilteredObservableCollection<AudiometryCurveData>(m_dataSet, curve =>
                (curve.TransducerData?.Transducer?.Type == TransducerType.Insert || curve.TransducerData?.Transducer?.Type == TransducerType.Headphone)
                || curve.ThresholdType.IsMclUcl());

            // Each filtered curve is wrapped in its own curve view model, so the graphs and
            // legends share one view model per curve.
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(m_filteredAudiogramCurveData,
                curve => new AudiogramCurveViewModel(curve, m_audSettings, null));

            for (int i = 0; i < 3; i++)
            {
                m_audiogramGraphViewModels[i] = new AudiogramGraphViewModel(i.ToEarside(), this, null, this);
            }

            DeleteLegendItemCommand = new GenericManualCommand<AudiometryCurveData>(DeleteCurve);
            EditLegendItemDataCommand = new GenericCommand<ICurveData>((c) => { ShowDataEditor(c); });
            CopyLegendItemToOppositeEarCommand = new GenericManualCommand<AudiometryCurveData>(CopyToOppositeEar);
            // Toggles between left and right; from Both it goes to Left.
            SwitchEarsideCommand = new ManualCommand(() => { Earside = Earside == Earside.Left ? Earside.Right : Earside.Left; });

            // Per-ear legend chain: the shared curve view models are filtered by the curve's ear
            // and each match is wrapped in a legend view model.
            for (int i = 0; i < 2; i++)
            {
                Earside earside = i.ToEarside();
                m_audiogramLegends[i] = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>(
                    new FilteredObservableCollection<AudiogramCurveViewModel>(m_audiogramCurveViewModels, curve => curve.AudiometryCurveData.Earside == earside),
                    curve => new AudiogramLegendViewModel(curve, this));
            }

            // First throws when no Aud session exists, so an Aud session must already be present
            // when this view model is built.
            m_moduleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;
            m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).CollectionChanged += OnAudSessionsDataSetsChanged;
            m_transducerManager = SuiteProps.Resolve<IAudCore>().TransducerManager;

            m_actions.Add(new BaseAction(Resources.DataEditor, new ManualCommand(() => { ShowDataEditor(); }), new EditIconLight()));
            
            // Binds whatever Simple data set the Aud session already holds; DataSet stays null if
            // there is none.
            UpdateDataSet();
        }

        private void UpdateDataSet()
        {
            // Takes the first Simple data set in the Aud session, or null when the session has
            // none.
            DataSet = (AudiometryDataSet)m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).FirstOrDefault(n => n.TestId == TestId.Simple);
        }
        #endregion

        #region Properties Tone Audiometry
        public AudiogramGraphViewModel LeftAudiogram => m_audiogramGraphViewModels[(int)Earside.Left]; 
        public AudiogramGraphViewModel RightAudiogram => m_audiogramGraphViewModels[(int)Earside.Right];
        public AudiogramGraphViewModel BothAudiogram => m_audiogramGraphViewModels[(int)Earside.Both];
     
        /// <summary>
        /// Snaps the click to a frequency and level, resolves Both to the currently selected ear,
        /// and gets or creates the target curve. A curve keeps at most one point per frequency, so
        /// clicking a frequency that already has a point moves that point. Example: a click at
        /// (1100, 42.4) snaps to 1000 Hz and 40 dB.
        /// </summary>
        public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            int frequency = RoundFrequency(point.X);
            int level = RoundLevel(point.Y);
            AudiometryCurveData currentCurve = GetCurrentAudiometryCurve(earside == Earside.Both ? Earside : earside);
            // Read-only curves are never edited, but the lookup above may already have created the
            // curve.
            if (currentCurve.IsReadOnly)
            {
                return;
            }
            AudiometryDataPoint dataPointToChange = currentCurve.FirstOrDefault(n => n.Frequency == frequency);

            if (dataPointToChange == null)
            {
                dataPointToChange = new AudiometryDataPoint
                {
                    Frequency = frequency,
                    Level = level,
                    Status = AudStatus.Valid
                };

                currentCurve.Add(dataPointToChange);
                return;
            }

            dataPointToChange.Level = level;
            dataPointToChange.Status = AudStatus.Valid;
        }
        /// <summary>
        /// Reacts to data sets being added to or removed from the Aud session this view model
        /// subscribed to. On Add, the first added Simple set becomes current. On Remove or Replace,
        /// the session is searched again, but only if a Simple set left it. Reset always triggers a
        /// new search, and Move is ignored.
        /// </summary>
        private void OnAudSessionsDataSetsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (args.NewItems?.Cast<IDataSet>().FirstOrDefault(x => x.TestId == TestId.Simple) is AudiometryDataSet audiometryDataSet)
                    {
                        DataSet = audiometryDataSet;
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                {
                    if ((args.OldItems?.Cast<IDataSet>().FirstOrDefault(x => x.TestId == TestId.Simple)) is AudiometryDataSet)
                    {
                        UpdateDataSet();
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                    UpdateDataSet();
                    break;
            }
        }
        /// <summary>
        /// Rebinds when Aud sessions are added or replaced. Removed sessions are ignored, so the
        /// current data set stays bound after its session goes away.
        /// </summary>
        private void OnCurrentSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var session in e.NewItems.Cast<ISession>().Where(newItem => newItem.ModuleId == ModuleId.Aud))
                    {
                        UpdateDataSet(session);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var session in e.NewItems.Cast<ISession>().Where(newItem => newItem.ModuleId == ModuleId.Aud))
                    {
                        UpdateDataSet(session);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    return;
            }
        }

        /// <summary>
        /// Binds the Simple data set of the given session, or of the first Aud session when none is
        /// given, and creates one if it is missing.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            if (session == null)
            {
                session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
            }

            AudiometryDataSet dataSet = (AudiometryDataSet)session?.FirstOrDefault(n => n.TestId == TestId.Simple);
            if (dataSet == null)
            {
                // DataSet is assigned before the Add, because the Add reads the new set back from
                // m_dataSet.
                DataSet = new AudiometryDataSet();
                session.Add(m_dataSet);
            }
            else
            {
                DataSet = dataSet;
            }
        }

        /// <summary>
        /// Only a real change is passed on to the filtered curve collection and the overlay
        /// controller, which keeps the graphs, legends and overlays on the same data set.
        /// </summary>
        public AudiometryDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                if (SetProperty(value, ref m_dataSet))
                {
                    m_filteredAudiogramCurveData.BaseObservableCollection = m_dataSet;
                    m_sessionOverlayController.DataSet = m_dataSet;
                }
            }
        }

        /// <summary>
        /// Adds a new data set to the Aud session only when none is bound yet; the set is added to
        /// the session before it is bound.
        /// </summary>
        private void CreateDataSet()
        {
            if (m_dataSet == null)
            {
                AudiometryDataSet dataSet = new AudiometryDataSet();
                m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).Add(dataSet);
                DataSet = dataSet;
            }
        }
        /// <summary>
        /// Looks up the curve for the current CurveType and ear. With create set, a missing curve
        /// is built, added to the data set and returned. With create false, a missing curve yields
        /// null.
        /// </summary>
        public AudiometryCurveData GetCurrentAudiometryCurve(Earside earside, bool create = true)
        {
            AudiometryCurveData currentCurve = null;

            ThresholdType thresholdType = ThresholdType.Air;
            TransducerType transducerType = TransducerType.Insert;
            switch (m_curveType)
            {
                case CurveType.Ac:
                    currentCurve = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.Air && n.TransducerData?.Transducer?.Type == TransducerType.Insert);
                    break;
                case CurveType.Bc:
                    // Bc picks the air-threshold curve on a headphone transducer.
                    currentCurve = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.Air && n.TransducerData?.Transducer?.Type == TransducerType.Headphone);
                    transducerType = TransducerType.Headphone;
                    break;
                case CurveType.Mcl:
                    currentCurve = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.Mcl);
                    thresholdType = ThresholdType.Mcl;
                    break;
                case CurveType.Ucl:
                    currentCurve = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.Ucl);
                    thresholdType = ThresholdType.Ucl;
                    break;
            }

            // Threshold type defaults to Air and transducer type to Insert, so MCL and UCL curves
            // get the insert transducer from the manager.
            if (currentCurve == null && create)
            {
                if (m_dataSet == null)
                {
                    CreateDataSet();
                }

                currentCurve = m_dataSet.CreateCurve();
                currentCurve.ThresholdType = thresholdType;
                // Ac curves use the transducer chosen in Activate; every other type asks the
                // transducer manager for the type picked above.
                currentCurve.TransducerData = new TransducerData(m_curveType == CurveType.Ac ? m_acTransducer : m_transducerManager.GetTransducer(transducerType));
                currentCurve.Earside = earside;
                m_dataSet.Add(currentCurve);
            }

            return currentCurve;
        }

        #endregion

        #region  Graph Methods
        /// <summary>
        /// Clamps to the -10..120 dB range and snaps to the nearest 5 dB step. Because the
        /// remainder is an integer, remainders 0-2 round down and 3-4 round up: 12 gives 10, 13
        /// gives 15. The remainder is taken as non-negative, so -8 gives -10 and -7 gives -5.
        /// </summary>
        internal int RoundLevel(double dblValue)
        {
            // Math.Round rounds halves to even by default, so 12.5 becomes 12 and then 10, while
            // 13.5 becomes 14 and then 15.
            int i = (int)Math.Round(dblValue);

            if (i < -10)
            {
                i = -10;
            }

            if (i > 120)
            {
                i = 120;
            }

            int remainder = (i % 5 + 5) % 5;
            if (remainder < 2.5)
            {
                i -= remainder;
            }
            else
            {
                i = i - remainder + 5;
            }

            return i;
        }
        /// <summary>
        /// Clamps to 125..8000 Hz and picks the list frequency closest on a log scale. For 5000 Hz,
        /// ln(5000/4000)=0.223 and ln(6000/5000)=0.182, so it returns 6000, even though both are
        /// 1000 Hz away.
        /// </summary>
        internal int RoundFrequency(double dblValue)
        {
            int i = (int)Math.Round(dblValue);

            if (i < 125)
            {
                i = 125;
            }

            if (i > 8000)
            {
                i = 8000;
            }

            int outFreq = 0;
            double diff = double.MaxValue;

            foreach (int frequency in m_frequencies)
            {
                double distance = Math.Abs(Math.Log(i) - Math.Log(frequency));

                // The strict comparison means an exact tie keeps the lower frequency found first.
                if (distance < diff)
                {
                    diff = distance;
                    outFreq = frequency;
                }
            }

            return outFreq;
        }

        /// <summary>
        /// Checks whether the point has matching point in the current curve data.
        /// </summary>
        public bool CanDeletePoint(Point point, Earside earside)
        {
            int frequency = RoundFrequency(point.X);
            int level = RoundLevel(point.Y);
            // create is false, so asking about a point never creates a curve or a data set.
            AudiometryCurveData currentCurve = GetCurrentAudiometryCurve(earside == Earside.Both ? Earside : earside, false);
            if (currentCurve == null || currentCurve.IsReadOnly)
            {
                return false;
            }
            // A point matches only if both the snapped frequency and the snapped level are equal.
            AudiometryDataPoint matchingPoint = currentCurve.FirstOrDefault(n => n.Frequency == frequency && n.Level == level);
            return matchingPoint != null;
        }

        public void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            int deleteFrequency = RoundFrequency(point.X);
            int deleteLevel = RoundLevel(point.Y);
            // With create left true, a delete on an ear with no curve creates an empty curve,
            // finds no point, and the empty-curve check below removes it again.
            AudiometryCurveData currentCurveData = GetCurrentAudiometryCurve(earside == Earside.Both ? Earside : earside);
            AudiometryDataPoint dataPointToDelete = currentCurveData?.FirstOrDefault(n => n.Frequency == deleteFrequency && n.Level == deleteLevel);

            if (dataPointToDelete != null)
            {
                currentCurveData.Remove(dataPointToDelete);
            }

            // Removing the last point removes the whole curve from the data set.
            if (currentCurveData?.Count == 0)
            {
                DeleteCurve(currentCurveData);
            }
        }
        #endregion

        #region ILegend Methods
        /// <summary>
        /// Does nothing when no data set is bound.
        /// </summary>
        internal void DeleteCurve(AudiometryCurveData audiometryCurveData)
        {
            DataSet?.Remove(audiometryCurveData);
        }

        /// <summary>
        /// Copies a curve to the other ear. A target curve counts as existing when it has the
        /// opposite ear, the same threshold type and the same transducer. An existing target is
        /// replaced only after the user confirms; declining leaves both ears unchanged. The copy is
        /// a clone with only the ear flipped.
        /// </summary>
        private void CopyToOppositeEar(AudiometryCurveData audiometryCurveData)
        {
            AudiometryCurveData existingCurveForOppositeEar = m_dataSet.FirstOrDefault(n => n.Earside == audiometryCurveData.Earside.Opposite() && n.ThresholdType == audiometryCurveData.ThresholdType && n.TransducerData?.Transducer == audiometryCurveData.TransducerData?.Transducer);

            if (existingCurveForOppositeEar != null)
            {
                if (SuiteProps.QuestionMessageBox("The ear already has a curve. Overwrite?"))
                {
                    m_dataSet.Remove(existingCurveForOppositeEar);

                    AudiometryCurveData newCurveData = (AudiometryCurveData)audiometryCurveData.Clone();
                    newCurveData.Earside = newCurveData.Earside.Opposite();
                    m_dataSet.Add(newCurveData);
                }
            }
            else
            {
                AudiometryCurveData newCurveData = (AudiometryCurveData)audiometryCurveData.Clone();
                newCurveData.Earside = newCurveData.Earside.Opposite();
                m_dataSet.Add(newCurveData);
            }
        }
        #endregion


        #region Binding Source Properties
        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        /// <summary>
        /// Overlay curves come from other sessions and are handled entirely by the overlay
        /// controller.
        /// </summary>
        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_sessionOverlayController.OverlayAudiogramCurveViewModels;

        public AudSettings AudSettings => m_audSettings;

        public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;
        public AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings.AudiometryGeneralSettings;
        public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> LeftAudiogramLegends => m_audiogramLegends[(int)Earside.Left];
        public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> RightAudiogramLegends => m_audiogramLegends[(int)Earside.Right];
        /// <summary>
        /// Changing this moves later store and delete actions to another curve; existing curves are
        /// left as they are.
        /// </summary>
        public CurveType CurveType
        {
            get => m_curveType;
            set => SetProperty(value, ref m_curveType);
        }
        public GeneralSettings GeneralSettings => m_generalSettings;
        public override void Activate(bool loadDefaults = true)
        {
            // Default to left right not both for now.   
            if (Earside >= Earside.Both)
            {
                Earside = m_generalSettings.DefaultEarside;
            }

            base.Activate(loadDefaults);

            // The Ac transducer comes from the first existing air curve on an insert transducer,
            // the only kind the Ac lookup finds; with no such curve it falls back to the insert
            // transducer. This runs before UpdateDataSet, so it reads the data set that was loaded
            // earlier.
            m_acTransducer = m_dataSet?.FirstOrDefault(n => n.ThresholdType == ThresholdType.Air && n.TransducerData?.Transducer?.Type == TransducerType.Insert)?.TransducerData?.Transducer ?? m_transducerManager.GetTransducer(TransducerType.Insert);
            // Passing null rebinds to the first Aud session, creating its Simple data set if it
            // has none.
            UpdateDataSet(null);
            m_filteredAudiogramCurveData.Update();

            // Side panels are built only on the first activation, and the controls panel is shown
            // first.
            if (SidePanels.Count == 0)
            {
                SidePanels.Add(new BaseSidePanel(new ControlsIcon(), new SimpleAudSidePanel(this), false));
                SidePanels.Add(new BaseSidePanel(new Eye(), new ToneAudiometryOverlaysSidePanel(m_sessionOverlayController), false));

                ActiveSidePanel = m_sidePanels[0];
            }
        }

        /// <summary>
        /// Removes every curve from the current data set; does nothing when none is bound.
        /// </summary>
        public override void ClearData()
        {
            m_dataSet?.Clear();
        }

        /// <summary>
        /// Opens the editor on the whole data set. A curve that is not audiometry data preselects
        /// nothing, and the current ear is passed in.
        /// </summary>
        private void ShowDataEditor(ICurveData curveData = null)
        {
            AudiometryDataEditorViewModel vm = new AudiometryDataEditorViewModel(m_dataSet, curveData as AudiometryCurveData) {SelectedEarside = Earside};
            SuiteProps.Dialog.ShowDialog(vm);
        }
        #endregion

       
        #region Commands
        /// <summary>
        /// Bound to the legend entries and runs DeleteCurve on the entry's curve.
        /// </summary>
        public ICommand DeleteLegendItemCommand { get; }


        public ICommand CopyLegendItemToOppositeEarCommand { get; }

        public ICommand EditLegendItemDataCommand { get; }
        public ICommand EditLegendItemCommentsCommand { get; }
        /// <summary>
        /// Exposed as ManualCommand rather than ICommand, the only command here typed that way.
        /// </summary>
        public ManualCommand SwitchEarsideCommand { get; }

        #endregion

        /// <summary>
        /// The view gets this view model as its data source.
        /// </summary>
        protected override FrameworkElement GenerateView() => new SimpleAudTestView(this);
    }
}
