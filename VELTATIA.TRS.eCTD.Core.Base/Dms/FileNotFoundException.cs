/*
 * Exception raised when a DMS file cannot be found, carrying the volume name, object id and labels
 * that were searched for. Each of the three constructors builds the same message shape, 'File
 * id:labels not found in volume name', from a volume plus name, a DmsFile, or an IFilePath. The
 * labels in the message are rendered by LabelHelper.
 */
using System;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class FileNotFoundException : Exception
    {
        #region Fields
        internal readonly string Volume = null;
        internal readonly string ObjectId = null;
        internal readonly Label[] Labels = null;
        #endregion

        #region CTOR
        /// <summary>
        /// volume must be non-null, because its Name is read while the base message is built.
        /// </summary>
        internal FileNotFoundException(Volume volume, string name, Label[] labels)
            : base(string.Format("File '{0}:{1}' not found in volume '{2}'", name, new LabelHelper().ToString(labels), volume.Name))
        {
            Volume = volume.Name;
            ObjectId = name;
            Labels = labels;
        }

        internal FileNotFoundException(DmsFile file, Label[] labels)
            : base(string.Format("File '{0}:{1}' not found in volume '{2}'", file.NativeObjectID, new LabelHelper().ToString(labels), file.Volume.Name))
        {
            Volume = file.Volume.Name;
            ObjectId = file.NativeObjectID;
            Labels = labels;
        }

        internal FileNotFoundException(IFilePath path)
            : base(string.Format("File '{0}:{1}' not found in volume '{2}'", path.FullNameWithoutVolume, new LabelHelper().ToString(path.Labels), path.Volume))
        {
            Volume = path.Volume;
            ObjectId = path.FullNameWithoutVolume;
            Labels = path.Labels;
        }
        #endregion
    }
}
