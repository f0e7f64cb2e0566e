namespace ElleLix.Historian.InTouchTagImport
{
	/// <summary>
	/// Codes fall in ranges: 0 success, below 100 generic errors, 101–105 import errors, 201–204
	/// tag info errors. 103 is unused.
	/// </summary>
	internal static class ErrorCodes
	{
		// Non-Errors
		internal const int Success = 0;           // Success

		// Generic Errors
		internal const int InvalidArgument = 28;  // Error with the argument to the program
		internal const int UnknownException = 85;

		// Import Errors
		internal const int EmptyConfiguration = 101; // Empty configuration
		internal const int ImportTagsFailed = 102;   // Tag import failed
		internal const int IntouchPathNotFound = 104;  // Path to intouch is invalid
		internal const int DirectoryAccessDenied = 105; // Directory can't be accessed

		// Tag Info Errors
		internal const int FailedToReadTagNameFile = 201;
		internal const int DdeConfigFileNotFound = 202;   // DDEConfig file not found
		internal const int VersionFileNotFound = 203;     // VersionInfo file not found
		internal const int TagNameFileNotFound = 204;     // TagName file not found
	}
}
