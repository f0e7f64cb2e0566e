namespace ElleLix.Historian.InTouchTagImport
{
    using System;

    /// <summary>
    /// Where one field of a tag record lies: its offset, length and type.
    /// </summary>
    public class FieldMap
    {
        public string Name { get; set; }

        public int StartIndex { get; set; }

        public int Length { get; set; }

        public TypeCode Type { get; set; }
    }
}
