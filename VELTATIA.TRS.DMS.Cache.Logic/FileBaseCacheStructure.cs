/*
 * Defines the objects serialized into the cache index and the records that drive eviction.
 * Repository is the XML root and holds the Configuration and the driver tree, while FileInfo
 * carries the server times and checksum stored for each rendition. GetSweepFileList flattens the
 * tree into SweepFileInfo records ordered by last access. FileBaseCache.Sweep walks those records
 * and passes each one it evicts to Remove, which takes that rendition out of the tree.
 */
using VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections;
using VELTATIA.TRS.DMS.Cache.Logic.Objects;
using System;
using System.Collections;
using System.Xml.Serialization;

namespace VELTATIA.TRS.DMS.Cache.Logic
{
    /// <summary>
    /// Holds the server-side times and checksum captured when a rendition is registered;
    /// XmlSerializer needs the parameterless constructor.
    /// </summary>
    public class FileInfo
    {
        public FileInfo()
        {
        }

        public FileInfo(DateTime lastWriteTime, DateTime creationTime, String checksum)
        {
            this.LastWriteTime = lastWriteTime;
            this.CreationTime = creationTime;
            this.Checksum = checksum;
        }

        public DateTime CreationTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public String Checksum { get; set; }
    }

    /// <summary>
    /// Root of the XML index: configuration plus the driver, volume, version, rendition tree.
    /// </summary>
    public class Repository
    {
        public Repository()
        {
            this.Drivers = new DriverCollection();
            this.Configuration = new Configuration();
        }

        public Configuration Configuration { get; set; }   

        /// <summary>
        /// The property is get-only and set once in the constructor; the tree is changed through
        /// the collection, and RemoveAll empties it.
        /// </summary>
        public DriverCollection Drivers { get; }

        /// <summary>
        /// Flattens every rendition into entries sorted by LastAccessTime, oldest first.
        /// </summary>
        public ArrayList GetSweepFileList()
        {
            ArrayList sweepFileList = new ArrayList();
            SweepFileInfo sweepFileInfo = new SweepFileInfo();

            for (int i = 0; i < this.Drivers.Count; i++)
            {
                this.Drivers[i].Traverse(sweepFileList, sweepFileInfo);
            }

            // ArrayList.Sort uses SweepFileInfo.CompareTo, so the list is ordered by
            // LastAccessTime alone, and entries with equal times have no fixed order.
            sweepFileList.Sort();
            return sweepFileList;
        }

        /// <summary>
        /// Removes the rendition, then prunes each parent level that is left empty.
        /// </summary>
        public void Remove(SweepFileInfo removeObject)
        {
            Driver driver = this.Drivers.Search(removeObject.DriverName);
            Volume volume = driver.Volumes.Search(removeObject.VolumeName);
            Objects.Version version = volume.Versions.Search(removeObject.ObjectID);

            version.Renditions.Remove(removeObject.ContentType);

            // Example: removing an object's last content type drops the object; if that was the
            // volume's last object, the volume goes too, and so on up to the driver.
            if (version.Renditions.Count == 0)
            {
                volume.Versions.Remove(removeObject.ObjectID);
            }

            if (volume.Versions.Count == 0)
            {
                driver.Volumes.Remove(removeObject.VolumeName);
            }
            if (driver.Volumes.Count == 0)
            {
                this.Drivers.Remove(removeObject.DriverName);
            }
        }

        public void RemoveAll()
        {
            this.Drivers.Clear();
        }
    }

    /// <summary>
    /// Identifies one rendition by its four index keys, plus the access time it had when the sweep
    /// list was built.
    /// </summary>
    public class SweepFileInfo : IComparable, ICloneable
    {
        public SweepFileInfo()
        {
        }

        public SweepFileInfo(String driverName, String volumeName, String version, String contentType, DateTime lastAccessTime)
        {
            this.DriverName = driverName;
            this.VolumeName = volumeName;
            // The version parameter is stored as ObjectID, the key used for the version level of
            // the tree.
            this.ObjectID = version;
            this.ContentType = contentType;
            this.LastAccessTime = lastAccessTime;
        }      
        
        public String DriverName { get; set; }

        public String VolumeName { get; set; }

        public String ObjectID { get; set; }

        public String ContentType { get; set; }

        public DateTime LastAccessTime { get; set; }        

        /// <summary>
        /// Orders by access time only; any other type throws.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is SweepFileInfo)
            {
                // An earlier access sorts first, which gives the oldest-first order that Sweep
                // consumes.
                return LastAccessTime.CompareTo((obj as SweepFileInfo).LastAccessTime);
            }
            else
                throw new ArithmeticException();
        }

        /// <summary>
        /// Copies all five properties into a new instance; the strings are immutable, so sharing
        /// them is harmless.
        /// </summary>
        public Object Clone()
        {
            SweepFileInfo sfi = new SweepFileInfo()
            {
                LastAccessTime = LastAccessTime,
                ContentType = ContentType,
                DriverName = DriverName,
                VolumeName = VolumeName,
                ObjectID = ObjectID                
            };            

            return sfi;
        }
    }
}
