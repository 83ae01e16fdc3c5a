using System;

namespace CodeSmith.Engine
{
    /// <summary>
    /// The arguments sent when an <see cref="ICodeTemplateCompiler.OutputFileRegistered"/> event occurs.
    /// </summary>
    [Serializable]
    public class OutputRegisteredEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutputRegisteredEventArgs"/> class.
        /// </summary>
        public OutputRegisteredEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputRegisteredEventArgs"/> class.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        public OutputRegisteredEventArgs(string outputFile)
        {
            // Converted through OutputFile, so the stored path is absolute. A null or empty string
            // throws.
            OutputFile = new OutputFile(outputFile);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputRegisteredEventArgs"/> class.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        public OutputRegisteredEventArgs(OutputFile outputFile)
        {
            // Stored as given, without making its path absolute. The parameterless constructor
            // leaves OutputFile null.
            OutputFile = outputFile;
        }

        /// <summary>
        /// Gets or sets the output file.
        /// </summary>
        /// <value>The output file.</value>
        public OutputFile OutputFile { get; set; }
    }
}
