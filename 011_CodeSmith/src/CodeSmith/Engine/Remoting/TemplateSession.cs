/*
 * Holds one code template's compile-and-generate state. It turns a template path into an engine,
 * compiles the template, keeps the live template instance and its property values, and renders
 * output. Compile, Generate and ResetProperties share one lock, so the instance is not swapped
 * during a compile or a render, and each public operation runs as a task. Generate recompiles
 * through InternalCompile, carrying property values over to the new instance, then validates and
 * renders while relaying progress and status events to the session's subscribers. Property sets
 * move in and out as XML strings or files, and optionally through a shared property-set cache.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CodeSmith.Core.Extensions;
using CodeSmith.Engine;
using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Remoting
{
    public class TemplateSession : ObservableBase, IDisposable, ITemplateSession
    {
        #region Fields

        /// <summary>
        /// Guards compile, generate and reset. A C# lock is reentrant for the same thread, which
        /// lets Generate call InternalCompile while it already holds this lock.
        /// </summary>
        private readonly object _lock = new object();
        private CodeTemplate _template;
        private string templatePath;

        #endregion

        #region Ctor

        public TemplateSession(string templatePath)
            : this(templatePath, false)
        {
        }

        /// <summary>
        /// Throws on a null or empty path. Key becomes the resolved file path when the file exists
        /// and a fresh GUID otherwise.
        /// </summary>
        public TemplateSession(string templatePath, bool usePropertyCache)
        {
            if (string.IsNullOrEmpty(templatePath))
                throw new ArgumentNullException("templatePath");

            this.TemplatePath = templatePath;
            this.UsePropertySetCache = usePropertyCache;

            Key = ResolveTemplatePath(TemplatePath);
        }

        /// <summary>
        /// TemplatePath must be set before RegisterContent, because its setter creates the Engine
        /// that the content is written to; the constructor then blocks until the registration is
        /// done.
        /// </summary>
        public TemplateSession(string templatePath, string templateContent, bool usePropertySetCache)
        {
            if (string.IsNullOrEmpty(templatePath))
                throw new ArgumentNullException("templatePath");

            TemplatePath = templatePath;
            UsePropertySetCache = usePropertySetCache;

            Key = ResolveTemplatePath(TemplatePath);

            RegisterContent(templatePath, templateContent).WaitWithPumping();
        }

        #endregion

        #region Public Properties

        public CodeTemplate Template
        {
            get { return _template; }
            set
            {
                // Assigning the same instance again raises no change notification.
                if (_template == value) return;
                _template = value;
                RaisePropertyChanged(nameof(Template));
            }
        }

        // this indiciates we have to compile again instead of just recreate the existing instance
        public virtual bool ShouldCompile()
        {
            // True when nothing has been compiled yet, when no instance exists, or when a
            // dependency of the last compile has been modified.
            return LastCompileResult == null || Template == null || LastCompileResult.HaveDependenciesBeenModified();
        }

        /// <summary>
        /// Prefers the path as given when that file exists, then its full path. When neither
        /// exists, the result is a new GUID, so two sessions for the same missing name get
        /// different keys.
        /// </summary>
        internal static string ResolveTemplatePath(string templatePath)
        {
            if (File.Exists(templatePath))
                return templatePath;

            var fullPath = Path.GetFullPath(templatePath);
            if (File.Exists(fullPath))
                return fullPath;

            //generate unique key if just file name was passed
            return Guid.NewGuid().ToString();
        }

        #endregion

        #region ITemplateSession

        public event ProgressEventHandler OnProgress;

        private void RaiseProgressEvent(ProgressEventArgs progressEventArgs)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            var handler = OnProgress;
            handler?.Invoke(this, progressEventArgs);
        }

        public event StatusChangedEventHandler OnStatusChanged;

        private void RaiseStatusChangedEvent(StatusChangedEventArgs statusChangedEventArgs)
        {
            // Uses the same local-copy pattern as RaiseProgressEvent.
            var handler = OnStatusChanged;
            handler?.Invoke(this, statusChangedEventArgs);
        }

        public CompileTemplateResult LastCompileResult { get; private set; }

        public string Key { get; private set; }

        public string BasePath { get; private set; }

        public string FileName { get; private set; }

        public string TemplatePath
        {
            get { return templatePath; }
            set
            {
                // Stores the full path only when the file exists; otherwise the value is kept as
                // given, with null turned into an empty string. Example: "a.cst" present in the
                // current directory becomes its absolute path.
                this.templatePath = File.Exists(value) ? Path.GetFullPath(value) : (value ?? string.Empty);

                // Each assignment derives BasePath and FileName from the stored path and builds a
                // new TemplateEngine whose host is rooted at BasePath.
                BasePath = DefaultEngineHost.GetDirectoryOrTempPath(templatePath);
                FileName = Path.GetFileName(templatePath);
                Engine = new TemplateEngine(new DefaultEngineHost(BasePath));
            }
        }

        public bool UsePropertySetCache { get; private set; }

        public TemplateEngine Engine { get; private set; }

        public Task RegisterContent(string path, string content)
        {
            // Content is keyed by path, so registering the same path again replaces the earlier
            // content.
            return Task.Factory.StartNew(() => Engine.Host.RegisteredContent[path] = content);
        }

        public Task ClearRegisteredContent()
        {
            return Task.Factory.StartNew(() =>
            {
                Engine.Host.RegisteredContent.Clear();
            });
        }

        /// <summary>
        /// The returned task yields LastCompileResult, which can describe a failed compile, so
        /// callers must check Success.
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

        private void InternalCompile(bool forceRecompile = false)
        {
            lock (_lock)
            {
                Logger.Log.Debug("Compile: " + TemplatePath);

                // The current instance's property values are saved so they can be put onto the
                // instance created below.
                Hashtable values = null;
                if (Template != null)
                    values = Template.SavePropertiesToHashtable();

                // Template is cleared first, so after a failed compile the session has no
                // instance.
                Template = null;

                if (ShouldCompile() || forceRecompile)
                {
                    Logger.Log.Debug($"Compile started for {FileName}");
                    // Engine.Compile receives the inverse of forceRecompile as its second
                    // argument.
                    LastCompileResult = Engine.Compile(FileName, !forceRecompile);
                    Logger.Log.Debug($"Compile finished for {FileName}");
                }

                // On a failed compile this returns with Template still null, and the saved values
                // are dropped.
                if (!LastCompileResult.Success) return;

                Template = LastCompileResult.CreateTemplateInstance();

                // Restored values take priority over the cache: the cache is read only when there
                // was no earlier instance to copy from, as on a session's first compile.
                if (Template != null && values != null)
                    Template.RestorePropertiesFromHashtable(values);

                if (UsePropertySetCache && Template != null && values == null)
                    PropertySetCache.LoadPropertySetFromCache(Template);
            }
        }

        private void Process_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            RaiseStatusChangedEvent(e);
        }

        private void Process_OnProgress(object sender, ProgressEventArgs e)
        {
            RaiseProgressEvent(e);
        }

        private static readonly Lazy<Regex> _assemblyLoadRegex = new Lazy<Regex>(() => new Regex(@"'(?<assembly>.*?), Version=(?<ver>[0-9\.]{3,15})", RegexOptions.CultureInvariant | RegexOptions.Multiline | RegexOptions.Compiled));

        public Task<GenerateTemplateResult> Generate()
        {
            return Task.Factory.StartNew(() =>
            {
                Logger.Log.Debug($"Generate() was called for file {TemplatePath}");

                lock (_lock)
                {
                    // Recompiles under the same lock, so the instance rendered is the one just
                    // built; a failed compile, or a template without CodeTemplateInfo, gives a
                    // null result.
                    InternalCompile();

                    if (Template == null || Template.CodeTemplateInfo == null) return null;

                    // The process-wide current directory is switched to the template's folder for
                    // validation and rendering. It is put back before the validation-error return
                    // and in the finally block.
                    var exe = Environment.CurrentDirectory;
                    Environment.CurrentDirectory = Template.CodeTemplateInfo.DirectoryName;
                    Template.Validate();

                    // Results are filled in before rendering, so a caller still gets validation
                    // errors, property XML and encoding when no output is produced.
                    var results = new GenerateTemplateResult
                    {
                        ValidationErrors = Template.ValidationErrors,
                        OutputType = Template.CodeTemplateInfo.OutputType,
                        TemplatePath = TemplatePath,
                        TemplatePropertySet = Template.SavePropertiesToXml(),
                        Encoding = Template.GetEncoding(),
                        Language = Template.CodeTemplateInfo.TargetLanguage
                    };

                    try
                    {
                        // A failure while computing the default file name is swallowed and leaves
                        // DefaultFileName unset; blank names are ignored as well.
                        var defaultFileName = Template.GetFileName();
                        if (!string.IsNullOrWhiteSpace(defaultFileName))
                            results.DefaultFileName = defaultFileName;
                    }
                    catch { }

                    // With validation errors the method returns without rendering, and Output
                    // stays unset.
                    if (Template.ValidationErrors.Count > 0)
                    {
                        Environment.CurrentDirectory = exe;
                        return results;
                    }
                    // Progress and status events are relayed only while rendering and are detached
                    // in finally, whatever the outcome.
                    Template.Progress.OnProgress += Process_OnProgress;
                    Template.Progress.OnStatusChanged += Process_OnStatusChanged;
                    try
                    {
                        results.Output = Template.RenderToString();
                    }
                    catch (CodeTemplateValidationException e)
                    {
                        // Validation errors raised during rendering are added to the template's
                        // list; execution then goes on to the cache save and the return, with no
                        // Output.
                        foreach (ValidationError error in e.ValidationErrors)
                            Template.ValidationErrors.Add(error);
                    }
                    catch (FileNotFoundException fnfe)
                    {
                        // A FileNotFoundException whose message holds no assembly name and version
                        // is rethrown unchanged.
                        var match = _assemblyLoadRegex.Value.Match(fnfe.Message);
                        if (!match.Success) throw;

                        var message = $"This template appears to use assemblies ({match.Groups["assembly"].Value} {match.Groups["ver"].Value}) that were designed for an earlier version of CodeSmith Generator. Please update to the latest version of the templates and / or update the assemblies.";
                        var version = new Version(match.Groups["ver"].Value);

                        if (fnfe.Message.Contains("9fd61cdb91609a7a") && version < new Version("6.0.0.0"))
                            throw new ApplicationException(message, fnfe);

                        throw;
                    }
                    catch (NotSupportedException e)
                    {
                        // Both phrases must appear for the error to be rewrapped with a message
                        // about web-flagged files; otherwise the original exception is rethrown.
                        if (e.Message.Contains("In order to enable CAS policy for compatibility reasons") && e.Message.Contains("NetFx40_LegacySecurityPolicy"))
                            throw new ApplicationException("One or more template resources may have been downloaded from the Web. If a archive or assembly has been downloaded from the Web, it is flagged by Windows as being a Web file, even if it resides on the local computer. This has prevented you from successfully generating. Please change this designation by changing the file properties and regenerate. See http://go.microsoft.com/fwlink/?LinkId=179545 for more information.", e);

                        throw;
                    }
                    finally
                    {
                        Template.Progress.OnProgress -= Process_OnProgress;
                        Template.Progress.OnStatusChanged -= Process_OnStatusChanged;
                        Environment.CurrentDirectory = exe;
                    }

                    // Reached only when rendering finished or ended with validation errors; any
                    // other exception propagates and skips the cache save.
                    if (UsePropertySetCache)
                        PropertySetCache.SavePropertySetToCache(Template);

                    return results;
                }
            });
        }

        public Task<string> SavePropertySet()
        {
            return Task.Factory.StartNew(() =>
            {
                // Runs without the lock and returns an empty string when no instance exists.
                if (Template == null) return string.Empty;
                Logger.Log.Debug("Save Properties: " + TemplatePath);
                return Template.SavePropertiesToXml();
            });
        }

        public Task LoadPropertySet(string content)
        {
            return Task.Factory.StartNew(() =>
            {
                // Blank XML is ignored. The reset is awaited first, so the XML is applied to a
                // fresh instance, and properties the XML leaves out get their defaults rather than
                // earlier values.
                if (Template == null || string.IsNullOrWhiteSpace(content)) return;
                Logger.Log.Debug("Load Properties: " + TemplatePath);
                ResetProperties().WaitWithPumping();
                Template.RestorePropertiesFromXml(content, null);
            });
        }

        public Task SaveProjectFile(string path)
        {
            return Task.Factory.StartNew(() =>
            {
                // Writes the current property values to the file at path; nothing happens when no
                // instance exists.
                if (Template == null) return;
                Logger.Log.Debug("Save Properties: " + TemplatePath);
                Template.SavePropertiesToXmlFile(path);
            });
        }

        public Task LoadProjectFile(string path)
        {
            return Task.Factory.StartNew(() =>
            {
                // Follows the same reset-then-restore order as LoadPropertySet, but reads the XML
                // from a file.
                if (Template == null || string.IsNullOrWhiteSpace(path)) return;
                Logger.Log.Debug("Load Properties: " + TemplatePath);
                ResetProperties().WaitWithPumping();
                Template.RestorePropertiesFromXmlFile(path);
            });
        }

        public Task ResetProperties()
        {
            return Task.Factory.StartNew(() =>
            {
                Logger.Log.Debug("Reset Properties: " + TemplatePath);

                lock (_lock)
                {
                    // Replaces Template with a new instance from the last compile, which discards
                    // all property values. Without a compile result, Template is left as it is.
                    if (LastCompileResult != null)
                        Template = LastCompileResult.CreateTemplateInstance();
                }
            });
        }

        public Task RefreshProperties()
        {
            return Task.Factory.StartNew(() =>
            {
                // Nothing happens until a template instance exists.
                if (Template == null)
                    return;
                Logger.Log.Debug("Refresh Properties: " + TemplatePath);

                Template.RefreshProperties();
            });
        }

        #endregion
    }
}
