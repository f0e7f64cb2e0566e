namespace ElleLix.Historian.InTouchTagImport
{
    using System;
    using ElleLix.Diagnostics;

    /// <summary>
    /// Starts the import with the command line; the exit code is its result.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                return new ConsoleImportManager().ProcessImport(args);
            }
            catch (TagImportProcessorException ex)
            {
                Logger.LogError(ex.Message);
                return ex.ErrorCode;
            }
            catch (ArgumentException ex)
            {
                Logger.LogError(ex.Message);
                return ErrorCodes.InvalidArgument;
            }
        }
    }
}
