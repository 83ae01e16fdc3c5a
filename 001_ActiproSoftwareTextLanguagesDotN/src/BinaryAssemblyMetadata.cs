namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Security;

	/// <summary>
	/// Represents the contextual metadata for a binary assembly.
	/// </summary>
	internal class BinaryAssemblyMetadata : ActiproSoftware.Text.Languages.DotNet.Reflection.IBinaryAssemblyMetadata
	{

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryAssemblyMetadata"/> class.
		/// </summary>
		public BinaryAssemblyMetadata()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryAssemblyMetadata"/> class.
		/// </summary>
		/// <param name="location">The location of the assembly.</param>
		public BinaryAssemblyMetadata(string location)
			: base()
		{
			this.Location = location;

			// A missing file or a null location leaves LastModifiedDateTime and Size null, so
			// callers must treat null as "unknown" rather than zero.
			if ((location != null) && (File.Exists(location)))
			{
				try
				{
					// Any access or path error is swallowed; the instance still carries its
					// Location, with the other two values left null.
					FileInfo fileInfo = new FileInfo(location);
					// Stored as UTC so comparisons do not shift with the local time zone or
					// daylight saving changes.
					this.LastModifiedDateTime = fileInfo.LastWriteTime.ToUniversalTime();
					this.Size = fileInfo.Length;
				}
				catch (ArgumentException) { }
				catch (NotSupportedException) { }
				catch (PathTooLongException) { }
				catch (SecurityException) { }
				catch (UnauthorizedAccessException) { }
			}
		}

		#endregion

		#region LastModifiedDateTime

		private DateTime? lastModifiedDateTime;

		/// <summary>
		/// Gets or sets the last date and time the assembly was modified.
		/// </summary>
		/// <value>The last modified date and time of the assembly.</value>
		public DateTime? LastModifiedDateTime 
		{
			get { return this.lastModifiedDateTime; }
			set { this.lastModifiedDateTime = value; }
		}

		#endregion

		#region Location

		private string location;

		/// <summary>
		/// Gets or sets the location of the binary assembly from which the entity was obtained.
		/// </summary>
		/// <value>The file location of the assembly from which the entity was obtained.</value>
		public string Location
		{
			get { return this.location; }
			set { this.location = value; }
		}

		#endregion

		#region Size

		private long? size;

		/// <summary>
		/// Gets or sets the assembly's size in bytes.
		/// </summary>
		/// <value>The size in bytes of the assembly.</value>
		public long? Size 
		{
			get { return this.size; }
			set { this.size = value; }
		}

		#endregion

	}

}
