/*
 * Flags enum of timestamp formats; its powers of two let several formats combine.
 */
using System;

namespace Ionic.Zip
{
    [Flags]
    internal enum ZipEntryTimestamp
    {
        None     = 0,
        DOS      = 1,
        Windows  = 2,
        Unix     = 4,
        InfoZip1 = 8,
    }
}
