namespace CodeSmith.Engine
{
    /// <summary>
    /// Raised when progress changes.
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
