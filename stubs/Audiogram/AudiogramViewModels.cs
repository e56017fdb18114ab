// Stand-in for the audiogram view models of the suite's UI library Common.SelviTixUiElements.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>
    /// Stores and deletes the points clicked on an audiogram; the point is a frequency in Hz and a level in dB.
    /// </summary>
    public interface IAudiometryStoreViewModel
    {
        void StorePoint(Point point, Earside earside, bool needControlToBeDown = false);

        bool CanDeletePoint(Point point, Earside earside);

        void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false);
    }

    /// <summary>
    /// The curves an audiogram draws.
    /// </summary>
    public interface IAudiometryDataViewModel
    {
        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }

        IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get; }
    }

    /// <summary>
    /// The commands of a legend entry; each takes the entry's curve as parameter.
    /// </summary>
    public interface ILegendCommands
    {
        ICommand DeleteLegendItemCommand { get; }

        ICommand CopyLegendItemToOppositeEarCommand { get; }

        ICommand EditLegendItemDataCommand { get; }

        ICommand EditLegendItemCommentsCommand { get; }
    }

    /// <summary>
    /// One audiogram: the curves of its ear, drawn from the data view model, and clicks handed to the store view model.
    /// </summary>
    public class AudiogramGraphViewModel
    {
        public AudiogramGraphViewModel(Earside earside, IAudiometryStoreViewModel storeViewModel, object cursorViewModel, IAudiometryDataViewModel dataViewModel)
        {
            Earside = earside;
            StoreViewModel = storeViewModel;
            DataViewModel = dataViewModel;
        }

        public Earside Earside { get; }

        public IAudiometryStoreViewModel StoreViewModel { get; }

        public IAudiometryDataViewModel DataViewModel { get; }
    }

    /// <summary>
    /// One curve as an audiogram draws it; with no colour set the ear's colour is used.
    /// </summary>
    public class AudiogramCurveViewModel : PropertyChangeHelper
    {
        private Color? m_color;
        private bool m_isHighlighted;

        public AudiogramCurveViewModel(AudiometryCurveData audiometryCurveData, AudSettings audSettings, object symbolSettings)
        {
            AudiometryCurveData = audiometryCurveData;
        }

        public AudiometryCurveData AudiometryCurveData { get; }

        public Color? Color
        {
            get { return m_color; }
            set { SetProperty(value, ref m_color); }
        }

        public bool IsHighlighted
        {
            get { return m_isHighlighted; }
            set { SetProperty(value, ref m_isHighlighted); }
        }
    }

    public class AudiogramLegendViewModel
    {
        public AudiogramLegendViewModel(AudiogramCurveViewModel curveViewModel, ILegendCommands legendCommands = null)
        {
            CurveViewModel = curveViewModel;
            LegendCommands = legendCommands;
        }

        public AudiogramCurveViewModel CurveViewModel { get; }

        public AudiogramCurveViewModel AudiogramCurveViewModel => CurveViewModel;

        public ILegendCommands LegendCommands { get; }
    }
}
