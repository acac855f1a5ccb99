/*
 * Reads and writes per-message display choices, such as whether a prompt is shown, in a registry
 * tree: System, then MessageDisplayControl, then Viewer, then one subkey per message key holding a
 * value of that same name. Reads start from a built-in default list and overlay whatever the
 * registry holds; a missing or unparseable value counts as Yes. Resource strings then fill in the
 * text and note. Saving creates any missing keys, writes each selection, and sends an audit entry
 * with the old and new value. It calls the registry's Save once after all items are written.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    /// <summary>
    /// CurrentUser from ViewerBaseBusiness supplies the user ID for the audit entries.
    /// </summary>
    public class MessageDisplayControlBusiness : ViewerBaseBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MessageDisplayControlBusiness));
        /// <summary>
        /// Supplies the AuditTrailService used by LogHistoryMessageDisplayControlAsync.
        /// </summary>
        protected ServiceHelper _serviceHelper { get; private set; }

        /// <summary>
        /// Resolved once in the constructor. Every public method creates its own registry from it,
        /// so no registry state is shared between calls.
        /// </summary>
        private RegistryFactory _registryFactory;

        public MessageDisplayControlBusiness(ServiceHelper serviceHelper)
        {
            _registryFactory = DIContainerAccess.Instance.Resolve<RegistryFactory>();
            _serviceHelper = serviceHelper;
        }

        /// <summary>
        /// Returns true only when every item was written and Save completed. Any exception is
        /// logged and gives false instead of being thrown.
        /// </summary>
        public bool SaveMessageDisplayControl(MessageDisplayControl[] messageDisplayControls)
        {
            try
            {
                // Missing levels of the path are created on the way down, so a first save works on
                // an empty registry.
                IRegistry systemRegistry = _registryFactory.CreateRegistry("MessageDisplayControl");
                IRegistryKey messageDisplayMainKey = systemRegistry.System.OpenSubKey("MessageDisplayControl", false);
                if (messageDisplayMainKey == null)
                {
                    messageDisplayMainKey = systemRegistry.System.CreateSubKey("MessageDisplayControl");
                }

                IRegistryKey viewerKey = messageDisplayMainKey.OpenSubKey("Viewer", false);

                if (viewerKey == null)
                {
                    viewerKey = messageDisplayMainKey.CreateSubKey("Viewer");
                }

                // Each control's Selection is stored as its enum name string, the same form that
                // the readers parse back with Enum.TryParse.
                foreach (var messageDisplayControl in messageDisplayControls)
                {
                    var selection = messageDisplayControl.Selection.ToString();
                    // The old value starts as the built-in default, or null for keys that have no
                    // default. It is replaced by the stored value only when the subkey already
                    // exists and holds a value.
                    var oldSelection = GetDefaultMessageDisplayControls()
                        .FirstOrDefault(x => x.MessageKey == messageDisplayControl.MessageKey)?.Selection
                        .ToString();
                    // A newly created subkey keeps the default-derived oldSelection. For an
                    // existing subkey, the stored string takes its place.
                    IRegistryKey curKey = viewerKey.OpenSubKey(messageDisplayControl.MessageKey, false);
                    if (curKey == null)
                    {
                        curKey = viewerKey.CreateSubKey(messageDisplayControl.MessageKey);
                    }
                    else
                    {
                        // For example, with the default key and a stored value of "Yes",
                        // oldSelection stays "Yes". An existing subkey with no value falls back to
                        // the default.
                        oldSelection = (curKey.GetValue(messageDisplayControl.MessageKey))?.ToString() ?? oldSelection;
                    }
                    curKey.SetValue(messageDisplayControl.MessageKey, messageDisplayControl.Selection.ToString());
                    // One audit entry is sent per item, before Save runs. The AuditAsync call is
                    // not awaited here.
                    LogHistoryMessageDisplayControlAsync(messageDisplayControl.MessageKey, oldSelection, selection);

                }
                // Changes are persisted in one call after the loop. An exception earlier in the
                // loop skips this call.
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
        /// Always returns at least the defaults. Registry errors are logged and swallowed, so the
        /// list then holds whatever was merged before the failure.
        /// </summary>
        public List<MessageDisplayControl> GetMessageDisplayControls(Dictionary<string, string> resources)
        {
            // A fresh list is built on each call, so changing its items here never alters the
            // defaults used elsewhere.
            var messageDisplayControls = GetDefaultMessageDisplayControls();
            try
            {
                IRegistry system = _registryFactory.CreateRegistry("MessageDisplayControl");
                IRegistryKey messageDisplayMainKey = system.System.OpenSubKey("MessageDisplayControl", false);
                if (messageDisplayMainKey != null)
                {
                    IRegistryKey viewerKey = messageDisplayMainKey.OpenSubKey("Viewer", false);
                    if (viewerKey != null)
                    {
                        // Each subkey name is the message key, and its value is read under that
                        // same name.
                        foreach (var subKey in viewerKey.GetSubKeys())
                        {
                            // A value of "garbage" or a missing value fails to parse, and the
                            // entry becomes Yes.
                            if (!Enum.TryParse(subKey.GetValue(subKey.Name)?.ToString() ?? string.Empty, out MessageDisplayControlSelect selection))
                            {
                                selection = MessageDisplayControlSelect.Yes;
                            }

                            // A registry entry replaces the selection of a matching default. Keys
                            // that have no default are added to the end of the list.
                            var itemToRemove = messageDisplayControls.Find(x => x.MessageKey == subKey.Name);
                            if (itemToRemove != null)
                            {
                                itemToRemove.Selection = selection;
                            }   
                            else
                            {
                                messageDisplayControls.Add(new MessageDisplayControl
                                {
                                    MessageKey = subKey.Name,
                                    Selection = selection,
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error retrieving message display controls from registry", ex);
            }

            // This runs even after a registry error, so the returned items still get their text.
            UpdateMessageContentAndNote(messageDisplayControls, resources);

            return messageDisplayControls;
        }

        /// <summary>
        /// Lookup order is the stored registry value first, then the built-in default. It returns
        /// null when the key has neither.
        /// </summary>
        public MessageDisplayControl GetMessageDisplayControlByKey(string messageKey)
        {
            try
            {
                IRegistry system = _registryFactory.CreateRegistry("MessageDisplayControl");
                IRegistryKey messageDisplayMainKey = system.System.OpenSubKey("MessageDisplayControl", false);
                if (messageDisplayMainKey != null)
                {
                    IRegistryKey viewerKey = messageDisplayMainKey.OpenSubKey("Viewer", false);
                    if (viewerKey != null)
                    {
                        // Only the requested subkey is opened; a subkey with an empty or bad value
                        // yields Yes, as in GetMessageDisplayControls.
                        IRegistryKey curKey = viewerKey.OpenSubKey(messageKey, false);
                        if (curKey != null)
                        {
                            if (!Enum.TryParse(curKey.GetValue(messageKey)?.ToString() ?? string.Empty, out MessageDisplayControlSelect selection))
                            {
                                selection = MessageDisplayControlSelect.Yes;
                            }
                            return new MessageDisplayControl
                            {
                                MessageKey = messageKey,
                                Selection = selection
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error retrieving message display control for key '{messageKey}' from registry", ex);
            }

            // This is reached when any registry level is missing or reading threw.
            var defaultControls = GetDefaultMessageDisplayControls();
            return defaultControls.Find(x => x.MessageKey == messageKey);
        }

        /// <summary>
        /// Single source of defaults for the readers and for the old value in
        /// SaveMessageDisplayControl; it currently holds one key.
        /// </summary>
        private List<MessageDisplayControl> GetDefaultMessageDisplayControls()
        {
            return new List<MessageDisplayControl>
            {
                new MessageDisplayControl
                {
                    MessageKey = "vlm_prompt_load_virtual_bookmark",
                    Selection = MessageDisplayControlSelect.Yes
                },
            };
        }

        /// <summary>
        /// The message text is looked up under the message key, and the note under the key plus
        /// ".note". A missing resource, or a null dictionary, leaves the existing value untouched.
        /// </summary>
        private void UpdateMessageContentAndNote(List<MessageDisplayControl> controls, Dictionary<string, string> resources)
        {
            foreach (var control in controls)
            {
                if (resources != null)
                {
                    if (resources.TryGetValue(control.MessageKey, out string content))
                    {
                        control.MessageContent = content;
                    }
                    if (resources.TryGetValue($"{control.MessageKey}.note", out string note))
                    {
                        control.Note = note;
                    }
                }
            }
        }

        /// <summary>
        /// The param array carries the old selection and then the new one, in that order, as
        /// arguments for the audit message.
        /// </summary>
        private void LogHistoryMessageDisplayControlAsync(string messageKey, params string[] param)
        {

            // The audit text key is built per message, for example
            // "AuditTrail.MessageDisplayControl.Modified.vlm_prompt_load_virtual_bookmark", and
            // recorded as a Modified action.
            _serviceHelper.AuditTrailService.AuditAsync(new TrsHistory(CurrentUser.ID, (int)HistoryActionType.Modified, $"AuditTrail.MessageDisplayControl.Modified.{messageKey}", param));
        }
    }
}
