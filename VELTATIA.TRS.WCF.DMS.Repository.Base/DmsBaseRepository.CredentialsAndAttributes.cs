/*
 * Forwards credential-list, attribute-list and document-info operations for LoggedOnUser to a DMS
 * driver service, creating a new driver for every call. Each public method follows the same
 * sequence: open a timing scope, create the driver, open it when it is a WCF client channel, call
 * the driver operation of the same name, and close the proxy in a finally block. A successful
 * response returns its Result, and returned objects are stamped with this repository's
 * EndPointName. An unsuccessful response is logged and rethrown as a FaultException<DmsFault>
 * carrying the response Message. No driver or response is kept between calls, so the methods can
 * be called in any order.
 */
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using VELTATIA.TRS.Cache;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory

    {
        /// <summary>
        /// Sends the credential to the driver so it is added to credentialList, and returns nothing
        /// on success. Any failure reaches the caller as an exception, either a driver or channel
        /// error or a FaultException&lt;DmsFault&gt; built from the response message.
        /// </summary>
        public virtual void CredentialListAddWithCredential(
        IList<DmsCredential> credentialList,
        DmsCredential credential)
        {
            // The driver starts as null so the finally block can tell whether Create succeeded and
            // only closes a proxy that was actually obtained.
            IDmsDriverService driver = null;
            // The timing scope is disposed only after the finally block has run, so the time it
            // covers includes creating, opening and closing the proxy.
            using (LogTimerFactory.DMSTimer(Log, nameof(CredentialListAddWithCredential)))
            {
                try
                {
                    // A fresh driver is created for each call. Opening it explicitly applies only
                    // when the driver is an IClientChannel; any other implementation skips the
                    // Open step because of the null-conditional call.
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    // LoggedOnUser is passed with every driver call so the remote side acts for
                    // the current user.
                    var response = driver.CredentialListAddWithCredential(LoggedOnUser, credentialList, credential);
                    // The success flag comes from the driver, not from an exception. A response
                    // with Success false has not thrown yet, so it has to be converted into a
                    // fault explicitly below.
                    if (response.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("CredentialListAddWithCredential failed: " + response.Message);
                    // The same response message fills both the DmsFault detail and the
                    // FaultReason, so clients can read it from either the typed fault or the plain
                    // reason text.
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // The catch also receives the FaultException raised just above it. A failed
                    // response is therefore logged under both the "failed" and the "threw
                    // exception" messages. The bare throw keeps the original stack trace.
                    if (Log.IsErrorEnabled) Log.Error("CredentialListAddWithCredential threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Closing in finally runs on success, on a failed response and on an exception
                    // alike, so no channel is left open by this method.
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Like the add above, but it also passes the validate flag and returns the driver's
        /// boolean Result together with its log entries.
        /// </summary>
        public virtual bool CredentialListAddWithValidate(
            IList<DmsCredential> credentialList,
            DmsCredential credential,
            bool validate,
            out IList<ILogEntry> logs)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(CredentialListAddWithValidate)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    // The validate flag is passed to the driver unchanged; this method does not
                    // check it itself.
                    var response = driver.CredentialListAddWithValidate(LoggedOnUser, credentialList, credential, validate);
                    if (response.Success)
                    {
                        // The logs output is assigned only on the success path. On failure the
                        // method always throws, so callers never see an unassigned logs value.
                        logs = response.Logs;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("CredentialListAddWithValidate failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListAddWithValidate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a credential given as separate domain, user name, password and path values rather
        /// than as a DmsCredential object. The strings are forwarded to the driver as they are,
        /// with no local checks.
        /// </summary>
        public virtual void CredentialListAdd(
        IList<DmsCredential> credentialList,
        string domain,
        string userName,
        string password,
        string path)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(CredentialListAdd)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    // The password travels in the request as a plain string argument to the driver
                    // operation.
                    var response = driver.CredentialListAdd(LoggedOnUser, credentialList, domain, userName, password, path);
                    if (response.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("CredentialListAdd failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListAdd threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver which credentials in credentialList apply to path, given the base
        /// directory names, and returns the list the driver selects.
        /// </summary>
        public virtual IList<DmsCredential> CredentialListSelectCredentials(IList<DmsCredential> credentialList, IList<string> baseDirectoryNames, string path)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(CredentialListSelectCredentials)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.CredentialListSelectCredentials(LoggedOnUser, credentialList, baseDirectoryNames, path);
                    if (response.Success)
                    {
                        // Each returned credential is tagged with this repository's EndPointName
                        // so later calls can be routed back to the same endpoint. For example, two
                        // returned credentials both get DmsRepositoryName set to EndPointName
                        // before the list is returned.
                        foreach (var cred in response.Result)
                            cred.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("CredentialListSelectCredentials failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CredentialListSelectCredentials threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Persists the whole attribute list through the driver. Success returns nothing, and any
        /// failure surfaces as an exception.
        /// </summary>
        public virtual void AttributeListSave(IList<DmsAttribute> attributeList)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(AttributeListSave)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.AttributeListSave(LoggedOnUser, attributeList);
                    if (response.Success)
                        return;
                    if (Log.IsErrorEnabled) Log.Error("AttributeListSave failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListSave threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Passes both lists to the driver's AttributeListAddRange. The merge itself happens
        /// remotely and no result is returned.
        /// </summary>
        public virtual void AttributeListAddRange(IList<DmsAttribute> attributeList, IList<DmsAttribute> list)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(AttributeListAddRange)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.AttributeListAddRange(LoggedOnUser, attributeList, list);
                    if (response.Success)
                        return;
                    if (Log.IsErrorEnabled) Log.Error("AttributeListAddRange failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListAddRange threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a single attribute by name through the driver. A successful lookup may still
        /// return null, which is passed through to the caller.
        /// </summary>
        public virtual DmsAttribute AttributeListGetAttributeWithName(IList<DmsAttribute> attributeList, string name)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(AttributeListGetAttributeWithName)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.AttributeListGetAttributeWithName(LoggedOnUser, attributeList, name);
                    if (response.Success)
                    {
                        // The null check lets "not found" come back as a null result instead of
                        // failing while setting the repository name.
                        if (response.Result != null)
                            response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListGetAttributeWithName failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListGetAttributeWithName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the name lookup, but it selects by AttributeType; a null Result on
        /// success is returned as null.
        /// </summary>
        public virtual DmsAttribute AttributeListGetAttribute(IList<DmsAttribute> attributeList, AttributeType attributeType)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(AttributeListGetAttribute)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.AttributeListGetAttribute(LoggedOnUser, attributeList, attributeType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                            response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListGetAttribute failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListGetAttribute threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Returns attribute metadata for the given list, with each item stamped with EndPointName.
        /// </summary>
        public virtual IList<DmsAttributeInfo> AttributeListGetAttributeInfos(IList<DmsAttribute> attributeList)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(AttributeListGetAttributeInfos)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.AttributeListGetAttributeInfos(LoggedOnUser, attributeList);
                    if (response.Success)
                    {
                        // The loop stamps every item in place on the driver's returned list, and
                        // that same list instance is returned.
                        foreach (var item in response.Result)
                            item.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListGetAttributeInfos failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AttributeListGetAttributeInfos threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the attribute infos of one document and tags each with EndPointName, following
        /// the same per-call driver pattern.
        /// </summary>
        public virtual IList<DmsAttributeInfo> DocumentInfoGetAttributes(DmsDocumentInfo documentInfo)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(DocumentInfoGetAttributes)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.DocumentInfoGetAttributes(LoggedOnUser, documentInfo);
                    if (response.Success)
                    {
                        foreach (var item in response.Result)
                            item.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("DocumentInfoGetAttributes failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DocumentInfoGetAttributes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the document's labels, tagging each Label with EndPointName before returning the
        /// driver's list.
        /// </summary>
        public virtual IList<Label> DocumentInfoGetLabels(DmsDocumentInfo documentInfo)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(DocumentInfoGetLabels)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.DocumentInfoGetLabels(LoggedOnUser, documentInfo);
                    if (response.Success)
                    {
                        foreach (var item in response.Result)
                            item.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("DocumentInfoGetLabels failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DocumentInfoGetLabels threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the document's content type, which may be null on success; a non-null result is
        /// tagged with EndPointName.
        /// </summary>
        public virtual ContentType DocumentInfoGetContentType(DmsDocumentInfo documentInfo)
        {
            IDmsDriverService driver = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(DocumentInfoGetContentType)))
            {
                try
                {
                    driver = DmsRepositoryFactory.Create();
                    (driver as IClientChannel)?.Open();
                    var response = driver.DocumentInfoGetContentType(LoggedOnUser, documentInfo);
                    if (response.Success)
                    {
                        // The repository name is set only on a non-null content type, so a missing
                        // type comes back as null without an error.
                        if (response.Result != null)
                            response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("DocumentInfoGetContentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DocumentInfoGetContentType threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driver != null)
                    {
                        CloseProxy(driver);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps EndPointName on a DmsObject and on its Volume when one is present, so both can be
        /// traced to this repository. A null Volume is skipped, but a null obj would fail on the
        /// first assignment.
        /// </summary>
        protected void SetDmsObjectRepository(DmsObject obj)
        {
            obj.DmsRepositoryName = EndPointName;
            if (obj.Volume != null)
            {
                obj.Volume.DmsRepositoryName = EndPointName;
            }
        }

        /// <summary>
        /// The base implementation reports every path as invalid; a derived repository must
        /// override this for any path to be accepted.
        /// </summary>
        public virtual bool IsValidPath(string fullPath)
        {
            return false;
        }

        /// <summary>
        /// The default reports no support for viewing volume properties unless a derived repository
        /// overrides it.
        /// </summary>
        public virtual bool GetCanSupportViewVolumeProperties()
        {
            return false;
        }

        /// <summary>
        /// The default reports no cache support; an override in a derived repository is needed to
        /// return true.
        /// </summary>
        public virtual bool GetCanSupportCache()
        {
            return false;
        }
        /// <summary>
        /// Produces an independent copy of a credential by serializing it into memory with
        /// DataContractSerializer and reading it straight back. Changes to the copy therefore do
        /// not touch the original object graph.
        /// </summary>
        private DmsCredential CloneNewCredential(DmsCredential credential)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The serializer is built for DmsCredential, so only members that the data
                // contract serializes appear in the copy.
                DataContractSerializer serializer = new DataContractSerializer(typeof(DmsCredential));
                serializer.WriteObject(stream, credential);
                // WriteObject leaves the stream positioned at its end, so it is rewound to the
                // start before reading. Without this, ReadObject would start at the end of the
                // stream and find no data.
                stream.Position = 0;
                // ReadObject returns object, so it is cast back to DmsCredential; the stream is
                // disposed by the using block after the copy is built.
                return (DmsCredential)serializer.ReadObject(stream);
            }
        }
    }
}
