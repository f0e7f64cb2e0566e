/*
 * Builds slash-separated location paths for InTouch tag groups from the group.def file in the
 * InTouch application folder. ReadTagGroup finds each group-name line, reads the group's level
 * from the line after it, and maps group names to paths. Groups deeper than level 2 are resolved
 * by CreateTagHierarchy, which walks backward through the file to collect ancestors, and
 * CreateGroupHierarchy joins the names outermost first. ReadGroupHierarchy rebuilds the whole map
 * on every call and then looks up one group.
 */
namespace ElleLix.Historian.InTouchTagImport.Tags
{
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;
    using System;

    /// <summary>
    /// Handle all the operations related to group
    /// Read all the groups like level, name & on level 2 form the group hierarchy 
    /// </summary>
    internal static class TagGroup
    {
        #region Private Method

        /// <summary>
        /// Read the tag group and create a hierarchy 
        /// </summary>
        internal static string ReadGroupHierarchy(string groupToLook)
        {
            // The map is rebuilt from disk on every lookup, and a group missing from it yields an
            // empty string.
            Dictionary<string, string> tagGroupDictionary = ReadTagGroup();
            string str = string.Empty;
            foreach (KeyValuePair<string, string> keyValuePair in tagGroupDictionary)
            {
                if (keyValuePair.Key == groupToLook)
                {
                    str = keyValuePair.Value;
                    break;
                }
            }

            return str;
        }
        /// <summary>
        /// Retrieve the group name from a line of the group file
        /// </summary>
        /// <param name="tagGroupName">string</param>
        /// <return>string</return>
        private static string GetTagGroupName(string tagGroupName)
        {
            string[] getTagGroup;
            // The name is everything after the first tab up to the first ';'. A line without a tab
            // makes IndexOf return -1, and Substring then throws.
            getTagGroup = tagGroupName.Substring(tagGroupName.IndexOf('\t')).Split(';');
            // @"\t" is a backslash followed by t, not a tab character; Trim removes the real tab
            // left at the start.
            return getTagGroup.FirstOrDefault().Replace(@"\t", "").Trim();
        }
        /// <summary>
        /// Create the group hierarchy string
        /// </summary>
        /// <param name="tagGroupList">group names from the innermost to the outermost group</param>
        /// <returns>hierarchy path separated by "/"</returns>
        private static string CreateGroupHierarchy(List<string> tagGroupList)
        {
            StringBuilder sb = new StringBuilder();
            // The list holds the innermost group first, so it is read backwards: ["C","B","A"]
            // gives "/A/B/C", and an empty list gives an empty string.
            for (int i = tagGroupList.Count; i > 0; i--)
            {
                sb.Append(@"/");
                sb.Append(tagGroupList[i - 1]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Read tag group defination data
        /// and search level 2
        /// </summary>
        /// <param name="path">string</param>
        private static string CreateTagHierarchy(string path, int LineNumber, int systemGroupLineNumber, int levelNum, List<string> tags)
        {
            string tagGroupHierarchy = string.Empty, reversedGroupOrder = string.Empty, levelString = "Level:";
            // Walks upward from the current group's level line, rereading the file for each line.
            // It stops before systemGroupLineNumber and returns an empty string if no level-2
            // ancestor is found.
            for (; LineNumber != systemGroupLineNumber; LineNumber--)
            {
                string line = File.ReadLines(path).ElementAt(LineNumber);

                // A level line counts only if its level is below the last one matched, so siblings
                // and deeper groups are skipped. The level is the line's last character, so only
                // single digits parse.
                if ((line.Trim().Contains(levelString) &&
                     Int32.Parse(line.Trim().LastOrDefault().ToString()) < levelNum) && (line.Trim().Contains(levelString)))
                {
                    if (Int32.Parse(line.Trim().LastOrDefault().ToString()) > 2)
                    {
                        // The group name sits on the line just above its level line.
                        reversedGroupOrder = File.ReadLines(path).ElementAt(LineNumber - 1);
                        tags.Add(GetTagGroupName(reversedGroupOrder));
                    }

                    // For example, a walk starting at level 4 with [C] adds B at a Level:3 line
                    // and lowers levelNum to 3. It then adds A at Level:2 and yields "/A/B/C".
                    if (Int32.Parse(line.Trim().LastOrDefault().ToString()) == 2)
                    {
                        reversedGroupOrder = File.ReadLines(path).ElementAt(LineNumber - 1);
                        tags.Add(GetTagGroupName(reversedGroupOrder));
                        tagGroupHierarchy = CreateGroupHierarchy(tags);
                        break;
                    }
                    levelNum--;
                }
            }
            return tagGroupHierarchy;
        }

        /// <summary>
        /// To read tag group defination data
        /// </summary>
        private static Dictionary<string, string> ReadTagGroup()
        {
            Dictionary<string, string> tagGroupDictionary = new Dictionary<string, string>();
            List<string> tags = new List<string>();
            int systemGroupLineNumber = 0, levelNum = 2; 
            string group = "group.def", tagGroupHierarchy = string.Empty,
                          groupNameToSearch = "Group Name";
            string onlyHistorianGroup = "$System";
            string path1 = Path.Combine(InTouchHelper.GetIntouchApplicationPath(), group);
            // lineNumber is 1-based, so using it as a 0-based index selects the line after the
            // group name, which holds the Level: entry.
            var structuredText = File.ReadLines(path1)
                                     .Select((text, index) => new
                                     {
                                         text,
                                         lineNumber = index + 1
                                     }).Where(x => x.text.Contains(groupNameToSearch));
            foreach (var item in structuredText)
            {
                string groupName = GetTagGroupName(item.text);
                tags.Add(groupName);
                string currentlevel = File.ReadLines(path1).ElementAt(item.lineNumber);
                int level = Int32.Parse(currentlevel.Trim().LastOrDefault().ToString());
                int CurrntLineNUmber = item.lineNumber;
                if (groupName == onlyHistorianGroup)
                {
                    tagGroupDictionary.Add(groupName, onlyHistorianGroup);
                }
                // Level-2 groups are the top of a path, so the list holds only this name and gives
                // "/Name". Level-1 groups other than $System get no entry.
                if (level == levelNum)
                {
                    string groupHierarchy = CreateGroupHierarchy(tags);
                    // Dictionary.Add throws if a group name repeats.
                    tagGroupDictionary.Add(groupName, groupHierarchy);
                }
                if (level > 2)
                {
                    // This call appends the ancestors to tags, and tags is cleared before the next
                    // group is read.
                    tagGroupHierarchy = CreateTagHierarchy(path1, CurrntLineNUmber, systemGroupLineNumber, level, tags);
                    tagGroupDictionary.Add(GetTagGroupName(item.text), tagGroupHierarchy);
                }
                tags.Clear();
            }
            return tagGroupDictionary;
        }
        #endregion
    }
}
