/*
 * Enum naming three file times: atime, mtime and ctime.
 */
namespace Ionic
{
    internal enum WhichTime { atime, mtime, ctime };
}
