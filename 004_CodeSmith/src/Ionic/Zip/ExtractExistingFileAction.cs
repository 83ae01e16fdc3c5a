/*
 * Choices for extracting onto an existing file; Throw is the zero default.
 */
namespace Ionic.Zip
{
    internal enum ExtractExistingFileAction
    {
        Throw,
        OverwriteSilently,
        DoNotOverwrite,
        InvokeExtractProgressEvent
    }
}
