// Stand-in for the syntax-editor framework's FileBasedAssemblyRepository (the framework can't be
// had here): keeps the cache path, and reads the assembly at a path through the subclass's Create.
// It writes no cache files.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation {
	using System;
	using System.IO;
	using System.Reflection;

	/// <summary>
	/// A repository that reads assemblies from files.
	/// </summary>
	public abstract class FileBasedAssemblyRepository {

		/// <summary>
		/// Initializes a new instance of the <see cref="FileBasedAssemblyRepository"/> class.
		/// </summary>
		/// <param name="cachePath">The path at which cache files are to be stored.</param>
		protected FileBasedAssemblyRepository(string cachePath) {
			this.CachePath = cachePath;
		}

		/// <summary>Gets the path at which cache files are to be stored.</summary>
		public string CachePath { get; private set; }

		/// <summary>
		/// Creates the assembly read from a file.
		/// </summary>
		/// <param name="assembly">The loaded <see cref="Assembly"/>; this repository loads none and passes <c>null</c>.</param>
		/// <param name="assemblyName">The assembly's name; <c>null</c> to take it from the file.</param>
		/// <param name="metadata">The file's location, date and size.</param>
		protected abstract IBinaryAssembly Create(Assembly assembly, IAssemblyName assemblyName, IBinaryAssemblyMetadata metadata);

		/// <summary>
		/// Reads the assembly file at the path given.
		/// </summary>
		/// <param name="path">The path of the assembly file.</param>
		/// <exception cref="FileNotFoundException">There is no file at <paramref name="path"/>.</exception>
		public IBinaryAssembly LoadFrom(string path) {
			if (path == null)
				throw new ArgumentNullException("path");
			var file = new FileInfo(path);
			if (!file.Exists)
				throw new FileNotFoundException("No assembly file at " + path + ".", path);
			return this.Create(null, null, new FileMetadata(file));
		}

		private sealed class FileMetadata : IBinaryAssemblyMetadata {
			public FileMetadata(FileInfo file) {
				this.Location = file.FullName;
				this.LastModifiedDateTime = file.LastWriteTimeUtc;
				this.Size = file.Length;
			}

			public DateTime? LastModifiedDateTime { get; private set; }
			public string Location { get; private set; }
			public long? Size { get; private set; }
		}
	}
}
