/*
 * Routes a module's keyboard events to, in order, a keyboard overrider, the selected test's own
 * handler and the module's key-to-command maps. The constructor builds case-insensitive down and
 * up maps from the module's default key map, looked up by module id in KeyMapSettings, and then
 * lays the caller's user map over them. Preview handlers act only when the overrider's PreviewMode
 * is true, and plain handlers only when it is false, so each key is processed in one phase.
 * Overrider callbacks can claim a key or, with Stop, end handling. Otherwise the test gets the key
 * unless setup is showing, and last a mapped command runs.
 */
using System;
using System.Collections.Generic;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Services;

namespace Modules.BaseModule.ViewModels
{
    public class BaseModuleKeyboardHandler : IKeyboardHandler
    {
        /// <summary>
        /// Supplies the module id when the handler is built, and IsShowingSetup and SelectedTest,
        /// which are read on every event.
        /// </summary>
        private readonly BaseModuleViewModel m_baseModuleViewModel;
        private readonly IKeyboardOverrider m_keyboardOverrider;
        /// <summary>
        /// Runs a mapped command and returns whether it handled it; unlike BaseKeyboardHandler's
        /// delegate, it is never told whether the event is a repeat.
        /// </summary>
        private readonly Func<Commands, bool> m_commandExecuter;

        /// <summary>
        /// Key down in non-preview mode reports these keys as handled even when nothing ran.
        /// List.Contains compares ordinally and case-sensitively, so "Right" is not matched here,
        /// although the maps would accept it.
        /// </summary>
        private readonly List<string> m_keysAlwaysToHandle = new List<string>()
        {
            "right",
            "left",
            "up",
            "down",
            "space"
        };
        /// <summary>
        /// OrdinalIgnoreCase lets "Ctrl+S" and "ctrl+s" share one entry, so a later merge step
        /// replaces that entry instead of adding a second one.
        /// </summary>
        private readonly Dictionary<string, Commands> m_downMap = new Dictionary<string, Commands>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Commands> m_upMap = new Dictionary<string, Commands>(StringComparer.OrdinalIgnoreCase);

        public BaseModuleKeyboardHandler(BaseModuleViewModel baseModuleViewModel, KeyMapSetting moduleKeyMap, Func<Commands, bool> commandExecuter)
        {
            var moduleId = baseModuleViewModel.Module.ModuleId;
            m_baseModuleViewModel = baseModuleViewModel;

            // add default keys for module
            KeyMapSetting defaultKeyMap = null;
            // If the service is not registered, or it has no entry for this module id,
            // defaultKeyMap stays null and both maps stay empty. The user map below is then not
            // applied either, so every key is unmapped.
            SeldavexServiceProvider.Resolve<KeyMapSettings>()?.ModuleKeyMaps.TryGetValue(moduleId, out defaultKeyMap);
            if (defaultKeyMap != null)
            {
                foreach (var downKeyKvp in defaultKeyMap.DownMap)
                {
                    // Insert-or-replace merge. Because the comparer ignores case, a default "F5"
                    // and a later "f5" hit the same entry: the stored key keeps its first casing,
                    // "F5", and the value becomes the later one.
                    if (m_downMap.ContainsKey(downKeyKvp.Key))
                    {
                        m_downMap[downKeyKvp.Key] = downKeyKvp.Value;
                    }
                    else
                    {
                        m_downMap.Add(downKeyKvp.Key, downKeyKvp.Value);
                    }
                }
                foreach (var upKeyKvp in defaultKeyMap.UpMap)
                {
                    if (m_upMap.ContainsKey(upKeyKvp.Key))
                    {
                        m_upMap[upKeyKvp.Key] = upKeyKvp.Value;
                    }
                    else
                    {
                        m_upMap.Add(upKeyKvp.Key, upKeyKvp.Value);
                    }
                }
                // Runs after the defaults, so a user entry replaces the default for the same key;
                // keys found only in the defaults keep their default command.
                if (moduleKeyMap != null)
                {
                    // override default module keys with user overrides
                    foreach (var downKeyKvp in moduleKeyMap.DownMap)
                    {
                        if (m_downMap.ContainsKey(downKeyKvp.Key))
                        {
                            m_downMap[downKeyKvp.Key] = downKeyKvp.Value;
                        }
                        else
                        {
                            m_downMap.Add(downKeyKvp.Key, downKeyKvp.Value);
                        }
                    }
                    foreach (var upKeyKvp in moduleKeyMap.UpMap)
                    {
                        if (m_upMap.ContainsKey(upKeyKvp.Key))
                        {
                            m_upMap[upKeyKvp.Key] = upKeyKvp.Value;
                        }
                        else
                        {
                            m_upMap.Add(upKeyKvp.Key, upKeyKvp.Value);
                        }
                    }
                }
            }

            m_commandExecuter = commandExecuter;

            // The overrider object is captured once, but its flags and callbacks are read on each
            // event, so changes made to it take effect on the next key.
            m_keyboardOverrider = m_baseModuleViewModel.ModuleController.KeyboardOverrider;
        }

        /// <summary>
        /// Asks OverrideCommand about the mapped command. When the callback gives an answer, that
        /// answer is returned. When it gives null, the method returns false if Stop is set, so
        /// handling ends as unhandled, and null otherwise, meaning the caller continues. With no
        /// callback it always returns null.
        /// </summary>
        private bool? CommandOverridden(Commands command)
        {
            if (m_keyboardOverrider.OverrideCommand != null)
            {
                var result = m_keyboardOverrider.OverrideCommand(command);
                if (result != null)
                {
                    return result.Value;
                }
                if (m_keyboardOverrider.Stop)
                {
                    return false;
                }
            }
            return null;
        }

        /// <summary>
        /// Order: Disable, the preview-phase check, the raw key override, the command override, the
        /// selected test (unless setup is showing), then the module command. The first step that
        /// decides ends the call.
        /// </summary>
        public virtual bool HandlePreviewKeyDown(string keyCombination, bool repeat)
        {
            if (m_keyboardOverrider.Disable)
            {
                return false;
            }

            // only handle in preview mode
            if (!m_keyboardOverrider.PreviewMode)
            {
                return false;
            }

            // user override
            if (m_keyboardOverrider.OverridePreviewKeyDown != null)
            {
                // True claims the key. False falls through to the next steps unless Stop is set;
                // in that case the key is reported unhandled without reaching tests or commands.
                var result = m_keyboardOverrider.OverridePreviewKeyDown(keyCombination, repeat);
                if (result)
                {
                    return true;
                }
                if (m_keyboardOverrider.Stop)
                {
                    return false;
                }
            }

            // Determine which command is associated with the key object.
            var commandFromKey = Commands.Undefined;
            // An unmapped key leaves Undefined, which is still passed to the command override
            // below, so the override sees every key and not only mapped ones.
            m_downMap?.TryGetValue(keyCombination, out commandFromKey);

            // Overrides: any non-null override result ends handling, including false.
            if (CommandOverridden(commandFromKey) is bool r)
            {
                return r;
            }

            // commands used in setup take priority
            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                // A null test, a null test handler or a false result falls through to the module
                // command.
                if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandlePreviewKeyDown(keyCombination, repeat) == true)
                {
                    return true;
                }
            }

            // see if key is associated with a module command
            if (commandFromKey != Commands.Undefined)
            {
                if (m_commandExecuter?.Invoke(commandFromKey) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Follows the same order as the preview down path, except that no per-command override is
        /// asked. Up keys are looked up in m_upMap and reach the executer only after the test has
        /// declined them.
        /// </summary>
        public virtual bool HandlePreviewKeyUp(string keyCombination)
        {
            if (m_keyboardOverrider.Disable)
            {
                return false;
            }

            // only handle in preview mode
            if (!m_keyboardOverrider.PreviewMode)
            {
                return false;
            }

            // user override
            if (m_keyboardOverrider.OverridePreviewKeyUp != null)
            {
                var result = m_keyboardOverrider.OverridePreviewKeyUp(keyCombination);
                if (result)
                {
                    return true;
                }
                if (m_keyboardOverrider.Stop)
                {
                    return false;
                }
            }

            // if all up commands are overriden, we are done
            if (m_keyboardOverrider.OverrideCommand != null && m_keyboardOverrider.Stop)
            {
                // Up events never call CommandOverridden; instead, any OverrideCommand together
                // with Stop turns away every up key here, before the test and the up map.
                return false;
            }

            // commands used in setup take priority
            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandlePreviewKeyUp(keyCombination) == true)
                {
                    return true;
                }
            }

            // see if key is associated with a command
            var thisKeyIsAssociatedWithCommand = Commands.Undefined;
            // Only the up map is searched, so a key that is mapped only in the down map is not
            // found and the event returns false.
            if (m_upMap?.TryGetValue(keyCombination, out thisKeyIsAssociatedWithCommand) == true)
            {
                if (m_commandExecuter?.Invoke(thisKeyIsAssociatedWithCommand) == true)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool HandleKeyDown(string keyCombination, bool repeat)
        {
            if (m_keyboardOverrider.Disable)
            {
                return false;
            }

            // ignore key down if in preview mode
            if (m_keyboardOverrider.PreviewMode)
            {
                return false;
            }

            // user override
            if (m_keyboardOverrider.OverrideKeyDown != null)
            {
                var result = m_keyboardOverrider.OverrideKeyDown(keyCombination, repeat);
                if (result)
                {
                    return true;
                }
                if (m_keyboardOverrider.Stop)
                {
                    return false;
                }
            }

            // Determine which command is associated with the key object.
            var commandFromKey = Commands.Undefined;
            m_downMap?.TryGetValue(keyCombination, out commandFromKey);

            // Overrides
            if (CommandOverridden(commandFromKey) is bool r)
            {
                return r;
            }

            // commands used in setup take priority
            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandleKeyDown(keyCombination, repeat) == true)
                {
                    return true;
                }
            }

            // see if key is associated with a module command
            if (commandFromKey != Commands.Undefined)
            {
                if (m_commandExecuter?.Invoke(commandFromKey) == true)
                {
                    return true;
                }
            }

            // Example: an unmapped "left" that no override or test claims still returns true here,
            // while an unmapped "a" returns false.
            return m_keysAlwaysToHandle.Contains(keyCombination);
        }

        /// <summary>
        /// Mirrors HandlePreviewKeyUp for the non-preview phase, gated by PreviewMode being false.
        /// </summary>
        public virtual bool HandleKeyUp(string keyCombination)
        {
            if (m_keyboardOverrider.Disable)
            {
                return false;
            }

            // ignore key up if in preview mode
            if (m_keyboardOverrider.PreviewMode)
            {
                return false;
            }

            // user override
            if (m_keyboardOverrider.OverrideKeyUp != null)
            {
                var result = m_keyboardOverrider.OverrideKeyUp(keyCombination);
                if (result)
                {
                    return true;
                }
                if (m_keyboardOverrider.Stop)
                {
                    return false;
                }
            }

            // if all up commands are overriden, we are done
            if (m_keyboardOverrider.OverrideCommand != null && m_keyboardOverrider.Stop)
            {
                return false;
            }

            // commands used in setup take priority
            if (!m_baseModuleViewModel.IsShowingSetup)
            {
                if (m_baseModuleViewModel.SelectedTest?.KeyboardHandler?.HandleKeyUp(keyCombination) == true)
                {
                    return true;
                }
            }

            // see if key is associated with a command
            var thisKeyIsAssociatedWithCommand = Commands.Undefined;
            if (m_upMap?.TryGetValue(keyCombination, out thisKeyIsAssociatedWithCommand) == true)
            {
                if (m_commandExecuter?.Invoke(thisKeyIsAssociatedWithCommand) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolved from the service provider on each access, not cached.
        /// </summary>
        public IKeyboardModifierSource KeyboardModifierSource => SeldavexServiceProvider.Resolve<IKeyboardModifierSource>();
    }
}
