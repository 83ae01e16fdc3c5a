/*
 * Holds one compiled template and one live instance of it for a single template file, and exposes
 * compile, generate and property-set operations as tasks. Compiling goes through InternalCompile
 * under a lock. It snapshots the current instance's property values, recompiles through the
 * engine, creates a fresh instance and restores the values, so user settings survive
 * recompilation. Generate compiles under the same lock, then validates and renders, forwarding the
 * template's progress and status events as the session's own while rendering. Property operations
 * act on the current instance and do nothing until a compile has produced one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using CodeSmith.Engine.ComponentModel;
using CodeSmith.Engine.Schema;

namespace CodeSmith.Engine.Remoting
{
	public class TemplateSession : ObservableBase, ITemplateSession, IDisposable
	{
		private static readonly Lazy<Regex> _versionRegex = new Lazy<Regex>(() => new Regex(@"'(?<assembly>.*?), Version=(?<ver>[0-9\.]{3,15})", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.Multiline));
		private CodeTemplate _template;

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="templatePath"></param>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="templatePath"/> is <see langword="null"/>.</exception>
		public TemplateSession(string templatePath) : this(templatePath, false)
		{
		}

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="templatePath"></param>
		/// <param name="usePropertyCache"></param>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="templatePath"/> is <see langword="null"/>.</exception>
		public TemplateSession(string templatePath, bool usePropertyCache)
		{
			// Empty strings are also rejected, with ArgumentNullException.
			if (string.IsNullOrEmpty(templatePath))
				throw new ArgumentNullException(nameof(templatePath));

			// The path is normalized to a full path, and BasePath and FileName are split from it.
			// The engine host is rooted at BasePath, so Engine.Compile can be called with FileName
			// alone.
			TemplatePath = Path.GetFullPath(templatePath);
			BasePath = Path.GetDirectoryName(TemplatePath);
			FileName = Path.GetFileName(TemplatePath);
			UsePropertySetCache = usePropertyCache;

			var engineHost = new DefaultEngineHost(BasePath);
			Engine = new TemplateEngine(engineHost);
		}

		#region ITemplateSession Members

		/// <summary>
		/// Gets the template.
		/// </summary>
		/// <value>The template.</value>
		public CodeTemplate Template
		{
			get { return _template; }
			set
			{
				// Compares by reference, so assigning the same instance again raises no
				// PropertyChanged.
				if (_template == value) return;

				_template = value;

				RaisePropertyChanged("Template");
			}
		}

		/// <summary>
		/// Returns true before the first compile or when no instance exists. Otherwise it defers to
		/// the compile result's dependency check.
		/// </summary>
		public virtual bool ShouldCompile()
		{
			// if the template has not been compiled return true
			if (LastCompileResult == null || Template == null)
				return true;

			// if the file modified date has changed return true
			return LastCompileResult.HaveDependenciesBeenModified();
		}

		/// <summary>
		/// Gets the last compiled results.
		/// </summary>
		/// <value>The last compiled results.</value>
		public CompileTemplateResult LastCompileResult { get; private set; }

		/// <summary>
		/// Gets the template path.
		/// </summary>
		/// <value>The template path.</value>
		public string TemplatePath { get; private set; }

		/// <summary>
		/// Gets the base path.
		/// </summary>
		/// <value>The base path.</value>
		public string BasePath { get; private set; }

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName { get; private set; }

		/// <summary>
		/// Gets if we should use property set caching.
		/// </summary>
		/// <value>
		///   <c>true</c> if [use property set cache]; otherwise, <c>false</c>.
		/// </value>
		public bool UsePropertySetCache { get; private set; }

		/// <summary>
		/// Gets the engine.
		/// </summary>
		/// <value>The engine.</value>
		public TemplateEngine Engine { get; private set; }

		private readonly object _compileLock = new Object();

		/// <summary>
		/// Runs InternalCompile on a worker thread and returns whatever LastCompileResult holds
		/// afterwards, including a failed result.
		/// </summary>
		public Task<CompileTemplateResult> Compile(bool forceRecompile = false)
		{
			Logger.Log.Debug($"Compile() was called for file {FileName}");
			return Task.Factory.StartNew(() =>
                                         {
                                             InternalCompile(forceRecompile);
                                             return LastCompileResult;
                                         });
		}

		public Task<GenerateTemplateResult> Generate()
		{
			return Task.Factory.StartNew(() =>
			                             {
				                             Logger.Log.Debug($"Generate() was called for file {TemplatePath}");

				                             // The lock is held for the whole render, so compiles
				                             // and generates on this session run one at a time.
				                             // InternalCompile takes the same lock again, which
				                             // Monitor allows on the same thread.
				                             lock (_compileLock)
				                             {
				                             InternalCompile();

				                             // A failed compile leaves Template null, so the
				                             // task's result is null.
				                             if (Template == null || Template.CodeTemplateInfo == null)
					                             return null;

				                             string oldPath = Environment.CurrentDirectory;

				                             // Switches the process-wide current directory so that
				                             // relative paths inside the template resolve from the
				                             // template's folder. Every exit path below restores
				                             // oldPath.
				                             Environment.CurrentDirectory = Template.CodeTemplateInfo.DirectoryName;

				                             Template.Validate();

				                             // The property XML is captured before rendering, so
				                             // it reflects the values the output is generated
				                             // from.
				                             var result = new GenerateTemplateResult
				                                          {
					                                          ValidationErrors = Template.ValidationErrors,
					                                          OutputType = Template.CodeTemplateInfo.OutputType,
					                                          TemplatePath = TemplatePath,
					                                          TemplatePropertySet = Template.SavePropertiesToXml(),
					                                          Encoding = Template.GetEncoding(),
					                                          Language = Template.CodeTemplateInfo.TargetLanguage,
				                                          };

				                             try
				                             {
					                             // Failures while computing the file name are ignored
					                             // and DefaultFileName stays unset. A blank name is
					                             // also ignored.
					                             string fileName = Template.GetFileName();
					                             if (!string.IsNullOrWhiteSpace(fileName))
					                             {
						                             result.DefaultFileName = fileName;
					                             }
				                             }
				                             catch
				                             {
				                             }

				                             // When there are validation errors the template is
				                             // not rendered, so the result has no Output and
				                             // Success is false.
				                             if (Template.ValidationErrors.Count > 0)
				                             {
					                             Environment.CurrentDirectory = oldPath;
					                             return result;
				                             }

				                             // Subscribed only for the duration of the render and
				                             // removed in finally, so repeated Generate calls
				                             // don't stack handlers.
				                             Template.Progress.OnProgress += ProgressOnProgress;
				                             Template.Progress.OnStatusChanged += ProgressOnStatusChanged;

				                             try
				                             {
					                             result.Output = Template.RenderToString();
				                             }
				                             catch (CodeTemplateValidationException cstex)
				                             {
					                             // Errors thrown during rendering are added to
					                             // Template.ValidationErrors, which
					                             // result.ValidationErrors was assigned from, and the
					                             // result is still returned.
					                             foreach (ValidationError error in cstex.ValidationErrors)
					                             {
						                             Template.ValidationErrors.Add(error);
					                             }
				                             }
				                             catch (FileNotFoundException fnp)
				                             {
					                             Match match = _versionRegex.Value.Match(fnp.Message);

					                             if (!match.Success)
						                             throw;

					                             string message = string.Format("This template appears to use assemblies ({0} {1}) that were designed for an earlier version of CodeSmith Generator. Please update to the latest version of the templates and / or update the assemblies.", match.Groups["assembly"].Value, match.Groups["ver"].Value);

					                             var version = new Version(match.Groups["ver"].Value);

					                             if (fnp.Message.Contains("9fd61cdb91609a7a") && version < new Version("6.0.0.0"))
						                             throw new ApplicationException(message, fnp);

					                             throw;
				                             }
				                             catch (NotSupportedException nsex)
				                             {
					                             // A NotSupportedException whose message contains
					                             // both phrases is replaced by an
					                             // ApplicationException that explains the blocked
					                             // files. Any other one is rethrown.
					                             if (nsex.Message.Contains("In order to enable CAS policy for compatibility reasons") && nsex.Message.Contains("NetFx40_LegacySecurityPolicy"))
						                             throw new ApplicationException("One or more template resources may have been downloaded from the Web. If a archive or assembly has been downloaded from the Web, it is flagged by Windows as being a Web file, even if it resides on the local computer. This has prevented you from successfully generating. Please change this designation by changing the file properties and regenerate. See http://go.microsoft.com/fwlink/?LinkId=179545 for more information.", nsex);

					                             throw;
				                             }
				                             finally
				                             {
					                             Template.Progress.OnProgress -= ProgressOnProgress;
					                             Template.Progress.OnStatusChanged -= ProgressOnStatusChanged;

					                             Environment.CurrentDirectory = oldPath;
				                             }

				                             // Reached only when rendering did not throw. The
				                             // instance's current property values are written to
				                             // the cache, which InternalCompile reads back when a
				                             // session compiles with no earlier values.
				                             if (UsePropertySetCache)
				                             {
					                             PropertySetCache.SavePropertySetToCache(Template);
				                             }

				                             return result;
				                             }
			                             });
		}

		public Task<string> SavePropertySet()
		{
			return Task.Factory.StartNew(() =>
			                             {
				                             // With no instance there is nothing to save, so an
				                             // empty string is returned.
				                             if (Template == null)
					                             return string.Empty;

				                             Logger.Log.Debug("Save Properties: " + TemplatePath);

				                             // The properties are wrapped in a new project object
				                             // and saved as a string, the same kind of project
				                             // text LoadPropertySet parses with
				                             // CodeSmithProject.LoadFromString.
				                             var project = CodeSmithProject.CreateInstance();
				                             project.PropertySets.Add(Template.SavePropertiesToPropertySet());

				                             return project.SaveToString();
			                             });
		}

		public Task LoadPropertySet(string content)
		{
			return Task.Factory.StartNew(() =>
			                             {
				                             if (Template == null || string.IsNullOrWhiteSpace(content))
					                             return;

				                             Logger.Log.Debug("Load Properties: " + TemplatePath);

				                             // reset values to default
				                             ResetProperties().Wait();

				                             // Before this point, ResetProperties has replaced the
				                             // instance with a fresh one while this worker thread
				                             // blocked on it. Properties absent from content
				                             // therefore take their default values, not the old
				                             // ones.
				                             CodeSmithProject project = CodeSmithProject.LoadFromString(content);
				                             Template.RestorePropertiesFromSchema(project, null);
			                             });
		}

		public Task ResetProperties()
		{
			return Task.Factory.StartNew(() =>
			                             {
				                             Logger.Log.Debug("Reset Properties: " + TemplatePath);
				                             // Creates a new instance from the last compile,
				                             // discarding every property value. Does nothing if
				                             // the session has never compiled.
				                             if (LastCompileResult != null)
					                             Template = LastCompileResult.CreateTemplateInstance();
			                             });
		}

		public Task RefreshProperties()
		{
			return Task.Factory.StartNew(() =>
			                             {
				                             // A no-op until a compile has created an instance.
				                             if (Template == null)
					                             return;

				                             Logger.Log.Debug("Refresh Properties: " + TemplatePath);

				                             Template.RefreshProperties();
			                             });
		}

		#endregion

		private void InternalCompile(bool forceRecompile = false)
		{
			lock (_compileLock)
			{
				Logger.Log.Debug("Compile: " + TemplatePath);
				// The current values are saved before the instance is dropped, and restored onto
				// the new instance below.
				var values = default(System.Collections.Hashtable);

				if (Template != null)
					values = Template.SavePropertiesToHashtable();

				// Cleared before compiling, so a failed compile leaves no instance behind.
				Template = null;

				// forceRecompile makes the engine compile even when ShouldCompile reports nothing
				// changed.
				if (ShouldCompile() || forceRecompile)
				{
					Logger.Log.Debug($"Compile started for {FileName}");

					LastCompileResult = Engine.Compile(FileName, true);

					Logger.Log.Debug($"Compile fininished for {FileName}");
				}

				// if we failed compile exit
				if (LastCompileResult.Success == false)
					return;

				// create a new instance of the template
				Template = LastCompileResult.CreateTemplateInstance();

				// restore the saved values
				if (Template != null && values != null)
				{
					// Restores the snapshot, so values set on the previous instance survive a
					// recompile.
					Template.RestorePropertiesFromHashtable(values);
				}

				// see if we can load property setting from the cache
				if (UsePropertySetCache && Template != null && values == null)
				{
					// The cache is consulted only when there were no earlier values, which is the
					// case on the session's first compile or after a compile that left no
					// instance.
					PropertySetCache.LoadPropertySetFromCache(Template);
				}
			}
		}

		/// <summary>
		/// Template progress and status events are re-raised with the session as sender, so
		/// listeners attach to the session once and not to each new template instance.
		/// </summary>
		private void ProgressOnStatusChanged(object sender, StatusChangedEventArgs e)
		{
			RaiseOnStatusChangedEvent(e);
		}

		private void ProgressOnProgress(object sender, ProgressEventArgs e)
		{
			RaiseOnProgressEvent(e);
		}

		#region Events

		public event ProgressEventHandler OnProgress;

		public event StatusChangedEventHandler OnStatusChanged;

		private void RaiseOnProgressEvent(ProgressEventArgs args)
		{
			// The null check skips raising the event when there are no subscribers.
			if (OnProgress != null)
				OnProgress(this, args);
		}

		private void RaiseOnStatusChangedEvent(StatusChangedEventArgs args)
		{
			if (OnStatusChanged != null)
				OnStatusChanged(this, args);
		}

		#endregion
	}
}
