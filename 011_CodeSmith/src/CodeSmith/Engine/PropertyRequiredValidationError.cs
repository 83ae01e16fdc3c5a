namespace CodeSmith.Engine
{
    /// <summary>
    /// A required template property without a value, with the template it belongs to. For a
    /// sub-template, SourceFilePath is the root template that renders it, so the error can be shown
    /// there.
    /// </summary>
    [System.Serializable]
    public class PropertyRequiredValidationError : ValidationError
    {
        public PropertyRequiredValidationError(string message, string propertyName)
            : base(message, propertyName)
        {
        }

        public string FilePath { get; set; }

        public string SourceFilePath { get; set; }

        public bool IsSubTemplate { get; set; }

        /// <summary>1-based; 0 when the position in the file is not known.</summary>
        public int Line { get; set; }

        public int Column { get; set; }
    }
}
