using Ionic.Zip;
using Ionic.Zlib;
using System.IO;

namespace Ionic.Zip
{
    internal delegate System.IO.Stream OpenDelegate(string entryName);
    internal delegate void CloseDelegate(string entryName, System.IO.Stream stream);
    internal delegate void WriteDelegate(string entryName, System.IO.Stream stream);
    internal delegate Ionic.Zlib.CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);
    /// <summary>
    /// Default and Never share zero, so they compare equal and ToString may print either name.
    /// AsNecessary is 1 and Always is 2, so numeric order differs from declaration order.
    /// </summary>
    internal enum Zip64Option
    {
        /// <summary>
        /// Default value; Zip64 extensions are not used when saving a zip archive.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Synonym for Zip64Option.Default.  Indicates that the library should not
        /// use Zip64 extensions when writing the zip archive.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Indicates the library should always use Zip64 extensions when writing
        /// the zip archive, even if not required.
        /// </summary>
        Always = 2,

        /// <summary>
        /// Indicates the library should use Zip64 extensions when necessary when
        /// writing the zip archive.
        /// </summary>
        AsNecessary = 1
    }
}
