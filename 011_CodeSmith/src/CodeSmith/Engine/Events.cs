#region

using System;

#endregion

namespace CodeSmith.Engine
{
    /// <summary>
    /// The arguments sent when an <see cref="ICodeTemplateCompiler.GenerateStart"/> event occurs.
    /// </summary>
    [Serializable]
    public class GenerateStartEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateStartEventArgs"/> class.
        /// </summary>
        public GenerateStartEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateStartEventArgs"/> class.
        /// </summary>
        /// <param name="projectFile">The project file.</param>
        public GenerateStartEventArgs(string projectFile)
        {
            // Stored as given; unlike output file names, the project path is not made absolute.
            ProjectFile = projectFile;
        }

        /// <summary>
        /// Gets or sets the project file that is currently being generated.
        /// </summary>
        /// <value>The project file.</value>
        public string ProjectFile { get; set; }
    }

    /// <summary>
    /// The arguments sent when an <see cref="ICodeTemplateCompiler.GenerateEnd"/> event occurs.
    /// </summary>
    [Serializable]
    public class GenerateEndEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateEndEventArgs"/> class.
        /// </summary>
        public GenerateEndEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateEndEventArgs"/> class.
        /// </summary>
        /// <param name="projectFile">The project file.</param>
        public GenerateEndEventArgs(string projectFile)
        {
            ProjectFile = projectFile;
        }

        /// <summary>
        /// Gets or sets the project file that was last generated.
        /// </summary>
        /// <value>The project file.</value>
        public string ProjectFile { get; set; }
    }

    /// <summary>
    /// The arguments sent when an <see cref="ICodeTemplateCompiler.OutputFileRegistering"/> event occurs.
    /// </summary>
    [Serializable]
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
            // Generation starts uncancelled; a handler sets Cancel to true to skip this output
            // file. The base constructor makes the path absolute.
            Cancel = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputCancelEventArgs"/> class.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        public OutputCancelEventArgs(OutputFile outputFile)
            : base(outputFile)
        {
            // The given OutputFile is kept as is, with no path change.
            Cancel = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to cancel the code generation for the output file.
        /// </summary>
        /// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// The arguments sent when an <see cref="ICodeTemplateCompiler.ItemRegistered"/> event occurs.
    /// </summary>
    [Serializable]
    public class ItemRegisteredEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemRegisteredEventArgs"/> class.
        /// </summary>
        public ItemRegisteredEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemRegisteredEventArgs"/> class.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        public ItemRegisteredEventArgs(string itemName)
        {
            ItemName = itemName;
        }

        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        /// <value>The name of the item.</value>
        public string ItemName { get; set; }
    }

    /// <summary>
    /// The arguments sent when a <see cref="Progress.OnProgress"/> event occurs.
    /// </summary>
    [Serializable]
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor checks nothing. Progress always passes a snapshot with a minimum of zero
        /// or more and MinimumValue &lt;= Value &lt;= MaximumValue. The setters are private, so the
        /// values cannot change after the event is raised.
        /// </summary>
        public ProgressEventArgs(int minimumValue, int maximumValue, int value)
        {
            MinimumValue = minimumValue;
            MaximumValue = maximumValue;

            Value = value;
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        public int MinimumValue { get; private set; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        public int MaximumValue { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public int Value { get; private set; }
    }

    /// <summary>
    /// The arguments sent when a <see cref="Progress.OnStatusChanged"/> event occurs.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves Status null, and because the setter is private it stays null.
        /// </summary>
        public StatusChangedEventArgs() {}

        /// <summary>
        /// The status is fixed once the arguments are constructed.
        /// </summary>
        public StatusChangedEventArgs(string status)
        {
            Status = status;
        }

        /// <summary>
        /// Gets the status message.
        /// </summary>
        /// <value>The status message.</value>
        public string Status { get; private set; }
    }
}
