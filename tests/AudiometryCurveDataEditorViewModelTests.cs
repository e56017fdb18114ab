/*
 * Checks that the curve editor builds one point editor per frequency of a fixed list, in that
 * order, and gives each the level of the curve's point at that frequency. Frequencies with no
 * point show no level. It also checks that the editors for frequencies above 8000 appear only
 * while ShowHighFrequencies is on.
 */
using System.Linq;
using Common.Data.Aud.Audiometry;
using Modules.BaseModule.ViewModels.Aud;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class AudiometryCurveDataEditorViewModelTests
    {
        /// <summary>
        /// The standard frequencies in ascending order. Assert.Equal compares sequences item by
        /// item, so the editors must come in exactly this order.
        /// </summary>
        private static readonly int[] s_standardFrequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        [Fact]
        public void OnePointEditorPerFrequencyShowsTheCurvesPoints()
        {
            var curve = new AudiometryCurveData
            {
                new AudiometryDataPoint { Frequency = 500, Level = 20 },
                new AudiometryDataPoint { Frequency = 4000, Level = 65 }
            };
            var editor = new AudiometryCurveDataEditorViewModel(curve);

            Assert.Equal(s_standardFrequencies, editor.PointEditors.Select(e => e.Frequency));
            foreach (var pointEditor in editor.PointEditors)
            {
                // Where the curve has no point at a frequency, FirstOrDefault gives null, so that
                // editor's Level is expected to be null. For example, 250 expects null and 500
                // expects 20.
                Assert.Equal(curve.FirstOrDefault(p => p.Frequency == pointEditor.Frequency)?.Level, pointEditor.Level);
            }
        }

        [Fact]
        public void HighFrequenciesAreShownOnlyWhileSwitchedOn()
        {
            // The only point lies above the standard range, so it can show only once the high
            // frequencies are switched on.
            var curve = new AudiometryCurveData { new AudiometryDataPoint { Frequency = 12500, Level = 70 } };
            var editor = new AudiometryCurveDataEditorViewModel(curve);

            editor.ShowHighFrequencies = true;
            var high = editor.PointEditors.Where(e => e.Frequency > 8000).ToList();
            // Six high frequencies follow the standard ones, and the curve's 12500 point fills in
            // its own editor.
            Assert.Equal(new[] { 9000, 10000, 11200, 12500, 14000, 16000 }, high.Select(e => e.Frequency));
            Assert.Equal(70, high.Single(e => e.Frequency == 12500).Level);

            editor.ShowHighFrequencies = false;
            // Switching off removes the high editors again and leaves the standard list unchanged.
            Assert.Equal(s_standardFrequencies, editor.PointEditors.Select(e => e.Frequency));
        }
    }
}
