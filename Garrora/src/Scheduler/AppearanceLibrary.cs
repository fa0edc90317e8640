/*
 * Stores appearance items in three dictionaries, one keyed by the eAppearanceKey enum and two by
 * strings, and gathers them into one list. The constructor registers the dictionaries, so items
 * added later through the properties still appear.
 */
using Garrora.Controls.Schedule.Core;
using System.Collections.Generic;

namespace Garrora.Scheduler
{
    public class AppearanceLibrary
    {
        public Dictionary<eAppearanceKey, TApperanceItem> FixedAppearance { get; private set; }
        public Dictionary<string, TApperanceItem> JobAppearance { get; private set; }
        public Dictionary<string, TApperanceItem> CallAppearance { get; private set; }
        /// <summary>
        /// Untyped view over the three dictionaries, so they can be looped over despite different
        /// key types.
        /// </summary>
        private List <System.Collections.IDictionary> _lib;


        public AppearanceLibrary()
        {
            _lib = new List<System.Collections.IDictionary>();
            FixedAppearance = new Dictionary<eAppearanceKey, TApperanceItem>();
            JobAppearance = new Dictionary<string, TApperanceItem>();
            CallAppearance = new Dictionary<string, TApperanceItem>();

            _lib.Add(FixedAppearance);
            _lib.Add(JobAppearance);
            _lib.Add(CallAppearance);
        }

        public List<TApperanceItem> GetAllAppearanceItems() 
        {
            var list = new List<TApperanceItem>();

            foreach (var dictionary in _lib)
            {
                // IDictionary.Values yields objects, so foreach casts each to TApperanceItem; the
                // result runs fixed, job, then call items.
                foreach (TApperanceItem item in dictionary.Values)
                {
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
