using System;
using System.Collections.Generic;

namespace ElleLix.Historian.InTouchTagImport.VersionMappers
{
    /// <summary>
    /// Map all the fields for a given version of *.map file.
    /// </summary>
    class VersionMapper
    {
        /// <summary>
        /// Initializes the processingOptions based on the map version of the InTouch Tag Map that is being imported.
        /// </summary>
        /// <param name="processOptions"> Holds list of fields that map to the actual *.map file structure</param>
        internal static void InitializeFieldMappings(ImportProcessOptions processOptions)
        {
            //Based on the version of the map being imported, map fields.
            Dictionary<Int32, IVersionFieldMapper> versionMap = new Dictionary<int, IVersionFieldMapper>()
            {
                { 5, new VersionBelow9Mapper()},
                { 6, new VersionBelow9Mapper()},
                { 7, new VersionBelow9Mapper()},
                { 8, new VersionBelow9Mapper()},
                { 9, new Version9Mapper()}
            };
            //Call the initialize field map for the required selected  version
            versionMap[processOptions.InTouchVersion].InitializeFieldMap(processOptions);
        }
    }
}
