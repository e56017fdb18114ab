/*
 * Backs a dialog for editing the audiometry curves of one data set, either all curves or only a
 * single curve passed in. The constructor picks the source collection, wraps each curve in its own
 * editor view model, and takes the transducer list from the resolved audiometry core service. Ear
 * side, threshold type and transducer selections decide whether a new curve may be added and which
 * editor counts as selected. The add, delete and copy commands change the data set directly, and
 * the editor list follows through the converter collection. Each change that can affect adding
 * calls AddCurveCommand.Update, whose command was built with CanAddCurve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Icons;
using Common.Interfaces;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Modules.BaseModule.Views.Aud;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiometryDataEditorViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// One editor per curve of the source chosen in the constructor: the whole data set, or the
        /// single curve when one was passed.
        /// </summary>
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiometryCurveDataEditorViewModel> m_curveEditorViewModels;
        private readonly AudiometryDataSet m_audiometryDataSet;
        private readonly ITransducerManager m_transducerManager;

        private bool m_showHighFrequencies;
        /// <summary>
        /// Both defaults (Right ear, Air) feed CanAddCurve and SelectedCurveEditorViewModel from
        /// the first call on.
        /// </summary>
        private Earside m_selectedEarside = Earside.Right;
        private ITransducer m_selectedTransducer;
        private ThresholdType m_selectedThresholdType = ThresholdType.Air;
        private readonly List<Earside> m_earsides = new List<Earside> { Earside.Left, Earside.Right };
        private readonly IObservableCollection<ThresholdType> m_thresholdTypes = new ObservableCollection<ThresholdType> { ThresholdType.Air, ThresholdType.Bone, ThresholdType.Discomfort };
        /// <summary>
        /// Null means the whole data set is edited; a value limits the editors to that curve and
        /// makes IsSingleCurve true.
        /// </summary>
        private readonly AudiometryCurveData m_currentCurveData;

        public AudiometryDataEditorViewModel(AudiometryDataSet audiometryDataSet, AudiometryCurveData selectedCurveData = null)
        {
            m_currentCurveData = selectedCurveData;
            m_audiometryDataSet = audiometryDataSet;
            IObservableCollection<AudiometryCurveData> source;
            if (m_currentCurveData != null)
            {
                // The filter keeps only the passed curve, but the commands still add to and remove
                // from the full data set.
                source = new FilteredObservableCollection<AudiometryCurveData>(audiometryDataSet, c => c == m_currentCurveData);
            }
            else
            {
                source = audiometryDataSet;
            }
            // Each curve in the source gets one editor view model. Adding or removing a curve in
            // the data set adds or removes its editor through this collection. A new editor starts
            // with the dialog's current high-frequencies value.
            m_curveEditorViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiometryCurveDataEditorViewModel>(source, curve => new AudiometryCurveDataEditorViewModel(curve) { ShowHighFrequencies = m_showHighFrequencies });

            m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
            // Null when the manager lists no transducers; AddCurve then falls back to a headphone.
            m_selectedTransducer = m_transducerManager.Transducers.FirstOrDefault();

            AddCurveCommand = new ManualCommand(AddCurve, CanAddCurve);
            DeleteCurveCommand = new GenericManualCommand<AudiometryCurveData>(DeleteCurve);
            CopyToOppositeEarCommand = new GenericManualCommand<AudiometryCurveData>(CopyCurve);
            Title = Resources.DataEditor;
            Icon = new EditIcon();
            ScrollOnOverflow = false;
        }

        public bool IsSingleCurve => m_currentCurveData != null;

        private void CopyCurve(AudiometryCurveData curveData)
        {
            // Looks for a curve on the opposite ear with the same threshold type and transducer.
            // For example, a left Bone curve with transducer X matches a right Bone curve with X.
            // Two curves with no TransducerData both give null and so match.
            var existingData = m_audiometryDataSet.FirstOrDefault(n => n.Earside == curveData.Earside.Opposite() && n.ThresholdType == curveData.ThresholdType && n.TransducerData?.Transducer == curveData.TransducerData?.Transducer);
            if (existingData != null)
            {
                // Confirming replaces the existing curve with the copy. Declining leaves the data
                // set as it was.
                var result = SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists);

                if (result)
                {
                    m_audiometryDataSet.Remove(existingData);
                    // The ear is flipped on the clone, not on curveData, so the source curve keeps
                    // its side.
                    var newCurveData = (AudiometryCurveData)curveData.Clone();
                    newCurveData.Earside = newCurveData.Earside.Opposite();
                    m_audiometryDataSet.Add(newCurveData);
                }
            }
            else
            {
                var newCurveData = (AudiometryCurveData)curveData.Clone();
                newCurveData.Earside = newCurveData.Earside.Opposite();
                m_audiometryDataSet.Add(newCurveData);
            }
            // The copy may now occupy the ear and type the current selection would add, so adding
            // is checked again.
            AddCurveCommand.Update();
        }

        private void DeleteCurve(AudiometryCurveData curveData)
        {
            // Holding Shift deletes without asking.
            if (!KeyboardHelper.IsShiftDown)
            {
                // The question names the ear and transducer type. With no transducer, the ?. chain
                // inserts nothing for the type.
                var result = SuiteProps.QuestionMessageBox($"{Resources.DeleteCurve}: {curveData.Earside} {curveData.TransducerData?.Transducer?.Type}\n\n{Resources.Continue_Question}");
                if (!result)
                {
                    return;
                }
            }
            m_audiometryDataSet.Remove(curveData);
            AddCurveCommand.Update();
        }

        private bool CanAddCurve()
        {
            // Air curves are unique per ear and transducer; Bone and Discomfort curves are unique
            // per ear alone. Example: with Right/Air/transducer A present, selecting transducer B
            // allows adding. With any Right/Bone curve present, Right/Bone is blocked whatever
            // transducer is selected.
            return m_selectedThresholdType != ThresholdType.Air
                ? !m_audiometryDataSet.Any(n => n.ThresholdType == m_selectedThresholdType && n.Earside == m_selectedEarside)
                : !m_audiometryDataSet.Any(n => n.ThresholdType == m_selectedThresholdType &&
                                                n.TransducerData?.Transducer == m_selectedTransducer &&
                                                n.Earside == m_selectedEarside);
        }

        private void AddCurve()
        {
            var newData = m_audiometryDataSet.CreateCurve();
            // Ear, type and transducer are set before Add, so the curve enters the data set
            // already filled in.
            newData.Earside = m_selectedEarside;
            newData.ThresholdType = m_selectedThresholdType;
            // With no selected transducer, the first headphone is used. This can still be null if
            // the manager has no headphone.
            newData.TransducerData = new TransducerData(m_selectedTransducer ?? m_transducerManager.Transducers.FirstOrDefault(n => n.Type == TransducerType.Headphone), m_selectedEarside);
            m_audiometryDataSet.Add(newData);
            AddCurveCommand.Update();
            // The new curve may match the current ear and type, so bound views re-read the
            // selected editor.
            OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
        }

        public bool ShowHighFrequencies
        {
            get => m_showHighFrequencies;
            set
            {
                if (m_showHighFrequencies == value)
                {
                    return;
                }
                m_showHighFrequencies = value;
                // The flag is pushed to the editors that exist now; an editor created later starts
                // with this value.
                foreach (var curveEditorViewModel in m_curveEditorViewModels)
                {
                    curveEditorViewModel.ShowHighFrequencies = m_showHighFrequencies;
                }
            }
        }

        public ConverterObservableCollection<AudiometryCurveData, AudiometryCurveDataEditorViewModel> CurveEditorViewModels => m_curveEditorViewModels;

        /// <summary>
        /// Matches by ear and threshold type only, not transducer. With two Air curves on the
        /// selected ear, the first in collection order is returned, or null if none matches.
        /// </summary>
        public AudiometryCurveDataEditorViewModel SelectedCurveEditorViewModel => m_curveEditorViewModels.FirstOrDefault(n => n.AudiometryCurveData.Earside == SelectedEarside && n.AudiometryCurveData.ThresholdType == SelectedThresholdType);

        public Earside SelectedEarside
        {
            get => m_selectedEarside;
            set
            {
                if (value == m_selectedEarside)
                {
                    return;
                }
                m_selectedEarside = value;
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedEarside));
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        public ITransducer SelectedTransducer
        {
            get => m_selectedTransducer;
            set
            {
                // The static Equals accepts null on either side, so clearing the selection is
                // handled.
                if (Equals(value, m_selectedTransducer))
                {
                    return;
                }
                OnPropertyChanged(nameof(CurveEditorViewModels));
                m_selectedTransducer = value;
                AddCurveCommand.Update();
                // Air curves depend on the transducer, so adding is checked again before listeners
                // are told.
                OnPropertyChanged(nameof(SelectedTransducer));
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        public ThresholdType SelectedThresholdType
        {
            get => m_selectedThresholdType;
            set
            {
                if (value == m_selectedThresholdType)
                {
                    return;
                }
                // The field is set before Update so CanAddCurve reads the new type.
                m_selectedThresholdType = value;
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedThresholdType));
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        /// <summary>
        /// The fixed choices the view offers: Left then Right ears, and Air, Bone and Discomfort
        /// threshold types.
        /// </summary>
        public List<Earside> Earsides => m_earsides;

        public IObservableCollection<ThresholdType> ThresholdTypes => m_thresholdTypes;

        public ITransducerManager TransducerManager => m_transducerManager;

        public ManualCommand AddCurveCommand { get; }

        public GenericManualCommand<AudiometryCurveData> DeleteCurveCommand { get; }

        public GenericManualCommand<AudiometryCurveData> CopyToOppositeEarCommand { get; }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            // The view is built on this instance and binds to the properties and commands above.
            return new ToneAudiometryDataEditorView(this);
        }
    }
}
