namespace CodeSmith.Engine {
    /// <summary>
    /// Event arguments for <see cref="Progress"/> change notifications.
    /// This class provides the current progress state after a change.
    /// </summary>
    [System.Serializable]
    public class ProgressEventArgs : System.EventArgs {
        /// <summary>
        /// These values are taken after a change has been applied, so handlers see the clamped
        /// range and value rather than what the caller requested.
        /// </summary>
        public ProgressEventArgs(int minimumValue, int maximumValue, int value) {
            MinimumValue = minimumValue;
            MaximumValue = maximumValue;
            Value = value;
        }

        /// <summary>
        /// Gets the new minimum progress value.
        /// </summary>
        public int MinimumValue { get; private set; }

        /// <summary>
        /// Gets the new maximum progress value.
        /// </summary>
        public int MaximumValue { get; private set; }

        /// <summary>
        /// Gets the new progress value.
        /// </summary>
        public int Value { get; private set; }
    }
}
