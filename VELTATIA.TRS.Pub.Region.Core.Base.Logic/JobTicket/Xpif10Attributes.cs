using System.Collections;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.JobTicket
{
/// <summary>
/// Summary description for Xpif10Attributes.
/// </summary>
internal class Xpif10Attributes : JobAttributes
{
/// <summary>
/// Creates its own attribute table, because the base indexer needs AttrTable to be non-null.
/// </summary>
public Xpif10Attributes()
{
AttrTable = new Hashtable();
}
}
}
