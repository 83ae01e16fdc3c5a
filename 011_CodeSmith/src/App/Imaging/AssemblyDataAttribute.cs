using System;
using System.Reflection;
using System.Security.Permissions;

namespace App.Imaging {
	/// <summary>
	/// Attaches a block of data to an assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false)]
	sealed class AssemblyDataAttribute : Attribute
	{
		private string data;

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyDataAttribute"/> class.
		/// </summary>
		/// <param name="data">The data to attach.</param>
		public AssemblyDataAttribute(string data)
		{
			// Stored exactly as given, including null. Only one instance is allowed per assembly.
			this.data = data;
		}

		/// <summary>
		/// Returns the attached data.
		/// </summary>
		public string Data
		{
			get
			{
				return this.data;
			}
		}
	}
}
