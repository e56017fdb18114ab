/*
 * Translates key combination strings into Commands through one KeyMapSetting and runs them through
 * a delegate supplied by the caller. Down events look in DownMap and up events in UpMap. The
 * preview and non-preview variants do the same lookup, so a mapped key is tried in both phases. A
 * null map, a missing key or a null delegate yields false, meaning the key was not handled.
 */
using System;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Services;

namespace Modules.BaseModule.ViewModels
{
    public class BaseKeyboardHandler : IKeyboardHandler
    {
        private readonly KeyMapSetting m_keyMap;
        /// <summary>
        /// Receives the command and a repeat flag and returns whether it handled the command; up
        /// events always pass false for repeat.
        /// </summary>
        private readonly Func<Commands, bool, bool> m_commandExecuter;

        public BaseKeyboardHandler(KeyMapSetting keyMap, Func<Commands, bool, bool> commandExecuter)
        {
            m_keyMap = keyMap;
            m_commandExecuter = commandExecuter;
        }

        public bool HandlePreviewKeyDown(string keyCombination, bool repeat)
        {
            Commands command = Commands.Undefined;
            // Comparing with == true turns the null from a missing key map or DownMap into false,
            // so an unconfigured key is reported as unhandled, just like an unmapped one.
            if (m_keyMap?.DownMap?.TryGetValue(keyCombination, out command) == true)
            {
                return m_commandExecuter?.Invoke(command, repeat) == true;
            }
            return false;
        }

        public bool HandleKeyDown(string keyCombination, bool repeat)
        {
            Commands command = Commands.Undefined;
            if (m_keyMap?.DownMap?.TryGetValue(keyCombination, out command) == true)
            {
                return m_commandExecuter?.Invoke(command, repeat) == true;
            }
            return false;
        }

        public bool HandlePreviewKeyUp(string keyCombination)
        {
            Commands command = Commands.Undefined;
            if (m_keyMap?.UpMap?.TryGetValue(keyCombination, out command) == true)
            {
                return m_commandExecuter?.Invoke(command, false) == true;
            }
            return false;
        }

        public bool HandleKeyUp(string keyCombination)
        {
            Commands command = Commands.Undefined;
            if (m_keyMap?.UpMap?.TryGetValue(keyCombination, out command) == true)
            {
                return m_commandExecuter?.Invoke(command, false) == true;
            }
            return false;
        }

        public IKeyboardModifierSource KeyboardModifierSource => SeldavexServiceProvider.Resolve<IKeyboardModifierSource>();
    }
}
