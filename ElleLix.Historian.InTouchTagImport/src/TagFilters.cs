namespace ElleLix.Historian.InTouchTagImport
{
    /// <summary>
    /// The tag categories chosen with -C; each Logged flag keeps only the logged tags of its category.
    /// </summary>
    public class TagFilters
    {
        public bool AllTags { get; set; }

        public bool AllTagsLogged { get; set; }

        public bool PlantIOTags { get; set; }

        public bool PlantIOTagsLogged { get; set; }

        public bool SystemTags { get; set; }

        public bool MemoryTags { get; set; }

        public bool MemoryTagsLogged { get; set; }
    }
}
