/*
 * Holds a generated file's absolute path, an optional absolute parent path, and a metadata
 * dictionary. Comparison, equality, hashing and ToString all use OutputFileName alone. Implicit
 * conversions let a plain path string stand in for an OutputFile and back.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CodeSmith.Engine
{
    [Serializable]
    public class OutputFile : IComparable<string>, IComparable<OutputFile>, IEquatable<string>, IEquatable<OutputFile>, IComparable
    {
        /// <summary>
        /// Leaves OutputFileName null and uses a case-sensitive Dictionary, whereas the other
        /// constructors match metadata keys ignoring case.
        /// </summary>
        public OutputFile()
        {
            Metadata = new Dictionary<string, object>();
        }

        public OutputFile(string outputFile)
        {
            // Path.GetFullPath resolves a relative name against the current directory, so two
            // relative spellings of one file end up with the same OutputFileName.
            OutputFileName = Path.GetFullPath(outputFile);
            Metadata = new SerializableDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public OutputFile(string outputFile, IDictionary<string, object> metadata)
        {
            OutputFileName = Path.GetFullPath(outputFile);
            Metadata = new SerializableDictionary<string, object>(metadata, StringComparer.OrdinalIgnoreCase);
        }

        public OutputFile(string outputFile, string dependentUpon) : this(outputFile)
        {
            DependentUpon = Path.GetFullPath(dependentUpon);
        }

        public OutputFile(string outputFile, string dependentUpon, IDictionary<string, object> metadata) : this(outputFile, metadata)
        {
            DependentUpon = Path.GetFullPath(dependentUpon);
        }

        public string OutputFileName { get; set; }
        public string DependentUpon { get; set; }
        public IDictionary<string, object> Metadata { get; private set; }

        public static implicit operator OutputFile(string outputFile)
        {
            var item = new OutputFile(outputFile);
            return item;
        }

        /// <summary>
        /// Reads OutputFileName without a check, so converting a null OutputFile throws.
        /// </summary>
        public static implicit operator string(OutputFile outputFile)
        {
            return outputFile.OutputFileName;
        }

        /// <summary>
        /// Dispatches on the runtime type: strings and OutputFile instances compare by path, while
        /// any other type, null included, throws ArgumentException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (obj is string)
                return ((IComparable<string>)this).CompareTo((string)obj);

            if (!(obj is OutputFile))
                throw new ArgumentException("Can not compare with the type of obj.");

            return ((IComparable<OutputFile>)this).CompareTo((OutputFile)obj);
        }

        public int CompareTo(string other)
        {
            // Culture-sensitive string ordering; a null argument yields 1.
            return OutputFileName.CompareTo(other);
        }

        public int CompareTo(OutputFile other)
        {
            if (other == null)
                return 1;
            return OutputFileName.CompareTo(other.OutputFileName);
        }

        public bool Equals(string other)
        {
            // Case-sensitive match on the stored full path, so a relative string never equals the
            // absolute name it would resolve to.
            return OutputFileName.Equals(other);
        }

        public bool Equals(OutputFile other)
        {
            if (other == null)
                return false;
            return OutputFileName.Equals(other.OutputFileName);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals because both use only OutputFileName; throws when that name
            // is null.
            return OutputFileName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is string)
                return ((IEquatable<string>)this).Equals((string)obj);
          
            if (obj is OutputFile)
                return ((IEquatable<OutputFile>)this).Equals((OutputFile)obj);
            // Any other type falls back to reference equality.
            return base.Equals(obj);
        }

        public override string ToString()
        {
            return OutputFileName;
        }
    }
}
