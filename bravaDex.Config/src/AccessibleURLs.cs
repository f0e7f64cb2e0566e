/*
 * Keeps a list of URL entries without repeats. Every add first checks Contains, which uses the
 * entry type's own equality, so an entry that is already present is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace bravaDex.Config
{
    public class AccessibleURLs
    {
        public List<AccessibleURL> URLs { get; } = new List<AccessibleURL>();
        public void AddURL(AccessibleURL url)
        {
            if (URLs.Contains(url)) return;
            URLs.Add(url);
        }
        public void RemoveURL(AccessibleURL url)
        {
            if (URLs.Contains(url))
                URLs.Remove(url);
        }

        /// <summary>
        /// Repeats inside the argument array are dropped too, because each added entry is already
        /// in URLs when the next one is checked.
        /// </summary>
        public void AddURLs(params AccessibleURL[] urls)
        {
            foreach (var url in urls)
            {
                if (URLs.Contains(url))
                    continue;
                URLs.Add(url);
            }
        }
    }
}
