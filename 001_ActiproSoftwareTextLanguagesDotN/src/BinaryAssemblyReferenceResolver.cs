namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Reflection;
	using System.Security;

	/// <summary>
	/// Utility class that attempts to resolve binary assembly references via a variety of techniques.
	/// </summary>
	[CLSCompliant(false)]
	internal class BinaryAssemblyReferenceResolver
	{
		#region Private Members

		/// <summary>
		/// These flags are static, so one SecurityException turns the feature off for every
		/// resolver in the process, for the rest of its life.
		/// </summary>
		private static bool isAssemblyResolveSupported = true;
		private static bool isAssemblyGetNameSupported = true;
		private BinaryAssembly assembly = null;
		/// <summary>
		/// Holds the requested full names of satellite resource assemblies, so a repeat request
		/// returns null at once without probing again.
		/// </summary>
		private HashSet<string> unresolvedReferences = new HashSet<string>(); 

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryAssemblyReferenceResolver"/> class.
		/// </summary>
		/// <param name="assembly">The <see cref="BinaryAssembly"/> for which references will be resolved.</param>
		/// <exception cref="ArgumentNullException">An argument is null.</exception>
		public BinaryAssemblyReferenceResolver(BinaryAssembly assembly)
			: base()
		{
			// Validate arguments
			if (assembly == null)
				throw new ArgumentNullException("assembly");

			this.assembly = assembly;
		}

		#endregion

		#region AttachToAssemblyResolveEvent

		/// <summary>
		/// Attaches to the event.
		/// </summary>
		private void AttachToAssemblyResolveEvent()
		{
			// Hooks the reflection-only resolve event, which is raised only for reflection-only
			// loads. Normal loads in the domain are not affected.
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += this.OnCurrentDomainAssemblyResolve;
		}

		#endregion

		#region DetachFromAssemblyResolveEvent

		/// <summary>
		/// Detaches from the event.
		/// </summary>
		private void DetachFromAssemblyResolveEvent()
		{
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= this.OnCurrentDomainAssemblyResolve;
		}

		#endregion

		#region OnCurrentDomainAssemblyResolve

		/// <summary>
		/// Called when an assembly reference cannot be found.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="ResolveEventArgs"/> that contains the event data.</param>
		/// <returns>
		/// An <see cref="Assembly"/> that is the resolved assembly.
		/// </returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs e)
		{
			try
			{
				// A null or empty request, or one already known to be unresolvable, returns null
				// straight away.
				if ((!String.IsNullOrEmpty(e.Name)) && (!this.unresolvedReferences.Contains(e.Name)))
				{
					// Grab just the name
					string name = e.Name;
					int index = name.IndexOf(',');
					if (index != -1)
						name = name.Substring(0, index);

					// Special handle missing *.resources references to avoid lots of probing
					//   This handles a lot of Microsoft* assemblies that don't include the
					//   same locales when shipped across different operating systems
					if (!name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
					{
						Assembly assembly = null;

						// First check the GAC
						assembly = LoadFromGac(e.Name);
						if (assembly != null)
							return assembly;

						// Next try the same directory as the current assembly
						try
						{
							if (!String.IsNullOrEmpty(this.assembly.Location))
							{
								string directoryName = Path.GetDirectoryName(this.assembly.Location);
								if (!String.IsNullOrEmpty(directoryName))
								{
									// Only "<name>.dll" is tried beside the assembly; a ".exe"
									// reference in that folder will not be found here.
									var location = Path.Combine(directoryName, name + ".dll");
									if (File.Exists(location))
										return Assembly.ReflectionOnlyLoadFrom(location);
								}
							}
						}
						catch (ArgumentException) { }
						catch (BadImageFormatException) { }
						catch (FileLoadException) { }
						catch (PathTooLongException) { }
						catch (SecurityException) { }

						// Last use probing
						var probedAssemblyName = ResolveViaProbing(e.Name);
						return Assembly.ReflectionOnlyLoadFrom(probedAssemblyName);
					}
					else
						unresolvedReferences.Add(e.Name);
				}
			}
			catch { }

			return null;
		}

		#endregion

		#region Attach

		/// <summary>
		/// Attaches the <see cref="BinaryAssemblyReferenceResolver"/> to any events needed to resolve assembly
		/// references.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void Attach()
		{
			// Once the event is known to be off limits, attaching is skipped entirely rather than
			// throwing again.
			if (!isAssemblyResolveSupported)
				return;

			try
			{
				this.AttachToAssemblyResolveEvent();
			}
			catch (SecurityException)
			{
				// No support for hooking the event
				isAssemblyResolveSupported = false;
			}
		}

		#endregion

		#region Detach

		/// <summary>
		/// Detaches the <see cref="BinaryAssemblyReferenceResolver"/> from any events needed to resolve assembly
		/// references.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void Detach()
		{
			// Detach must mirror Attach so the handler does not keep this resolver, and its
			// assembly, alive through the static AppDomain event.
			if (!isAssemblyResolveSupported)
				return;

			try
			{
				this.DetachFromAssemblyResolveEvent();
			}
			catch (SecurityException)
			{
				// No support for hooking the event
				isAssemblyResolveSupported = false;
			}
		}

		#endregion

		#region Static

		#region LoadFromAppDomain

		/// <summary>
		/// Attempts to load an assembly from the current <see cref="AppDomain"/>.
		/// </summary>
		/// <param name="assemblyName">The name of the assembly.</param>
		/// <returns>
		/// An <see cref="Assembly"/>, if the assembly was resolved; otherwise, <c>null</c>.
		/// </returns>
		public static Assembly LoadFromAppDomain(string assemblyName)
		{
			if (assemblyName == null)
				throw new ArgumentNullException("assemblyName");

			try
			{
				// A malformed display name throws ArgumentException here, which the catch below
				// turns into a null result.
				var assemblyNameAsAssemblyName = new AssemblyName(assemblyName);

				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				foreach (var appDomainAssembly in assemblies)
				{
					if (appDomainAssembly != null)
					{
						AssemblyName appDomainAssemblyName = null;
						if (isAssemblyGetNameSupported)
						{
							try
							{
								// Pretty important to use GetName() if one is available because it doesn't
								//   perform an extremely slow codebase comparison that can lead to massive
								//   slowdowns in our 32-bit test environments in Parallels for Mac running
								//   OS X El Capitan; XP+Office runs ~20x slower and WinXP runs ~30x
								//   slower than Win10 x64 + VS2015 on faster hardware
								appDomainAssemblyName = appDomainAssembly.GetName();
							}
							catch (SecurityException)
							{
								isAssemblyGetNameSupported = false;
							}
						}

						// Slower than GetName(), but at least can work in partially trusted scenarios
						//   http://msdn.microsoft.com/en-us/library/system.reflection.assembly.getname.aspx
						if (appDomainAssemblyName == null)
							appDomainAssemblyName = new AssemblyName(appDomainAssembly.FullName);

						// Compare names
						if (appDomainAssemblyName != null)
						{
							// The simple name comparison is ordinal and case-sensitive, while the
							// version, culture and token are each checked only when the request
							// gives them.
							if (assemblyNameAsAssemblyName.Name == appDomainAssemblyName.Name)
							{
								// Compare versions, if specified
								if ((assemblyNameAsAssemblyName.Version == null) || (assemblyNameAsAssemblyName.Version == appDomainAssemblyName.Version))
								{
									// Compare cultures, if specified
									if ((assemblyNameAsAssemblyName.CultureInfo == null) || (assemblyNameAsAssemblyName.CultureInfo.Equals(appDomainAssemblyName.CultureInfo)))
									{
										// Compare public key tokens
										byte[] desiredPublicKeyToken = assemblyNameAsAssemblyName.GetPublicKeyToken();
										byte[] currentPublicKeyToken = appDomainAssemblyName.GetPublicKeyToken();
										// No token in the request matches any assembly. A
										// requested token never matches an assembly without one,
										// or one whose token length differs.
										bool isMatch = (desiredPublicKeyToken == null);
										if ((!isMatch) && (currentPublicKeyToken != null) && (desiredPublicKeyToken.Length == currentPublicKeyToken.Length))
										{
											isMatch = true;
											for (int i = 0; i < desiredPublicKeyToken.Length; i++)
												isMatch &= (desiredPublicKeyToken[i] == currentPublicKeyToken[i]);
										}

										// Return if all conditions match
										if (isMatch)
											return appDomainAssembly;
									}
								}
							}
						}
					}
				}
			}
			catch (AppDomainUnloadedException) { }
			catch (ArgumentException) { }
			catch (SecurityException) { }

			// Not found
			return null;
		}

		#endregion

		#region LoadFromGac

		/// <summary>
		/// Attempts to load an assembly from the global assembly cache (GAC), if it is present.
		/// </summary>
		/// <param name="assemblyName">The name of the assembly.</param>
		/// <returns>
		/// An <see cref="Assembly"/>, if the assembly was resolved; otherwise, <c>null</c>.
		/// </returns>
		public static Assembly LoadFromGac(string assemblyName)
		{
			if (assemblyName == null)
				throw new ArgumentNullException("assemblyName");

			try
			{
				// ReflectionOnlyLoad resolves by display name, so it can succeed from the cache or
				// from the application's own probing; it is not limited to the GAC.
				return Assembly.ReflectionOnlyLoad(assemblyName);
			}
			catch (ArgumentException) { }
			catch (BadImageFormatException) { }
			catch (FileLoadException) { }
			catch (FileNotFoundException) { }

			// Not found
			return null;
		}

		#endregion

		#region ResolveViaProbing

		/// <summary>
		/// Attempts to locate an assembly via probing.
		/// </summary>
		/// <param name="assemblyName">The name of the assembly.</param>
		/// <returns>
		/// The path of the assembly, if the assembly was resolved; otherwise, <c>null</c>.
		/// </returns>
		public static string ResolveViaProbing(string assemblyName)
		{
			if (assemblyName == null)
				throw new ArgumentNullException("assemblyName");

			try
			{
				// The next most likely resolution approach if the app domain and GAC have no match is
				//   to probe for the assembly as part of OnReflectionOnlyAssemblyResolve for the specified name
				AppDomainSetup appDomainSetup = AppDomain.CurrentDomain.SetupInformation;
				// Probing is done only when the domain allows application base probing and has a
				// base directory set.
				if ((appDomainSetup != null) && (!appDomainSetup.DisallowApplicationBaseProbing) && (!String.IsNullOrEmpty(appDomainSetup.ApplicationBase)))
				{
					var assemblyNameAsAssemblyName = new AssemblyName(assemblyName);
					// PrivateBinPath is treated as one relative folder under ApplicationBase; a
					// multi-path, semicolon-separated value is not split.
					bool isPrivateBinPathProbeAvailable = (appDomainSetup.PrivateBinPathProbe == null) && (!String.IsNullOrEmpty(appDomainSetup.PrivateBinPath));
					// Paths are checked in array order, base folders before the private bin path.
					// For example, Foo in culture "de" tries base\de\Foo.dll, then
					// base\de\Foo\Foo.dll.
					var probedAssemblyPathArray = new string[(isPrivateBinPathProbeAvailable) ? 4 : 2];
					var name = (assemblyNameAsAssemblyName.CultureInfo != null) ? assemblyNameAsAssemblyName.CultureInfo.Name : null;
					if (!String.IsNullOrEmpty(name))
					{
						// Probe within application base
						probedAssemblyPathArray[0] = Path.Combine(
							Path.Combine(appDomainSetup.ApplicationBase, name),
							assemblyNameAsAssemblyName.Name + ".dll"
							);
						probedAssemblyPathArray[1] = Path.Combine(
							Path.Combine(
								Path.Combine(appDomainSetup.ApplicationBase, name),
								assemblyNameAsAssemblyName.Name
								),
							assemblyNameAsAssemblyName.Name + ".dll"
							);

						// Probe within application base and private bin path
						if (isPrivateBinPathProbeAvailable)
						{
							probedAssemblyPathArray[2] = Path.Combine(
								Path.Combine(
									Path.Combine(appDomainSetup.ApplicationBase, appDomainSetup.PrivateBinPath),
									name
									),
								assemblyNameAsAssemblyName.Name + ".dll"
								);
							probedAssemblyPathArray[3] = Path.Combine(
								Path.Combine(
									Path.Combine(
										Path.Combine(appDomainSetup.ApplicationBase, appDomainSetup.PrivateBinPath),
										name
										),
									assemblyNameAsAssemblyName.Name
									),
								assemblyNameAsAssemblyName.Name + ".dll"
							 );
						}
					}
					else
					{
						// Probe within application base
						probedAssemblyPathArray[0] = Path.Combine(
							appDomainSetup.ApplicationBase,
							assemblyNameAsAssemblyName.Name + ".dll"
							);
						probedAssemblyPathArray[1] = Path.Combine(
							Path.Combine(appDomainSetup.ApplicationBase, assemblyNameAsAssemblyName.Name),
							assemblyNameAsAssemblyName.Name + ".dll"
							);

						// Probe within application base and private bin path
						if (isPrivateBinPathProbeAvailable)
						{
							probedAssemblyPathArray[2] = Path.Combine(
								Path.Combine(appDomainSetup.ApplicationBase, appDomainSetup.PrivateBinPath),
								assemblyNameAsAssemblyName.Name + ".dll"
								);
							probedAssemblyPathArray[3] = Path.Combine(
								Path.Combine(
									Path.Combine(appDomainSetup.ApplicationBase, appDomainSetup.PrivateBinPath),
									assemblyNameAsAssemblyName.Name
									),
								assemblyNameAsAssemblyName.Name + ".dll"
								);
						}
					}

					// Return if exists
					foreach (var probedAssemblyPath in probedAssemblyPathArray)
					{
						// File.Exists returns false for the unused null slots, so they are skipped
						// without error.
						if (File.Exists(probedAssemblyPath))
							return probedAssemblyPath;
					}
				}
			}
			catch (AppDomainUnloadedException) { }
			catch (ArgumentException) { }
			catch (BadImageFormatException) { }
			catch (FileLoadException) { }
			catch (PathTooLongException) { }
			catch (SecurityException) { }

			// Not resolved
			return null;
		}

		#endregion

		#endregion

	}

}
