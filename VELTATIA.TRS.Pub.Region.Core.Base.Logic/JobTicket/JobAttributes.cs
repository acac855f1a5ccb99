/*
 * Base store for string job attributes, backed by a Hashtable that each subclass must create in
 * its constructor. The indexer returns an empty string for a missing key, and setting a key
 * replaces any earlier value.
 */
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Collections;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.JobTicket
{
/// <summary>
/// Summary description for JobAttributes.
/// </summary>
public abstract class JobAttributes : IJobAttributes
{
protected Hashtable AttrTable;


/// <summary>
/// The attribute value this corresponds to
/// </summary>
public virtual string this[string key]
{
get
{
if (AttrTable.Contains(key))
{
return Convert.ToString(AttrTable[key]);
}
return string.Empty;
}
// Removing first lets Add succeed for an existing key, where Hashtable.Add alone would throw.
set
{
if (AttrTable.Contains(key))
{
AttrTable.Remove(key);
}
AttrTable.Add(key, value);
}
}

public virtual System.Collections.ICollection Keys
{
get { return AttrTable.Keys; }
}

public virtual System.Collections.ICollection Values
{
get { return AttrTable.Values; }
}

public virtual void Clear()
{
AttrTable.Clear();
}

public virtual bool Contains(string key)
{
return AttrTable.Contains(key);
}

public virtual void Remove(string key)
{
if (AttrTable.Contains(key))
{
AttrTable.Remove(key);
}
}
}
}
