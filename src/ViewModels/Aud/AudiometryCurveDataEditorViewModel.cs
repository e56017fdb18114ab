/*
 * Builds one point editor for each of 17 fixed frequencies, all editing the same curve, and
 * exposes them through a filtered collection. That collection shows only the editors up to 8000 Hz
 * unless ShowHighFrequencies is set, and setting the flag reapplies the filter.
 */
using Common.Data.Aud.Audiometry;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
    /// <summary>
    /// Edits one curve: a point editor per audiogram frequency, the high frequencies only while they are shown.
    /// </summary>
    public class AudiometryCurveDataEditorViewModel : BaseViewModel
    {
        private const int HighestStandardFrequency = 8000;
        /// <summary>
        /// Eleven of these frequencies are standard (up to 8000 Hz); the six from 9000 to 16000
        /// appear only while ShowHighFrequencies is true.
        /// </summary>
        private static readonly int[] s_frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 9000, 10000, 11200, 12500, 14000, 16000 };
        private bool m_showHighFrequencies;

        public AudiometryCurveDataEditorViewModel(AudiometryCurveData audiometryCurveData)
        {
            AudiometryCurveData = audiometryCurveData;
            var pointEditors = new ObservableCollection<AudometryDataPointEditorViewModel>();
            foreach (var frequency in s_frequencies)
            {
                pointEditors.Add(new AudometryDataPointEditorViewModel(frequency, audiometryCurveData));
            }
            // The predicate reads m_showHighFrequencies each time it is evaluated, so a change to
            // the field takes effect only when the filter runs again.
            PointEditors = new FilteredObservableCollection<AudometryDataPointEditorViewModel>(pointEditors, editor => m_showHighFrequencies || editor.Frequency <= HighestStandardFrequency);
        }

        public AudiometryCurveData AudiometryCurveData { get; }

        public FilteredObservableCollection<AudometryDataPointEditorViewModel> PointEditors { get; }

        public bool ShowHighFrequencies
        {
            get { return m_showHighFrequencies; }
            set
            {
                if (SetProperty(value, ref m_showHighFrequencies))
                {
                    // Update runs only when SetProperty reports a change, and it reapplies the
                    // predicate so the high-frequency editors appear or disappear.
                    PointEditors.Update();
                }
            }
        }
    }
}
