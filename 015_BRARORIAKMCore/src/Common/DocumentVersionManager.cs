/*
 * Tracks a two-part version as a major and a minor number, plus the text they were read from or
 * last written as. Either constructor sets all three values. Each increment or decrement method
 * changes one number, rebuilds the text as "major.minor" and returns it, so the text mirrors the
 * numbers only after one of those calls. No bounds are checked, so decrementing 0 gives -1.
 */
using System;

namespace BRARORIA.KM.Core.Common
{
    public class DocumentVersionManager
    {
        #region 属性

        /// <summary>
        /// Starts at 1, and sub starts at 0, matching the "1.0" default text, which a null or empty
        /// version string leaves in place.
        /// </summary>
        private int main = 1;
        public int MainVersion
        {
            get
            {
                return this.main;
            }
        }

        private int sub = 0;
        public int SubVersion
        {
            get
            {
                return this.sub;
            }
        }

        private string originalVersion = "1.0";
        public string OriginalVersion
        {
            get
            {
                return this.originalVersion;
            }
        }

        #endregion

        #region 构造方法

        public DocumentVersionManager(string version)
        {
            if (!string.IsNullOrEmpty(version))
            {
                // Only the first two dot-separated parts are read, so "2.3.4" gives 2 and 3 while
                // the text keeps "2.3.4". A part that fails to parse writes 0 into its field, so
                // "x.5" gives 0 and 5.
                string[] r = version.Split('.');
                int.TryParse(r[0], out this.main);
                if (r.Length > 1)
                    int.TryParse(r[1], out this.sub);
                this.originalVersion = version;
            }
        }

        public DocumentVersionManager(int mainVersion, int subVersion)
        {
            this.main = mainVersion;
            this.sub = subVersion;
            this.originalVersion = string.Format("{0}.{1}", mainVersion, subVersion);
        }

        #endregion

        #region 方法

        public string IncrementalMainVersion()
        {
            this.main++;
            this.originalVersion = string.Format("{0}.{1}", this.main, this.sub);
            return this.originalVersion;
        }

        public string DecrementalMainVersion()
        {
            this.main--;
            this.originalVersion = string.Format("{0}.{1}", this.main, this.sub);
            return this.originalVersion;
        }

        public string IncrementalSubVersion()
        {
            this.sub++;
            this.originalVersion = string.Format("{0}.{1}", this.main, this.sub);
            return this.originalVersion;
        }

        public string DecrementalSubVersion()
        {
            this.sub--;
            this.originalVersion = string.Format("{0}.{1}", this.main, this.sub);
            return this.originalVersion;
        }

        #endregion
    }
}
