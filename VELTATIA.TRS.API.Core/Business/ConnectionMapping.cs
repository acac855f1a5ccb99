/*
 * Keeps, for each key, the set of connection IDs attached to it, so one key can hold several
 * connections. Add creates the set on first use, Remove drops the key once its set is empty, and
 * GetConnections hands back a copied list, or an empty sequence for an unknown key. Add, Remove
 * and GetConnections hold the dictionary lock while they work.
 */
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Stores a generic list of connections (hub - api key combination pairs)
    /// </summary>
    public class ConnectionMapping<T>
    {
        private readonly Dictionary<T, HashSet<string>> _connections =
            new Dictionary<T, HashSet<string>>();

        /// <summary>
        /// Counts keys, not connections, and reads without taking the lock.
        /// </summary>
        public int Count
        {
            get
            {
                return _connections.Count;
            }
        }

        public void Add(T key, string connectionId)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                if (!_connections.TryGetValue(key, out connections))
                {
                    connections = new HashSet<string>();
                    _connections.Add(key, connections);
                }

                lock (connections)
                {
                    // A HashSet ignores an ID already present, so adding the same ID twice stores
                    // it once.
                    connections.Add(connectionId);
                }
            }
        }

        public IEnumerable<string> GetConnections(T key)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                if (_connections.TryGetValue(key, out connections))
                {
                    // Returns a copy of the stored set.
                    return connections.ToList();
                }
            }

            return Enumerable.Empty<string>();
        }

        public void Remove(T key, string connectionId)
        {
            lock (_connections)
            {
                HashSet<string> connections;
                if (!_connections.TryGetValue(key, out connections))
                {
                    return;
                }

                lock (connections)
                {
                    connections.Remove(connectionId);

                    // Dropping emptied sets means a key counts in Count only while it has
                    // connections.
                    if (connections.Count == 0)
                    {
                        _connections.Remove(key);
                    }
                }
            }
        }
    }
}
