/*
 * Saves and reads per-message display choices in a registry created through an injected factory.
 * Saving opens or creates the key path, records each message's previous choice, writes the new
 * one, audits it, and saves the registry once at the end. Reading starts from a fresh list of
 * built-in defaults, overlays whatever is stored, and fills in text from a resource dictionary.
 * Read errors are logged, and the caller gets the defaults with any overlay already applied; a
 * save error returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Unity;
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using MessageDisplayControl = VELTATIA.TRS.API.VLM.Plugin.Models.MessageDisplayControl.MessageDisplayControl;

namespace VELTATIA.TRS.API.VLM.Plugin.Business
{
    /// <summary>
    /// Stores per-message display choices of the VLM prompts under System\MessageDisplayControl\Viewer,
    /// where the viewer keeps them too, so both read the same choice. Each message has its own
    /// subkey, and the value inside it is named after the message key. Every change is audited.
    /// </summary>
    public class MessageDisplayControlBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MessageDisplayControlBusiness));

        /// <summary>
        /// Used twice: as the name passed to CreateRegistry and as the top subkey under System.
        /// </summary>
        private const string MainKeyName = "MessageDisplayControl";
        private const string ViewerKeyName = "Viewer";

        /// <summary>
        /// Both factories are invoked on every save, read or audit; this class keeps no resolved
        /// instance.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }

        /// <summary>
        /// Any exception, including a null array, is logged and returns false; a failure partway
        /// through skips the final Save, although audit calls for earlier items have already been
        /// made.
        /// </summary>
        public bool SaveMessageDisplayControl(MessageDisplayControl[] messageDisplayControls)
        {
            try
            {
                IRegistry systemRegistry = GetRegistryFactory().CreateRegistry(MainKeyName);
                // Creating the key when opening returns null lets the first save work on a
                // registry that has no keys yet.
                IRegistryKey mainKey = systemRegistry.System.OpenSubKey(MainKeyName, false) ?? systemRegistry.System.CreateSubKey(MainKeyName);
                IRegistryKey viewerKey = mainKey.OpenSubKey(ViewerKeyName, false) ?? mainKey.CreateSubKey(ViewerKeyName);

                foreach (var messageDisplayControl in messageDisplayControls)
                {
                    // Stored as the enum name, e.g. Yes becomes "Yes", which ReadSelection parses
                    // back with Enum.TryParse.
                    var selection = messageDisplayControl.Selection.ToString();
                    // The old value is the built-in default unless a stored value exists.
                    var oldSelection = GetDefaultMessageDisplayControls()
                        .FirstOrDefault(x => x.MessageKey == messageDisplayControl.MessageKey)?.Selection.ToString();
                    IRegistryKey curKey = viewerKey.OpenSubKey(messageDisplayControl.MessageKey, false);
                    if (curKey == null)
                    {
                        curKey = viewerKey.CreateSubKey(messageDisplayControl.MessageKey);
                    }
                    else
                    {
                        // When the subkey exists but holds no value, the old selection becomes
                        // null rather than the default.
                        oldSelection = curKey.GetValue(messageDisplayControl.MessageKey)?.ToString();
                    }

                    curKey.SetValue(messageDisplayControl.MessageKey, selection);
                    // The audit parameters are the old selection, then the new one.
                    LogHistoryMessageDisplayControl(messageDisplayControl.MessageKey, oldSelection, selection);
                }

                // Saved once, after every item has been written.
                systemRegistry.Save();
            }
            catch (Exception ex)
            {
                _log.Error("There is error when update display message", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The built-in defaults, overridden and extended by the stored choices, with their text and
        /// note taken from the given resources (key K and "K.note").
        /// </summary>
        public List<MessageDisplayControl> GetMessageDisplayControls(Dictionary<string, string> resources)
        {
            var messageDisplayControls = GetDefaultMessageDisplayControls();
            try
            {
                // Null when the path was never created; the defaults are then returned unchanged.
                IRegistryKey viewerKey = OpenViewerKey();
                if (viewerKey != null)
                {
                    foreach (var subKey in viewerKey.GetSubKeys())
                    {
                        var selection = ReadSelection(subKey, subKey.Name);
                        var item = messageDisplayControls.Find(x => x.MessageKey == subKey.Name);
                        if (item != null)
                        {
                            item.Selection = selection;
                        }
                        else
                        {
                            // A stored key with no default is appended; it gets text only if the
                            // resources have an entry for it.
                            messageDisplayControls.Add(new MessageDisplayControl { MessageKey = subKey.Name, Selection = selection });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The list keeps any overlays applied before the failure.
                _log.Error("Error retrieving message display controls from registry", ex);
            }

            foreach (var control in messageDisplayControls)
            {
                // A null dictionary leaves MessageContent and Note unset.
                if (resources != null && resources.TryGetValue(control.MessageKey, out string content))
                {
                    control.MessageContent = content;
                }

                if (resources != null && resources.TryGetValue($"{control.MessageKey}.note", out string note))
                {
                    control.Note = note;
                }
            }

            return messageDisplayControls;
        }

        /// <summary>
        /// The stored choice, else the built-in default; null when the key has neither.
        /// </summary>
        public MessageDisplayControl GetMessageDisplayControlByKey(string messageKey)
        {
            try
            {
                // OpenViewerKey can return null, so the null-conditional turns a missing path into
                // a fallback to the default.
                IRegistryKey curKey = OpenViewerKey()?.OpenSubKey(messageKey, false);
                if (curKey != null)
                {
                    return new MessageDisplayControl { MessageKey = messageKey, Selection = ReadSelection(curKey, messageKey) };
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error retrieving message display control for key '{messageKey}' from registry", ex);
            }

            // A key with no default returns null.
            return GetDefaultMessageDisplayControls().Find(x => x.MessageKey == messageKey);
        }

        private IRegistryKey OpenViewerKey()
        {
            IRegistry system = GetRegistryFactory().CreateRegistry(MainKeyName);
            // A missing main key yields null here instead of throwing.
            return system.System.OpenSubKey(MainKeyName, false)?.OpenSubKey(ViewerKeyName, false);
        }

        /// <summary>
        /// A missing or unparsable stored value counts as Yes, so the message stays displayed.
        /// </summary>
        private static MessageDisplayControlSelect ReadSelection(IRegistryKey key, string valueName)
        {
            return Enum.TryParse(key.GetValue(valueName)?.ToString() ?? string.Empty, out MessageDisplayControlSelect selection)
                ? selection
                : MessageDisplayControlSelect.Yes;
        }

        /// <summary>
        /// A new list is built on each call, so callers can change its items without affecting
        /// later calls.
        /// </summary>
        private static List<MessageDisplayControl> GetDefaultMessageDisplayControls()
        {
            return new List<MessageDisplayControl>
            {
                new MessageDisplayControl { MessageKey = "vlm_prompt_load_virtual_bookmark", Selection = MessageDisplayControlSelect.Yes },
            };
        }

        private void LogHistoryMessageDisplayControl(string messageKey, params string[] param)
        {
            var serviceHelper = GetServiceHelper();
            // The text key ends with the message key, e.g.
            // "AuditTrail.MessageDisplayControl.Modified.vlm_prompt_load_virtual_bookmark", and
            // the user ID comes from the login service.
            serviceHelper.AuditTrailService.AuditAsync(new TrsHistory(serviceHelper.LoginService.User.ID, (int)HistoryActionType.Modified, $"AuditTrail.MessageDisplayControl.Modified.{messageKey}", param));
        }
    }
}
