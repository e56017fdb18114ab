/*
 * Builds and manages the list of earlier audiometry sessions that can be laid over the current
 * audiogram. Setting DataSet rebuilds that list. LoadOverlaySessions creates one
 * AudiometrySessionOverlayViewModel for each qualifying past session, newest first, each with its
 * own colour and the CopyToCurrent callback. The controller listens to each session view model. It
 * adds or removes that session's curves in OverlayAudiogramCurveViewModels as the session becomes
 * visible or hidden, and passes its highlight state on to its curves. CopyToCurrent writes a
 * chosen past session's curves into DataSet, replacing curves that match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiometrySessionOverlayController : PropertyChangeHelper
    {
        private readonly IModuleController m_moduleController;
        private readonly AudSettings m_audSettings;
        private AudiometryDataSet m_dataSet;
        private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();
        private IList<AudiometrySessionOverlayViewModel> m_overlaySessionViewModels;
        /// <summary>
        /// Palette handed out in order to the overlay sessions; with eight sessions, the seventh
        /// and eighth reuse the first two colours.
        /// </summary>
        private readonly List<Color> m_overlayColors = new List<Color> { Colors.LightSeaGreen, Colors.DarkSalmon, Colors.LightCoral, Colors.CornflowerBlue, Colors.MediumTurquoise, Colors.Peru };

        public AudiometrySessionOverlayController(IModuleController moduleController)
        {
            m_moduleController = moduleController;
            // The settings object is fetched once here and shared with every session view model
            // built later.
            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
        }

        public IList<AudiometrySessionOverlayViewModel> OverlaySesssionViewModels
        {
            get { return m_overlaySessionViewModels; }
        }

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels
        {
            get { return m_overlayAudiogramCurveViewModels; }
        }

        public AudSettings AudSettings
        {
            get { return m_audSettings; }
        }

        public AudiometryViewSettings AudiometryViewSettings
        {
            get { return m_audSettings.AudiometryViewSettings; }
        }

        public AudiometryDataSet DataSet
        {
            get { return m_dataSet; }
            set
            {
                // Only a real change of data set rebuilds the overlay list; assigning the same
                // instance again keeps the sessions and their shown state.
                if (SetProperty(value, ref m_dataSet))
                {
                    UpdateSessions();
                }
            }
        }

        /// <summary>
        /// Builds the list first if it has not been loaded, so a toggle can arrive before any
        /// DataSet assignment. An index at or beyond the count is ignored. Flipping IsShown changes
        /// IsVisible, which this controller turns into adding or removing the session's curves.
        /// </summary>
        public void ToggleSession(int index)
        {
            LoadOverlaySessions();
            if (m_overlaySessionViewModels.Count > index)
            {
                m_overlaySessionViewModels[index].IsShown = !m_overlaySessionViewModels[index].IsShown;
            }
        }

        /// <summary>
        /// Clearing the curves and nulling the list before loading is what forces
        /// LoadOverlaySessions to rebuild; without the null it would return early with the old
        /// list. The new view models start hidden, so no overlay stays drawn after a rebuild.
        /// </summary>
        public void UpdateSessions()
        {
            m_overlayAudiogramCurveViewModels.Clear();
            m_overlaySessionViewModels = null;
            LoadOverlaySessions();
            OnPropertyChanged(nameof(OverlaySesssionViewModels));
        }

        private void LoadOverlaySessions()
        {
            // The lock covers only the check and the assignment, so only one caller goes on to
            // fill the list; the list is published empty before it is filled.
            lock (this)
            {
                if (m_overlaySessionViewModels != null)
                {
                    return;
                }

                m_overlaySessionViewModels = new List<AudiometrySessionOverlayViewModel>();
            }
            m_overlayAudiogramCurveViewModels.Clear();
            // With no selected client the list stays empty but non-null, so later calls do not
            // retry until UpdateSessions runs.
            if (m_moduleController.Database.SelectedClient == null)
            {
                return;
            }
            var colorIndex = 0;
            // The session in progress is the first module session with the Aud module id; it is
            // excluded below so the current test is never offered as its own overlay.
            ISession currentAudSession = m_moduleController.Sessions.First(s => s.ModuleId == ModuleId.Aud);
            // A past session qualifies only when it is an Aud session whose pure-tone auto data
            // holds at least one curve, so no entry without curves is created.
            foreach (ISession session in m_moduleController.Database.SelectedClient.Sessions.Where(s => s.ModuleId == ModuleId.Aud &&
                s.Any(d => d.TestId == TestId.AudTonePureAuto) && 
                ((IEnumerable<AudiometryCurveData>)s.First(d => d.TestId == TestId.AudTonePureAuto)).Any() && s != currentAudSession)
                .OrderByDescending(n => n.CreationDate))
            {
                // OverrideColor is set after the constructor has built the curves in grey, so its
                // setter recolours them.
                var viewModel = new AudiometrySessionOverlayViewModel(session, m_audSettings, CopyToCurrent)
                {
                    OverrideColor = m_overlayColors[colorIndex]
                };
                viewModel.PropertyChanged += OnOverlayAudiometrySessionViewModelPropertyChanged;
                m_overlaySessionViewModels.Add(viewModel);
                // Wraps the index back to 0 after the sixth colour.
                colorIndex = (colorIndex + 1) % m_overlayColors.Count;
            }
        }

        private void OnOverlayAudiometrySessionViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Visibility changes move the session's curve view models into or out of the shared
            // overlay collection; highlight changes are pushed onto each of its curves.
            if (sender is AudiometrySessionOverlayViewModel sessionViewModel)
            {
                switch (args.PropertyName)
                {
                    case nameof(sessionViewModel.IsVisible):
                        if (sessionViewModel.IsVisible)
                        {
                            foreach (var legendViewModel in sessionViewModel.Curves)
                            {
                                m_overlayAudiogramCurveViewModels.Add(legendViewModel.AudiogramCurveViewModel);
                            }
                        }
                        else
                        {
                            foreach (var legendViewModel in sessionViewModel.Curves)
                            {
                                m_overlayAudiogramCurveViewModels.Remove(legendViewModel.AudiogramCurveViewModel);
                            }
                        }
                        break;
                    case nameof(sessionViewModel.IsHighlighted):
                        foreach (var legendViewModel in sessionViewModel.Curves)
                        {
                            legendViewModel.CurveViewModel.IsHighlighted = sessionViewModel.IsHighlighted;
                        }
                        break;
                }
            }
        }

        private void CopyToCurrent(ISession session)
        {
            var newDataSet = (AudiometryDataSet)session.First(n => n.TestId == TestId.AudTonePureAuto);
            // Asks for confirmation only when at least one incoming curve matches an existing one
            // under IsSameCurve; if the question is declined, DataSet is left untouched.
            if (newDataSet.Any(d1 => m_dataSet.Any(d2 => IsSameCurve(d1, d2))) 
                && !SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists, null, MessageBoxButton.YesNo))
            {
                return;
            }

            // Each incoming curve first removes the first current curve with the same ear side,
            // threshold type and transducer type, if there is one. The data set then receives a
            // Clone of the incoming curve rather than the past session's own object. A curve with
            // a different ear side is simply added beside the existing ones.
            foreach (var newData in newDataSet)
            {
                var oldData = m_dataSet.FirstOrDefault(d => IsSameCurve(d, newData));
                if (oldData != null)
                {
                    m_dataSet.Remove(oldData);
                }
                m_dataSet.Add((AudiometryCurveData)newData.Clone());
            }
        }

        internal static bool IsSameCurve(AudiometryCurveData d1, AudiometryCurveData d2)
        {
            // Transducer types are compared through null-conditional access, so two curves that
            // both lack transducer data count as the same transducer, while one with and one
            // without differ.
            return d1.Earside == d2.Earside && d1.ThresholdType == d2.ThresholdType && d1.TransducerData?.Transducer?.Type == d2.TransducerData?.Transducer?.Type;
        }

    }
}
