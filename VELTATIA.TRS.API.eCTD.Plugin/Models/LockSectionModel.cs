/*
 * Transfer model for lock state: whether a section is locked, whether the current party owns the
 * lock, and a description.
 */
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class LockSectionModel
{
    public LockSectionModel() {
    }

    /// <summary>
    /// Copies the three values from a LockSection at construction time. A null ls throws.
    /// </summary>
    public LockSectionModel(LockSection ls)
    {
        IsLocked = ls.IsLocked;
        IsOwner = ls.IsOwner;
        Description = ls.Description;
    }

    public bool IsLocked { get; set; } = false;

    public bool IsOwner { get; set; } = false;

    public string Description {get;set;}
}
