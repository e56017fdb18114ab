// Stand-in for the suite's settings library Common.Config: the settings objects the module reads.
using System;
using System.Collections.Generic;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.Suite
{
    /// <summary>
    /// The key map of one module: key names (any case) to the commands run on key down and on key up.
    /// </summary>
    public class KeyMapSetting
    {
        public Dictionary<string, Commands> DownMap { get; set; } = new Dictionary<string, Commands>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, Commands> UpMap { get; set; } = new Dictionary<string, Commands>(StringComparer.OrdinalIgnoreCase);
    }

    public class KeyMapSettings : ISettings
    {
        public Dictionary<ModuleId, KeyMapSetting> ModuleKeyMaps { get; set; } = new Dictionary<ModuleId, KeyMapSetting>();
    }

    public class HardwareSettings : ISettings
    {
        public bool ShowEarsideOnLed { get; set; } = true;
    }
}

namespace Common.Config.TestSettings
{
    public class GeneralSettings : ISettings
    {
        public Earside DefaultEarside { get; set; } = Earside.Right;
    }
}

namespace Common.Config.TestSettings.Common
{
    public class ShownTestSettings : ISettings
    {
        public ObservableCollection<TestId> TestsToShow { get; set; } = new ObservableCollection<TestId>();
    }
}

namespace Common.Config.TestSettings.Aud
{
    public class AudSettings : ISettings
    {
        public AudiometryViewSettings AudiometryViewSettings { get; set; } = new AudiometryViewSettings();

        public AudiometryGeneralSettings AudiometryGeneralSettings { get; set; } = new AudiometryGeneralSettings();
    }
}

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class AudiometryViewSettings : ISettings
    {
    }

    public class AudiometryGeneralSettings : ISettings
    {
    }
}
