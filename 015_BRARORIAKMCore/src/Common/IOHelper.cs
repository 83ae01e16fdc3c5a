/*
 * Creates a directory after rejecting a null or empty path; Directory.CreateDirectory also creates
 * any missing parent folders and succeeds if the folder already exists.
 */
using System;
using System.IO;
using System.Security.AccessControl;

namespace BRARORIA.KM.Core.Common
{
    public class IOHelper
    {
        /// <summary>
        /// Create directory.
        /// </summary>
        /// <param name="path"></param>
        public static void CreateDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            DirectorySecurity securitySettings = new DirectorySecurity();

            DirectoryInfo directoryInfo = Directory.CreateDirectory(path);
        }
    }
}
