/*
 * Tests a single-frequency point editor working against a shared curve. Typing a level where the
 * frequency has no point adds one, clamped and marked as being tested. A new level edits the held
 * point, and clearing it removes the point. The editor follows the curve's changes: it is replaced
 * only by a masked point of its frequency, it moves on to the next point of that frequency when
 * its own is removed, and it shows changes made directly on its point.
 */
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Modules.BaseModule.ViewModels.Aud;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class AudometryDataPointEditorViewModelTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test starts with an
        /// empty curve.
        /// </summary>
        private readonly AudiometryCurveData m_curve = new AudiometryCurveData();

        private AudiometryDataPoint AddPoint(int frequency, int level, int? maskingLevel = null)
        {
            // Points start as Valid, so any change of status made by the editor can be seen.
            var point = new AudiometryDataPoint { Frequency = frequency, Level = level, MaskingLevel = maskingLevel, Status = AudStatus.Valid };
            m_curve.Add(point);
            return point;
        }

        /// <summary>
        /// Worked values: 130 is stored as 120 and -20 as -10, so the level and masking level are
        /// expected to be clamped to the range -10 to 120.
        /// </summary>
        [Theory]
        [InlineData(130, 120)]
        [InlineData(-20, -10)]
        public void TypingALevelWhereTheFrequencyHasNoPointAddsOneClamped(int typed, int stored)
        {
            // This point is at another frequency, so the editor for 1000 starts without a point.
            AddPoint(2000, 40);
            var editor = new AudometryDataPointEditorViewModel(1000, m_curve);

            // The masking level is typed while no point exists yet. The asserts expect it to be
            // carried, clamped, onto the point that is created when the level is typed.
            editor.MaskingLevel = typed;
            editor.Level = typed;

            // Exactly one point at 1000 must exist, so the two assignments must not add two
            // points.
            var point = Assert.Single(m_curve, p => p.Frequency == 1000);
            Assert.Equal(stored, point.Level);
            Assert.Equal(stored, point.MaskingLevel);
            Assert.Equal(AudStatus.SampleBeingTested, point.Status);
            Assert.Equal(AudStatus.SampleBeingTested, editor.Status);
        }

        [Fact]
        public void ANewLevelMovesTheHeldPointAndClearingItRemovesThePoint()
        {
            var point = AddPoint(1000, 40);
            var editor = new AudometryDataPointEditorViewModel(1000, m_curve);

            // A new level changes the held point in place; the curve still holds that same object
            // and nothing else.
            editor.Level = 55;
            Assert.Same(point, Assert.Single(m_curve));
            Assert.Equal(55, point.Level);

            // Setting the level to null takes the held point out of the curve.
            editor.Level = null;
            Assert.Empty(m_curve);
        }

        [Fact]
        public void OnlyAMaskedPointAddedForTheFrequencyReplacesTheHeldOne()
        {
            AddPoint(1000, 40);
            var editor = new AudometryDataPointEditorViewModel(1000, m_curve);

            // Neither an unmasked point at the same frequency nor a masked one at another
            // frequency takes over, so the level stays at 40.
            AddPoint(1000, 60);
            AddPoint(2000, 70, 50);
            Assert.Equal(40, editor.Level);

            // A masked point at 1000 replaces the held point, and the editor then shows its level
            // 80 and masking 50.
            AddPoint(1000, 80, 50);
            Assert.Equal(80, editor.Level);
            Assert.Equal(50, editor.MaskingLevel);
        }

        [Fact]
        public void RemovingTheHeldPointTakesTheNextOfThatFrequency()
        {
            var held = AddPoint(1000, 40);
            AddPoint(2000, 50);
            var next = AddPoint(1000, 60, 30);
            var editor = new AudometryDataPointEditorViewModel(1000, m_curve);

            // The 2000 point is skipped, and the editor takes the other 1000 point, which has
            // level 60 and masking 30.
            m_curve.Remove(held);

            Assert.Equal(60, editor.Level);
            Assert.Equal(30, editor.MaskingLevel);
            // Edits now go to that new held point.
            editor.Level = 65;
            Assert.Equal(65, next.Level);
        }

        [Fact]
        public void APointsOwnChangeShowsInTheEditor()
        {
            var point = AddPoint(1000, 40);
            var editor = new AudometryDataPointEditorViewModel(1000, m_curve);

            // These changes are made on the point itself, not through the editor, yet the editor
            // must show all three.
            point.Level = 45;
            point.MaskingLevel = 20;
            point.Status = AudStatus.NoResponseTimeout;

            Assert.Equal(45, editor.Level);
            Assert.Equal(20, editor.MaskingLevel);
            Assert.Equal(AudStatus.NoResponseTimeout, editor.Status);
        }
    }
}
