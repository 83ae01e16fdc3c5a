using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Creates a long lived App Domain
	/// </summary>
	public class CodeSmithDomainFactory : IDisposable
	{
		#region FieldsFields

		/// <summary>
		/// Created on first access to CodeSmithDomain and set back to null after unloading, so a
		/// later access builds a fresh domain.
		/// </summary>
		private AppDomain _codeSmithDomain;
		private readonly string _friendlyName = "CodeSmithDomain";

		#endregion FieldsFields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeSmithDomainFactory"/> class.
		/// </summary>
		public CodeSmithDomainFactory()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeSmithDomainFactory"/> class.
		/// </summary>
		/// <param name="friendlyName">Name of the friendly.</param>
		public CodeSmithDomainFactory(string friendlyName)
		{
			// This name becomes both the domain's friendly name and its ApplicationName.
			_friendlyName = friendlyName;
		}

		#endregion Constructors

		#region Destructor

		/// <summary>
		/// Finalizes an instance of the <see cref="CodeSmithDomainFactory"/> class.
		/// </summary>
		~CodeSmithDomainFactory()
		{
			// UnloadDomain logs and swallows every exception, so nothing escapes the finalizer
			// thread.
			UnloadDomain();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the code smith domain.
		/// </summary>
		/// <value>The code smith domain.</value>
		public AppDomain CodeSmithDomain
		{
			get
			{
                if (_codeSmithDomain == null)
				{
					_codeSmithDomain = CreateDomain(_friendlyName);
				}

				return _codeSmithDomain;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Create an instance of the specified type T in this domain
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns>T.</returns>
		public T CreateInstance<T>() where T : MarshalByRefObject
		{
			// The new domain loads T's assembly by full name, so it must be found under the
			// domain's ApplicationBase or private bin paths.
			var assembly = Assembly.GetAssembly(typeof(T));
			Logger.Log.Debug("CodeSmithDomainFactory.CreateInstance<T>(): Start of CreateInstanceAndUnwrap.");
			Logger.Log.Debug(string.Format("CreateInstanceAndUnwrap: typeof(T).Assembly.FullName = {0}", assembly.FullName));
			Logger.Log.Debug(string.Format("CreateInstanceAndUnwrap: typeof(T).Assembly.Location = {0}", assembly.Location));

			// T derives from MarshalByRefObject, so this returns a proxy and its calls run inside
			// the separate domain.
			var value = (T) CodeSmithDomain.CreateInstanceAndUnwrap(assembly.FullName, typeof(T).FullName);

			Logger.Log.Debug("CodeSmithDomainFactory.CreateInstance<T>(): End of CreateInstanceAndUnwrap.");

			return value;
		}

		/// <summary>
		/// Create an instance of the specified type T in this domain with the specified args
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="args">The args.</param>
		/// <returns>T.</returns>
		public T CreateInstance<T>(params object[] args) where T : MarshalByRefObject
		{
			var assembly = Assembly.GetAssembly(typeof(T));
			Logger.Log.Debug("CodeSmithDomainFactory.CreateInstance<T>(params object[] args): Start of CreateInstanceAndUnwrap.");
			Logger.Log.Debug(string.Format("CreateInstanceAndUnwrap: typeof(T).Assembly.FullName = {0}", assembly.FullName));

			// Only public instance constructors are matched against args, and each argument must
			// be serializable or MarshalByRefObject to cross the domain boundary.
			var value = (T)CodeSmithDomain.CreateInstanceAndUnwrap(assembly.FullName, typeof(T).FullName, false, BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, (Binder)null, args, (CultureInfo)null, (object[])null, (Evidence)null);
			Logger.Log.Debug("CodeSmithDomainFactory.CreateInstance<T>(params object[] args): End of CreateInstanceAndUnwrap.");

			return value;
		}

		#region Domain

		private AppDomain CreateDomain(string friendlyName)
		{
			Logger.Log.Debug("CodeSmithDomainFactory.CreateDomain(string friendlyName): Start.");

			var applicationDirectory = Configuration.Instance.ApplicationDirectory;

			Logger.Log.Debug("CodeSmithDomainFactory.CreateDomain(string friendlyName): StartAppDomainResolving.");


			// PrivateBinPath is semicolon separated and relative to ApplicationBase, so bin,
			// AddIns and SchemaProviders under the application directory are also probed.
			Logger.Log.Debug("CodeSmithDomainFactory.CreateDomain(string friendlyName): AppDomainSetup.");
			// Create and Setup AppDomain
			var domainSetup = new AppDomainSetup
				{
					ApplicationBase = applicationDirectory,
					PrivateBinPath = "bin;AddIns;SchemaProviders",
					ApplicationName = friendlyName,
				};

			
			Logger.Log.Debug("CodeSmithDomainFactory.CreateDomain(string friendlyName): Creating new AppDomain.");
			// Null evidence with an unrestricted grant set makes every assembly in this domain
			// fully trusted.
			var domain = AppDomain.CreateDomain(friendlyName, null, domainSetup, new PermissionSet(PermissionState.Unrestricted));

			Logger.Log.Debug("CodeSmithDomainFactory.CreateDomain(string friendlyName): Created new AppDomain.");

			Logger.Log.Debug("CodeSmithDomainFactory.CreateDomain(string friendlyName): End.");
			return domain;
		}

		private void UnloadDomain()
		{
			try
			{
				// A domain that is already being torn down is not unloaded a second time.
				if (_codeSmithDomain != null && !_codeSmithDomain.IsFinalizingForUnload())
				{
					Logger.Log.Debug("CodeSmithDomainFactoryUnloadDomain(): Unloading CodeSmith AppDomain.");
					AppDomain.Unload(_codeSmithDomain);
					Logger.Log.Debug("CodeSmithDomainFactoryUnloadDomain(): Unloaded CodeSmith AppDomain.");
				}
			}
			catch (Exception ex)
			{
				Logger.Log.Debug("CodeSmithDomainFactoryUnloadDomain(): An error occurred while unloading the CodeSmith AppDomain. Exception: " + ex);
			}
			finally
			{
				// Cleared even when unloading fails, so a half-unloaded domain is never handed out
				// again.
				_codeSmithDomain = null;
			}
		}

		#endregion Domain

		#region IDisposable Members

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="CodeSmithDomainFactory"/> is reclaimed by garbage collection.
		/// </summary>
		public void Dispose()
		{
			// Repeated calls do nothing once the field is null, but a later CodeSmithDomain access
			// creates a new domain.
			UnloadDomain();
		}

		#endregion IDisposable Members

		#region NeedCodeSmithDomain

		/// <summary>
		/// Determines whether to run in a separate app domain.
		/// </summary>
		/// <returns><c>true</c> if a separate app domain to run, <c>false</c> otherwise.</returns>
		public static bool NeedCodeSmithDomain()
		{
			var currentProcess = Process.GetCurrentProcess();
			if (currentProcess.MainModule != null)
			{
				string appName = currentProcess.MainModule.ModuleName;
				Logger.Log.Debug(string.Format("NeedCodeSmithDomain() ApplicationName: {0}", appName));
				// The tool executables, including their vshost debugging hosts, never get a
				// separate domain; the names are compared in lower case.
				switch (appName.ToLowerInvariant())
				{
					case "codesmith.exe":
					case "codesmith.vshost.exe":
					case "codesmithstudio.exe":
					case "codesmithstudio.vshost.exe":
					case "cs.exe":
					case "cs.vshost.exe":
					case "csconfig.exe":
					case "csconfig.vshost.exe":
					case "csxsd.exe":
					case "csxsd.vshost.exe":
						return false;
					default:
						break;
				}
			}

			string appDir = Configuration.Instance.ApplicationDirectory;
			string baseDir = AppDomain.CurrentDomain.BaseDirectory;
			Logger.Log.Debug(string.Format("NeedCodeSmithDomain() BaseDirectory: {0}", baseDir));
			// Need to load CodeSmith Core in another appdomain only if the AppDomain.CurrentDomain.BaseDirectory is different from CodeSmith Core directory.
			bool needDomain = !appDir.Equals(baseDir, StringComparison.OrdinalIgnoreCase);
			return needDomain;
		}

		#endregion NeedCodeSmithDomain

		#endregion Methods
	}
}
