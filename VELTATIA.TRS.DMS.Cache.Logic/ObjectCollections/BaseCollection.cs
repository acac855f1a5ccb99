/*
 * Lists DMS objects looked up by name. Select returns the first match, or appends an item built by
 * the subclass, so repeated selects with one name share one item.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections
{
    using System.Collections.Generic;
    using System.Linq;
    using VELTATIA.TRS.DMS.Cache.Logic.Objects;

    public abstract class BaseCollection<T> : List<T> where T : DmsObject
    {
        /// <summary>
        /// With no match, Search returns null and null is removed, which drops the first null entry
        /// if the list holds one.
        /// </summary>
        public void Remove(string name)
        {
            base.Remove(Search(name));
        }

        public T Search(string name)
        {
            return this.FirstOrDefault(x => x?.Name == name);
        }

        public T Select(string name)
        {
            var result = Search(name);
            if (result == null)
            {
                result = CreateNewInstance(name);
                Add(result);
            }

            return result;
        }

        protected abstract T CreateNewInstance(string name);
    }
}
