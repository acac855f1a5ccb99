using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Moves the deleted hyperlinks, bookmarks and annotations of the whole system to the archive
    /// tables and reports, per chosen kind, the last key archived.
    /// </summary>
    public class TableArchiveLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ITableArchiveService> CreateTableArchiveService { get; set; }

        /// <summary>
        /// The archive service answers three keys in a fixed order (hyperlinks, bookmarks,
        /// annotations), 0 for a kind that was not chosen or failed. Only the chosen kinds get a
        /// message; a failure of the whole call is logged and gives no messages.
        /// </summary>
        public async Task<IList<ErrorMessage>> TableArchive(TableArchiveModel data)
        {
            var messages = new List<ErrorMessage>();
            try
            {
                var lastArchivedKeys = CreateTableArchiveService()
                    .ArchiveDeletedItem(data.ArchiveHyperlinks, data.ArchiveBookmarks, data.ArchiveAnnotations);
                var kinds = new[] { "Hyperlinks", "Bookmarks", "Annotations" };
                var chosen = new[] { data.ArchiveHyperlinks, data.ArchiveBookmarks, data.ArchiveAnnotations };
                for (int i = 0; i < kinds.Length; i++)
                {
                    if (!chosen[i])
                    {
                        continue;
                    }

                    messages.Add(new ErrorMessage
                    {
                        Success = lastArchivedKeys[i] > 0,
                        MessageSubject = $"Archived {kinds[i]}",
                        Type = MessageType.Information,
                        Params = new List<string>(2) { $"Archived {kinds[i]}", lastArchivedKeys[i].ToString() }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error("Admin - TableArchive throw exception ", ex);
            }

            return await Task.FromResult(messages);
        }
    }
}
