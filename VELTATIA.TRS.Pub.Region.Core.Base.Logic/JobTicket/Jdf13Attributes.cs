/*
 * Concrete JDF 1.3 attribute set; its constructor creates the Hashtable that the base class's
 * indexer and collection members use.
 */
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.JobTicket
{
/// <summary>
/// Summary description for Jdf13Attributes.
/// </summary>
public class Jdf13Attributes : JobAttributes
{
public Jdf13Attributes()
{
AttrTable = new System.Collections.Hashtable();
}
}
}
