using Common.Data.Aud.Audiometry;
using Modules.BaseModule.ViewModels.Aud;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Loads()
        {
            var curve = new AudiometryCurveData();
            var editor = new AudiometryCurveDataEditorViewModel(curve);
            editor.PointEditors[0].Level = 20;
            Assert.Single(curve);
            Assert.Equal(11, editor.PointEditors.Count);
            editor.ShowHighFrequencies = true;
            Assert.Equal(17, editor.PointEditors.Count);
        }
    }
}
