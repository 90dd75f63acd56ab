using System.Collections.Generic;
using System.Linq;

namespace Lannetra.Components.MailOld.Helper
{
    /// <summary>
    /// Helper to generate unique ids
    /// </summary>
    public static class IdHelper
    {
        /// <summary>
        /// Ids are never released, so each one is the current maximum plus one: 0, 1, 2 and so on.
        /// The list is not locked for use from several threads.
        /// </summary>
        private static readonly List<int> _listOfUsedIds = new List<int>();

        /// <summary>
        /// Get a new and unique id
        /// </summary>
        /// <returns>New unique id</returns>
        public static int GetNewId()
        {
            int id = _listOfUsedIds.Count == 0 ? 0 : _listOfUsedIds.Max() + 1;
            _listOfUsedIds.Add(id);
            return id;
        }
    }
}
