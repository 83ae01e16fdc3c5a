/*
 * Declares zip enums for the compression method, the encryption algorithm, error-handling choices
 * and where an entry's data comes from.
 */
namespace Ionic.Zip
{
    internal enum CompressionMethod
    {
        None = 0,
        /// <summary>
        /// The values match the zip format's method codes: 0 means stored and 8 means deflated.
        /// </summary>
        Deflate = 8,
    }

}

namespace Ionic.Zip
{
    internal enum EncryptionAlgorithm
    {
        None = 0,
        PkzipWeak = 1,
        WinZipAes128 = 2,
        WinZipAes256 = 3,
        Unsupported = 4
    }


    internal enum ZipErrorAction
    {
        Throw,
        Skip,
        Retry,
        InvokeErrorEvent,
    }

    internal enum ZipEntrySource
    {
        None,
        FileSystem,
        Stream,
        ZipFile,
        WriteDelegate,
        JitStream,
        ZipOutputStream,
    }
}
