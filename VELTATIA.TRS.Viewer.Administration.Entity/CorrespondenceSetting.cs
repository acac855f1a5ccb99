using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>A configured way to recognise correspondence in a repository.</summary>
    [Serializable]
    public abstract class CorrespondenceSetting
    {
    }
}
