namespace ElleLix.Historian.InTouchTagImport.VersionMappers
{
	internal interface IVersionFieldMapper
	{
		/// <summary>
		/// Initialize the dictionary FieldMap
		/// </summary>
		void InitializeFieldMap(ImportProcessOptions processOptions);
	}
}
