/*
 * Tests the keyboard handler, which looks up a key name in a KeyMapSetting's DownMap or UpMap and
 * passes the mapped Commands value, with a repeat flag, to an executer delegate. The two key-down
 * and two key-up entry points must call the executer with the mapped command and return its
 * answer. An unmapped key, a map whose sides are null, or no map at all must run nothing and
 * return false.
 */
using System.Collections.Generic;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Modules.BaseModule.ViewModels;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class BaseKeyboardHandlerTests
    {
        /// <summary>
        /// Records every executer call in order, so the tests can check both which commands ran and
        /// their repeat flags.
        /// </summary>
        private readonly List<(Commands, bool)> m_runs = new List<(Commands, bool)>();

        // The executer answers true for Back only, so the handler's answer can be told from a fixed one.
        private BaseKeyboardHandler CreateHandler(KeyMapSetting keyMap)
        {
            return new BaseKeyboardHandler(keyMap, (command, repeat) =>
            {
                m_runs.Add((command, repeat));
                return command == Commands.Back;
            });
        }

        private static KeyMapSetting CreateKeyMap()
        {
            var keyMap = new KeyMapSetting();
            // Both sides map the same two keys, so every entry point can be tried with a command
            // whose executer answer is true and with one whose answer is false.
            keyMap.DownMap["Escape"] = Commands.Back;
            keyMap.DownMap["F1"] = Commands.ShowHelp;
            keyMap.UpMap["Escape"] = Commands.Back;
            keyMap.UpMap["F1"] = Commands.ShowHelp;
            return keyMap;
        }

        [Fact]
        public void MappedKeysRunTheirCommandAndAnswerAsTheExecuter()
        {
            var handler = CreateHandler(CreateKeyMap());

            // Worked case: Escape maps to Back, so the executer receives (Back, true) and answers
            // true, and the handler returns that answer.
            Assert.True(handler.HandlePreviewKeyDown("Escape", true));
            Assert.False(handler.HandlePreviewKeyDown("F1", false));
            Assert.True(handler.HandleKeyDown("Escape", false));
            Assert.False(handler.HandleKeyDown("F1", true));
            // The key-up calls take no repeat argument; the expected list shows that they pass
            // false.
            Assert.True(handler.HandlePreviewKeyUp("Escape"));
            Assert.False(handler.HandleKeyUp("F1"));

            var expected = new[]
            {
                (Commands.Back, true), (Commands.ShowHelp, false), (Commands.Back, false), (Commands.ShowHelp, true),
                (Commands.Back, false), (Commands.ShowHelp, false)
            };
            // Six calls are compared in the order they were made.
            Assert.Equal(expected, m_runs);
        }

        [Fact]
        public void WithoutAMappingNothingRunsAndTheAnswerIsFalse()
        {
            // A map exists, but neither its down side nor its up side is present.
            var noSides = new KeyMapSetting { DownMap = null, UpMap = null };

            // An unmapped key, a mapped key with the map's sides missing, and no map at all.
            foreach (var (handler, key) in new[] { (CreateHandler(CreateKeyMap()), "F2"), (CreateHandler(noSides), "Escape"), (CreateHandler(null), "Escape") })
            {
                // Both the preview and the plain calls must return false in each of the three
                // cases.
                Assert.False(handler.HandlePreviewKeyDown(key, false));
                Assert.False(handler.HandleKeyDown(key, true));
                Assert.False(handler.HandlePreviewKeyUp(key));
                Assert.False(handler.HandleKeyUp(key));
            }
            // The executer must not have been called at all in any case.
            Assert.Empty(m_runs);
        }
    }
}
