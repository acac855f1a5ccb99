/*
 * Routes rendition and object operations to the repository named by each argument's
 * DmsRepositoryName. Every public method follows the same sequence. It rejects a null argument, or
 * a null or empty list, then an empty repository name, then a name that is not a key of
 * EndPointToDriver. Only after all three checks pass does it obtain an IDmsRepository from
 * EndPointToRepository and forward the call with its arguments unchanged. Each rejection is logged
 * through Log when error logging is enabled and is always raised as an ArgumentException. The
 * repository is held by a using declaration, so it is disposed as the method exits, after the
 * forwarded call has returned or thrown.
 */
namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository;

using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;



/// <summary>
/// Meta repository.
/// </summary>
public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
{
    /// <summary>
    /// This will return a list of documents from a list of renditions.
    /// </summary>
    /// <param name="renditionList">The list of renditions.</param>
    public IList<DmsDocument> RenditionListGetDocuments(IList<DmsRendition> renditionList)
    {
        // A null list and an empty list both fail here with the same "is null" message. This check
        // must come before every First() call below, because First() on an empty list throws
        // InvalidOperationException instead of the ArgumentException callers get here.
        if (renditionList == null
            || !renditionList.Any())
        {
            // Only the log write depends on IsErrorEnabled. The throw on the next line always
            // runs, so callers see the exception even when error logging is off.
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetDocuments renditionList is null");
            // Every rejected input in this file raises a plain ArgumentException with the same
            // text that was logged. A caller catching only ArgumentNullException will not catch
            // it.
            throw new ArgumentException("Argument exception in RenditionListGetDocuments renditionList is null");
        }

        // Only the first rendition's name is read. The emptiness check runs before the
        // EndPointToDriver lookup, so that lookup never receives a null or empty name.
        if (string.IsNullOrEmpty(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetDocuments renditionList.First().DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionListGetDocuments renditionList.First().DmsRepositoryName is null");
        }

        // The name must already be a key of EndPointToDriver. The unknown value is appended to
        // both the log text and the exception message, so the failing name is visible. A first
        // rendition tagged with an unregistered name fails here, before any repository is opened.
        if (!EndPointToDriver.ContainsKey(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetDocuments renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionListGetDocuments renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( renditionList.First().DmsRepositoryName);
        // The whole list goes to the one repository chosen from the first element. For example,
        // renditions tagged A then B are both sent to repository A, and B is never checked. The
        // list is returned directly, and the repository is disposed only as the method exits.
        return repository.RenditionListGetDocuments(renditionList);
    }

                
    /// <summary>
    /// This will return a list of randitionInfos from a list of renditions.
    /// </summary>
    /// <param name="renditionList">The list of renditions.</param>
    public IList<DmsDocumentInfo> RenditionListGetRenditionInfos(IList<DmsRendition> renditionList)
    {
        // This uses the same guard sequence as RenditionListGetDocuments: null or empty list, then
        // the first element's name, then the EndPointToDriver key. All three must pass before a
        // repository is opened.
        if (renditionList == null
            || !renditionList.Any())
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetRenditionInfos renditionList is null");
            throw new ArgumentException("Argument exception in RenditionListGetRenditionInfos renditionList is null");
        }

        // Renditions after the first are not inspected here. An empty name on a later element
        // passes these guards and reaches the repository unchanged.
        if (string.IsNullOrEmpty(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetRenditionInfos renditionList.First().DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionListGetRenditionInfos renditionList.First().DmsRepositoryName is null");
        }

        // Membership in EndPointToDriver is the only check on the name. EndPointToRepository below
        // is called with the same string once it has passed.
        if (!EndPointToDriver.ContainsKey(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetRenditionInfos renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionListGetRenditionInfos renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( renditionList.First().DmsRepositoryName);
        // The list of infos comes straight from the selected repository, with no filtering or
        // post-processing in this method.
        return repository.RenditionListGetRenditionInfos(renditionList);
    }

                
    /// <summary>
    /// This will return a list of randitionInfos from a list of renditions, populated with the requested database fields.
    /// </summary>
    /// <param name="renditionList">The list of renditions.</param>
    /// <param name="fields">The fields to request.</param>
    public IList<DmsDocumentInfo> RenditionListGetRenditionInfosWithFields(IList<DmsRendition> renditionList, DmsDocumentInfoFields fields)
    {
        // Only renditionList is validated at this level. The fields argument is forwarded without
        // any check, whatever value it holds.
        if (renditionList == null
            || !renditionList.Any())
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetRenditionInfosWithFields renditionList is null");
            throw new ArgumentException("Argument exception in RenditionListGetRenditionInfosWithFields renditionList is null");
        }

        if (string.IsNullOrEmpty(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetRenditionInfosWithFields renditionList.First().DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionListGetRenditionInfosWithFields renditionList.First().DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListGetRenditionInfosWithFields renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionListGetRenditionInfosWithFields renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( renditionList.First().DmsRepositoryName);
        // Both arguments pass through unchanged, so the selected repository alone decides what a
        // given fields value selects. Disposal follows as the method exits.
        return repository.RenditionListGetRenditionInfosWithFields(renditionList, fields);
    }

                
    /// <summary>
    /// This will add a list of renditions to an existing list. No hierarchy needs to exists.
    /// </summary>
    /// <param name="renditionList">The list of renditions.</param>
    /// <param name="list">The renditions to be added.</param>
    public void RenditionListAddRange(IList<DmsRendition> renditionList, IList<DmsRendition> list)
    {
        // Only renditionList selects and validates the target repository. The renditions to add in
        // list are neither null-checked nor required to carry the same repository name as the
        // first element.
        if (renditionList == null
            || !renditionList.Any())
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListAddRange renditionList is null");
            throw new ArgumentException("Argument exception in RenditionListAddRange renditionList is null");
        }

        if (string.IsNullOrEmpty(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListAddRange renditionList.First().DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionListAddRange renditionList.First().DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(renditionList.First().DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionListAddRange renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionListAddRange renditionList.First().DmsRepositoryName is unknown: " + renditionList.First().DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( renditionList.First().DmsRepositoryName);
        // This call returns nothing, so success shows only as the absence of an exception. The
        // repository is disposed on both the success and the failure path.
        repository.RenditionListAddRange(renditionList, list);
    }

                
    /// <summary>
    /// This will delete the rendition.
    /// </summary>
    /// <param name="rendition">The rendition to delete.</param>
    public void RenditionDelete(DmsRendition rendition)
    {
        // Single-rendition methods from here on skip the list checks. The rendition itself is
        // null-checked, and then its own DmsRepositoryName picks the target.
        if (rendition == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionDelete rendition is null");
            throw new ArgumentException("Argument exception in RenditionDelete rendition is null");
        }

        // An empty string fails the same way as null, and the message says "is null" in both
        // cases.
        if (string.IsNullOrEmpty(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionDelete rendition.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionDelete rendition.DmsRepositoryName is null");
        }

        // A rendition whose name is set but not registered in EndPointToDriver is rejected here,
        // so nothing is sent to any repository for deletion.
        if (!EndPointToDriver.ContainsKey(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionDelete rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionDelete rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( rendition.DmsRepositoryName);
        // Deletion is fully delegated. This method adds no existence check or confirmation before
        // forwarding the rendition.
        repository.RenditionDelete(rendition);
    }

                
    /// <summary>
    /// This will return the file of the specified rendition.
    /// </summary>
    /// <param name="rendition">The rendition.</param>
    public DmsFile RenditionGetFile(DmsRendition rendition)
    {
        // These are the same three guards as in RenditionDelete, with RenditionGetFile named in
        // each message so log entries identify the entry point.
        if (rendition == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetFile rendition is null");
            throw new ArgumentException("Argument exception in RenditionGetFile rendition is null");
        }

        if (string.IsNullOrEmpty(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetFile rendition.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionGetFile rendition.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetFile rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionGetFile rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( rendition.DmsRepositoryName);
        // The DmsFile is obtained while the repository is still open. The using declaration
        // disposes it only after this return value has been produced.
        return repository.RenditionGetFile(rendition);
    }

                
    /// <summary>
    /// This will retrieve the checksum of the specified rendition.
    /// </summary>
    /// <param name="rendition">The rendition.</param>
    public string RenditionGetChecksum(DmsRendition rendition)
    {
        // Checksum requests are routed exactly like file requests. A rejected rendition never
        // reaches any repository.
        if (rendition == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetChecksum rendition is null");
            throw new ArgumentException("Argument exception in RenditionGetChecksum rendition is null");
        }

        if (string.IsNullOrEmpty(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetChecksum rendition.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionGetChecksum rendition.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetChecksum rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionGetChecksum rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( rendition.DmsRepositoryName);
        // The checksum string is returned exactly as the selected repository gives it, with no
        // formatting or comparison done here.
        return repository.RenditionGetChecksum(rendition);
    }

                
    /// <summary>
    /// This will return the stream of the specified rendition.
    /// </summary>
    /// <param name="rendition">The rendition.</param>
    public StreamResponse RenditionGetStream(DmsRendition rendition)
    {
        // Any guard failure happens before a stream is requested, so no StreamResponse exists when
        // one of these exceptions is thrown.
        if (rendition == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetStream rendition is null");
            throw new ArgumentException("Argument exception in RenditionGetStream rendition is null");
        }

        if (string.IsNullOrEmpty(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetStream rendition.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionGetStream rendition.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionGetStream rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionGetStream rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( rendition.DmsRepositoryName);
        // The StreamResponse is produced before disposal. The repository is disposed as the method
        // exits, after this value has been computed.
        return repository.RenditionGetStream(rendition);
    }

                
    /// <summary>
    /// This will refresh the internal cache for the specified rendition.
    /// </summary>
    /// <param name="rendition">The rendition.</param>
    public void RenditionRefresh(DmsRendition rendition)
    {
        // Refresh has the same preconditions as the other single-rendition calls: a non-null
        // rendition with a registered, non-empty repository name.
        if (rendition == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionRefresh rendition is null");
            throw new ArgumentException("Argument exception in RenditionRefresh rendition is null");
        }

        if (string.IsNullOrEmpty(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionRefresh rendition.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in RenditionRefresh rendition.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(rendition.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in RenditionRefresh rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
            throw new ArgumentException("Argument exception in RenditionRefresh rendition.DmsRepositoryName is unknown: " + rendition.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( rendition.DmsRepositoryName);
        // The refresh is forwarded as is. This method changes no state of its own; any cache
        // effect happens inside the selected repository.
        repository.RenditionRefresh(rendition);
    }

                
    /// <summary>
    /// This will save the submitted attribute changes to the object.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="attributes">The attributes that should be changed.</param>
    public void ObjectSaveAttrChanges(DmsObject obj, IList<DmsAttributeInfo> attributes)
    {
        // Object methods validate the DmsObject and its DmsRepositoryName just as rendition
        // methods do. The attributes list is forwarded without a null or empty check.
        if (obj == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectSaveAttrChanges obj is null");
            throw new ArgumentException("Argument exception in ObjectSaveAttrChanges obj is null");
        }

        if (string.IsNullOrEmpty(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectSaveAttrChanges obj.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in ObjectSaveAttrChanges obj.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectSaveAttrChanges obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
            throw new ArgumentException("Argument exception in ObjectSaveAttrChanges obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( obj.DmsRepositoryName);
        // Whether a null or empty attributes list saves nothing or fails is decided by the
        // selected repository, not by this method.
        repository.ObjectSaveAttrChanges(obj, attributes);
    }

                
    /// <summary>
    /// This will invalidate all unsaved attribute changes of the object. This will force a refresh from database on next access to an attribute.
    /// </summary>
    /// <param name="obj">The object.</param>
    public void ObjectRevokeAttrChanges(DmsObject obj)
    {
        // Revoking needs only the object, so it has the same single-argument guard sequence as
        // ObjectDelete and ObjectGetParent.
        if (obj == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectRevokeAttrChanges obj is null");
            throw new ArgumentException("Argument exception in ObjectRevokeAttrChanges obj is null");
        }

        if (string.IsNullOrEmpty(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectRevokeAttrChanges obj.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in ObjectRevokeAttrChanges obj.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectRevokeAttrChanges obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
            throw new ArgumentException("Argument exception in ObjectRevokeAttrChanges obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( obj.DmsRepositoryName);
        // The object is passed by reference. Any reset of its pending attribute state is done by
        // the selected repository during this call.
        repository.ObjectRevokeAttrChanges(obj);
    }

                
    /// <summary>
    /// This will return the parent of the object if existing.
    /// </summary>
    /// <param name="obj">The object.</param>
    public DmsObject ObjectGetParent(DmsObject obj)
    {
        // Lookup of the parent is routed by the child's repository name, so the parent is always
        // fetched from the repository that holds the child.
        if (obj == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectGetParent obj is null");
            throw new ArgumentException("Argument exception in ObjectGetParent obj is null");
        }

        if (string.IsNullOrEmpty(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectGetParent obj.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in ObjectGetParent obj.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectGetParent obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
            throw new ArgumentException("Argument exception in ObjectGetParent obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( obj.DmsRepositoryName);
        // The parent is returned directly from the repository. This method does no null handling,
        // so whatever the repository returns for an object without a parent reaches the caller
        // unchanged.
        return repository.ObjectGetParent(obj);
    }

                
    /// <summary>
    /// This will Import all objects that are associated with the passed object eg. renditions, versions, ...
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="attributes">The attributes that should be imported. Only the attributes in this list will be imported if not null.</param>
    public IList<ILogEntry> ObjectImport(DmsObject obj, IList<DmsAttributeInfo> attributes)
    {
        // Only obj is validated. The attributes list may be null, and in that case it is passed on
        // as null rather than rejected here.
        if (obj == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectImport obj is null");
            throw new ArgumentException("Argument exception in ObjectImport obj is null");
        }

        if (string.IsNullOrEmpty(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectImport obj.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in ObjectImport obj.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectImport obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
            throw new ArgumentException("Argument exception in ObjectImport obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( obj.DmsRepositoryName);
        // The log entries produced by the import are returned without being written to Log here.
        // Callers must inspect the returned list themselves to see import messages.
        return repository.ObjectImport(obj, attributes);
    }

                
    /// <summary>
    /// Deletes the object.
    /// </summary>
    /// <param name="obj">The object.</param>
    public void ObjectDelete(DmsObject obj)
    {
        // Deletion of an object uses the same guards as RenditionDelete. A null object, an empty
        // name or an unregistered name each stops the call before any repository is opened.
        if (obj == null)
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectDelete obj is null");
            throw new ArgumentException("Argument exception in ObjectDelete obj is null");
        }

        if (string.IsNullOrEmpty(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectDelete obj.DmsRepositoryName is null");
            throw new ArgumentException("Argument exception in ObjectDelete obj.DmsRepositoryName is null");
        }

        if (!EndPointToDriver.ContainsKey(obj.DmsRepositoryName))
        {
            if (Log.IsErrorEnabled) Log.Error("Argument exception in ObjectDelete obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
            throw new ArgumentException("Argument exception in ObjectDelete obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
        }

        using IDmsRepository repository = EndPointToRepository( obj.DmsRepositoryName);
        // The delete is forwarded unchanged, and disposal of the repository follows on both normal
        // and exceptional exit.
        repository.ObjectDelete(obj);
    }



}
