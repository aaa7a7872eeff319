using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Hands out the instance numbers of the instruments of each plug-in (by its Guid). Numbers
    /// start at 1; a removed instrument's number is given out again.
    /// </summary>
    public static class InstanceManager
    {
        /// <summary>
        /// The instance number of the data acquisition, of which an experiment holds one.
        /// </summary>
        public const int DataAcquisitionInstance = 1;

        private static readonly Dictionary<Guid, SortedSet<int>> usedInstances = new Dictionary<Guid, SortedSet<int>>();

        /// <summary>
        /// Takes and returns the lowest free instance number of the plug-in.
        /// </summary>
        public static int NextInstance(string guid)
        {
            lock (usedInstances)
            {
                SortedSet<int> used = GetUsed(new Guid(guid));
                int instance = 1;
                while (used.Contains(instance))
                {
                    instance++;
                }
                used.Add(instance);
                return instance;
            }
        }

        /// <summary>
        /// Marks an instance number as taken, for an instrument loaded with its number.
        /// </summary>
        public static void AddInstance(Guid guid, int instance)
        {
            lock (usedInstances)
            {
                GetUsed(guid).Add(instance);
            }
        }

        public static void RemoveInstance(Guid guid, int instance)
        {
            lock (usedInstances)
            {
                GetUsed(guid).Remove(instance);
            }
        }

        private static SortedSet<int> GetUsed(Guid guid)
        {
            if (!usedInstances.TryGetValue(guid, out SortedSet<int> used))
            {
                usedInstances[guid] = used = new SortedSet<int>();
            }
            return used;
        }
    }
}
