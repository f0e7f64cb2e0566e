namespace ElleLix.Historian.InTouchTagImport
{
    using System;

    /// <summary>
    /// An import failure with the code the program ends with.
    /// </summary>
    [Serializable]
    public class TagImportProcessorException : Exception
    {
        /// <summary>
        /// An import failure without a code of its own ends with the code of a failed tag import.
        /// </summary>
        public TagImportProcessorException(string message)
            : this(message, ErrorCodes.ImportTagsFailed)
        {
        }

        public TagImportProcessorException(string message, int errorCode)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public TagImportProcessorException(string message, Exception innerException, int errorCode)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
