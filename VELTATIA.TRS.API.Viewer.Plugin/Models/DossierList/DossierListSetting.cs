using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierList;

/// <summary>
/// The user's dossier list layout, kept in the user registry one JSON value a member.
/// </summary>
public class DossierListSetting
{
    public List<string> Hidden { get; set; } = new();

    public List<Filter> Filters { get; set; } = new();

    public List<Width> Widths { get; set; } = new();

    public List<Sort> Sorts { get; set; } = new();

    public List<Group> Groups { get; set; } = new();

    public List<string> Positions { get; set; } = new();

    public Search SearchType { get; set; } = new();

    public int PageIndex { get; set; }

    public int PageSize { get; set; }
}
