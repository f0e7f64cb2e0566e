using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace ElleLix.Historian.InTouchTagImport.TransformXls
{
    /// <summary>
    /// The workbook and the value kinds of the spreadsheet reader.
    /// </summary>
    public static partial class IDASXlsConfigurationReader
    {
        /// <summary>Tag types written to the configuration (the tagType attribute).</summary>
        internal enum enumTagType
        {
            Analog = 1,
            Discrete = 2,
            Enumerated = 3
        }

        /// <summary>Raw value types of analog tags, numbered as Constants.RawType.</summary>
        internal enum enumRawType
        {
            Float = 1,
            Integer = 2
        }

        /// <summary>Deadband kinds of the DeadbandType column.</summary>
        internal enum DeadbandType
        {
            None = 0,
            Value = 1,
            Rate = 2
        }

        /// <summary>Off and on of the switch columns.</summary>
        internal enum SwitchType
        {
            Off = 0,
            On = 1
        }

        /// <summary>
        /// Opens the workbook (.xlsx, or the binary .xls format otherwise) and gives its first sheet.
        /// </summary>
        private static ISheet GetFirstSheet(string spreadSheetPath)
        {
            using (var stream = File.OpenRead(spreadSheetPath))
            {
                IWorkbook workbook = ".xlsx".Equals(Path.GetExtension(spreadSheetPath), StringComparison.OrdinalIgnoreCase)
                    ? (IWorkbook)new XSSFWorkbook(stream)
                    : new HSSFWorkbook(stream);
                return workbook.GetSheetAt(0);
            }
        }
    }
}
