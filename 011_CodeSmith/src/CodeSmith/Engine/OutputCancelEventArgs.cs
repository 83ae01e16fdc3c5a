namespace CodeSmith.Engine
{
    /// <summary>
    /// When this event is raised, you are able to set the Cancel property to cancel the generation of the code in accordance to the <see cref="OutputRegisteredEventArgs"/> information.
    /// </summary>
    [System.Serializable]
    public class OutputCancelEventArgs : OutputRegisteredEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutputCancelEventArgs"/> class.
        /// </summary>
        public OutputCancelEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputCancelEventArgs"/> class.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        public OutputCancelEventArgs(string outputFile)
            : base(outputFile)
        {
            // Handlers set Cancel to true to skip this output; it starts false so an unhandled
            // event never cancels anything.
            Cancel = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputCancelEventArgs"/> class.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        public OutputCancelEventArgs(OutputFile outputFile)
            : base(outputFile)
        {
            // Same default as the string overload, so both entry points behave alike until a
            // handler opts to cancel.
            Cancel = false;
        }

        /// <summary>
        /// When true, the current rendering operation is aborted.
        /// </summary>
        /// <value>The cancel.</value>
        public bool Cancel { get; set; }
    }
}
