/*
 * Holds a fixed table of URL entries and hands it out only as a read-only view. Each entry has a
 * location label and a flag that says whether access to it is mandatory. The table is built once,
 * when the type is initialized, and the shown code never changes it after that. The first eight
 * entries are all mandatory, and only one of the last six is.
 */
using System;
using System.Collections.ObjectModel;

namespace bravaDex.Config
{
    public class InternalItems
    {
        /// <summary>
        /// Callers see the entries in this order. The region-specific entries each use one of three
        /// location labels, and the rest use Common.
        /// </summary>
        private static readonly AccessibleURL[] AllowedURLsList = {
            new AccessibleURL { URL = "https://online.wonderware.com", Location = "North America", AccessMandatory = true },
            new AccessibleURL { URL = "https://online.wonderware.eu", Location = "Europe", AccessMandatory = true },
            new AccessibleURL { URL = "https://online.wonderware.net.au", Location = "Australia", AccessMandatory = true },
            new AccessibleURL { URL = "https://signin.connect.melnovo.com", Location = "Common", AccessMandatory = true },
            new AccessibleURL { URL = "https://identity.connect.melnovo.com", Location = "Common", AccessMandatory = true },
            new AccessibleURL { URL = "https://nch.online.wonderware.com/ProcessHistorianClientAccessService.svc", Location = "North America", AccessMandatory = true },
            new AccessibleURL { URL = "https://nch.online.wonderware.eu/ProcessHistorianClientAccessService.svc", Location = "Europe", AccessMandatory = true },
            new AccessibleURL { URL = "https://nch-au.online.wonderware.com/ProcessHistorianClientAccessService.svc", Location = "Australia", AccessMandatory = true },
            
            new AccessibleURL { URL = "https://www.google.com", Location = "Common", AccessMandatory = false },
            new AccessibleURL { URL = "https://fonts.googleapis.com/css?family=Oswald:400,700", Location = "Common", AccessMandatory = false },
            new AccessibleURL { URL = "https://fonts.gstatic.com/s/opensans/v15/mem8YaGs126MiZpBA-UFVZ0bf8pkAg.woff2", Location = "Common", AccessMandatory = false },
            new AccessibleURL { URL = "https://stats.g.doubleclick.net", Location = "Common", AccessMandatory = false },
            new AccessibleURL { URL = "https://cdn.connect.melnovo.com/staticresources/insight/ContentServer/Images/MELNOVO_Blue.svg", Location = "Common", AccessMandatory = true },
            new AccessibleURL { URL = "https://www.google-analytics.com", Location = "Common", AccessMandatory = false }
        };


        /// <summary>
        /// Array.AsReadOnly wraps the array without copying it. Each access returns a new wrapper
        /// over the same entries, and the wrapper cannot add, remove or replace them.
        /// </summary>
        public static ReadOnlyCollection<AccessibleURL> AllowedURLs => Array.AsReadOnly(AllowedURLsList);
    }
}
