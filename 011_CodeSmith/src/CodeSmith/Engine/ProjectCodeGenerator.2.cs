/*
 * Runs a project of property sets through compiled templates to produce output files, either one
 * file per set or a single combined file. GenerateCode first compiles each distinct template the
 * project names, then renders each enabled set with a fresh template instance whose properties
 * come from the project defaults and then the set. Template events feed the registered-output and
 * registered-reference lists, and nested progress is scaled into a shared progress range. The
 * async entry points run the same path on a new thread and report through GeneratorComplete. A
 * static counter, raised at the start and lowered at the end of each run, backs IsGenerating for
 * all instances.
 */
namespace CodeSmith.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading;

    using CodeSmith.Core.Component;
    using CodeSmith.Core.Diagnostics;
    using CodeSmith.Engine.Schema;

    /// <summary>
    /// Base class for code generation.
    /// </summary>
    [Serializable]
    public class ProjectCodeGenerator : CodeGeneratorBase
    {
        // fields
        private const int _progressStepSize = 100;
        /// <summary>
        /// Index of the property set being rendered; progress for set k runs from k*100 to
        /// (k+1)*100, so it is reset at the start of each GenerateCode run.
        /// </summary>
        private int _progressStep;
        /// <summary>
        /// Upper bound of the progress range, recomputed per run as (sets + 1) * 100; the extra 100
        /// covers the template-compilation phase.
        /// </summary>
        private int _progressMax = _progressStepSize;

        /// <summary>
        /// Backing list behind RegisteredOutputs; this class only ever adds to it, so entries
        /// accumulate across every run on the same instance.
        /// </summary>
        private readonly List<OutputFile> _innerRegisteredOutputs;
        private readonly ReadOnlyCollection<OutputFile> _registeredOutputs;

        /// <summary>
        /// Backing list behind RegisteredReferences; duplicates are filtered on add, and entries
        /// likewise accumulate across runs.
        /// </summary>
        private readonly List<string> _innerRegisteredReferences;
        private readonly ReadOnlyCollection<string> _registeredReferences;

        /// <summary>
        /// Shared by all instances: incremented when a run starts and decremented when it ends, so
        /// nested or concurrent runs keep IsGenerating true until the last one finishes.
        /// </summary>
        private static int _generationCounter;

        #region Public Constructors

        public ProjectCodeGenerator()
        {
            // License gate: when the SDK feature is not enabled, the calling publisher must
            // validate and the license must be of some edition; otherwise construction throws and
            // no instance is created.
            if (!CodeSmithLicense.AllowSDKFeature)
            {
                if (CodeSmithLicense.ValidatePublisher(this))
                {
                    if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.All))
                        throw new FeatureNotAllowedException("CodeSmith Generator Project", "Standard");
                }
                else
                {
                    throw new InvalidPublisherException();
                }
            }
            _innerRegisteredOutputs = new List<OutputFile>();
            // The read-only wrapper is a view over the inner list, so callers see later additions
            // without getting the ability to modify it.
            _registeredOutputs = new ReadOnlyCollection<OutputFile>(_innerRegisteredOutputs); 
            _innerRegisteredReferences = new List<string>();
            _registeredReferences = new ReadOnlyCollection<string>(_innerRegisteredReferences);

            // Keys are matched ignoring case; the same collection is handed to every template
            // instance and to the completion event arguments.
            ContextData = new NameValueCollection(System.StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an array of all outputs that have been registered by the template.  This does not include outputs that the generator directly wrote.
        /// </summary>
        public ReadOnlyCollection<OutputFile> RegisteredOutputs
        {
            // Includes the single combined output file when one is written, besides the files the
            // templates register themselves.
            get { return _registeredOutputs; }
        }

        /// <summary>
        /// Gets an array of all dependencies that have been registered by the template.
        /// </summary>
        public ReadOnlyCollection<string> RegisteredReferences
        {
            get { return _registeredReferences; }
        }

        /// <summary>
        /// Replaced wholesale by a setter; a null value is passed as is to each template's
        /// SetContextData.
        /// </summary>
        public NameValueCollection ContextData { get; set; }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the code generation is complete.
        /// </summary>
        public event GeneratorCompleteEventHandler GeneratorComplete;

        /// <summary>
        /// Occurs when this class's <see cref="GenerateCode(string)"/> method is called.
        /// </summary>
        public static event GenerateStartEventHandler GenerateStart;

        /// <summary>
        /// Occurs when this class's <see cref="GenerateCode(string)"/> method has finished rendering the output.
        /// </summary>
        public static event GenerateEndEventHandler GenerateEnd;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when [generator complete].
        /// </summary>
        /// <param name="e">The <see cref="CodeSmith.Engine.GeneratorCompleteEventArgs"/> instance containing the event data.</param>
        protected virtual void OnGeneratorComplete(GeneratorCompleteEventArgs e)
        {
            // Copying to a local is not done, so a handler removed between the check and the call
            // on another thread could make this call fail.
            if (GeneratorComplete != null)
                GeneratorComplete(this, e);
        }

        #endregion

        /// <summary>
        /// Called at the start of every GenerateCode(CodeSmithProject) run; the static event is
        /// raised with a null sender because it is not tied to an instance.
        /// </summary>
        internal static void OnGenerateStart(string projectFile)
        {
            _generationCounter++;

            if (GenerateStart != null)
                GenerateStart(null, new GenerateStartEventArgs(projectFile));
        }

        internal static void OnGenerateEnd(string projectFile)
        {
            // Clamped at zero so an unmatched end call cannot drive the counter negative and make
            // IsGenerating report a stale state.
            _generationCounter = _generationCounter > 0 ? _generationCounter - 1 : 0;

            if (GenerateEnd != null)
                GenerateEnd(null, new GenerateEndEventArgs(projectFile));
        }

        public static bool IsGenerating
        {
            // True while at least one run on any instance is between OnGenerateStart and
            // OnGenerateEnd.
            get { return _generationCounter > 0; }
        }

        #region Private Methods

        /// <summary>
        /// Handles the PreOutputWritten event of the template control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="CodeSmith.Core.Component.OutputCancelEventArgs"/> instance containing the event data.</param>
        private void template_PreOutputWritten(object sender, OutputCancelEventArgs args)
        {
            // Forwards the template's pre-write notification unchanged, so a handler that sets
            // Cancel on the shared args object affects the template's own write.
            OnPreOutputWritten(args);
        }

        private static void SetTemplateProperty(CodeTemplate codeTemplate, CodeSmith.Engine.Schema.Property property, string rootDirectory)
        {
            // Complex properties are set from their XML node, with the project directory for
            // resolving relative paths; simple ones are set by name and value.
            if (property.IsComplexType)
            {
                codeTemplate.SetProperty(property.PropertyNode, rootDirectory);
            }
            else
            {
                codeTemplate.SetProperty(property.Name, property.Value);
            }
        }

        /// <summary>
        /// Compiles each distinct template once before any rendering; returns false on the first
        /// compilation failure, which makes GenerateCode count every set as failed.
        /// </summary>
        private bool CreateTemplateCompilerCollection(CodeSmithProject csp, string rootDirectory, out Dictionary<string, CodeTemplateCompiler> templateCompilers)
        {
            var sw = Stopwatch.StartNew();

            // Keys are the absolute template paths, compared ignoring case so that differently
            // cased references to one file share one compiler.
            templateCompilers = new Dictionary<string, CodeTemplateCompiler>(StringComparer.CurrentCultureIgnoreCase);

            if (csp.HasDefaultTemplate)
            {
                string defaultTemplate = csp.DefaultTemplate.Path;

                // Relative paths resolve against the project directory, the same way GenerateCode
                // resolves them later, so the lookup keys match.
                if (!Path.IsPathRooted(defaultTemplate))
                    defaultTemplate = Path.GetFullPath(Path.Combine(rootDirectory, defaultTemplate));

                bool result = AddTemplateCompilerToCollection(defaultTemplate, templateCompilers);

                if (!result)
                    return false;
            }

            // Compilation reports progress from 20 to 100 of the first 100-unit step; the default
            // template takes the portion up to 20.
            OnProgress(20, _progressMax);

            for (int i = 0; i < csp.PropertySets.Count; i++)
            {
                if (csp.PropertySets[i].Enabled)
                {
                    CodeSmith.Engine.Schema.PropertySet ps = csp.PropertySets[i];
                    string template = ps.Template;

                    if (!string.IsNullOrEmpty(template))
                    {
                        if (!Path.IsPathRooted(template))
                            template = Path.GetFullPath(Path.Combine(rootDirectory, template));

                        bool result = AddTemplateCompilerToCollection(template, templateCompilers);

                        if (!result)
                            return false;
                    }

                    // Integer division spreads 80 units over the sets: with 4 sets, 80/4 = 20
                    // gives 40, 60, 80, 100; with 3 sets, 80/3 = 26 gives 46, 72, 98. Disabled
                    // sets report nothing.
                    OnProgress(80/csp.PropertySets.Count*(i + 1) + 20, _progressMax);
                }
            }

            // Elapsed time is printed rounded to whole milliseconds.
            if (Verbose)
                OnOutputString("Template compilation succeeded. ({0} ms)\r\n", sw.Elapsed.TotalMilliseconds.ToString("0"));

            return true;
        }

        private bool AddTemplateCompilerToCollection(string templatePath, Dictionary<string, CodeTemplateCompiler> templateCompilers)
        {
            if (templatePath == null)
                throw new ArgumentNullException("templatePath", "Template path to compile is null");

            if (templateCompilers == null)
                throw new ArgumentNullException("templateCompilers", "Template compiler collection is null");

            // A template already compiled for an earlier set is reused, so several sets sharing a
            // template compile it only once.
            if (templateCompilers.ContainsKey(templatePath))
                return true;

            // A missing file returns success without adding a compiler; GenerateCode then fails
            // only the sets that use it, when their lookup finds no compiler.
            if (!File.Exists(templatePath))
                return true;

            var compiler = new CodeTemplateCompiler(templatePath);
            // Debug and temp-file settings are copied from this generator onto each compiler
            // before Compile runs.
            compiler.Debug = Debug;
            compiler.KeepTempFiles = KeepTempFiles;

            FileInfo templateFile = new FileInfo(templatePath);

            OnStatusChanged(string.Format("Compiling template \"{0}\"...", templateFile.Name));

            if (this.Verbose)
                OnOutputString("Compiling template \"{0}\"...\r\n", templatePath);

            compiler.Compile();

            // Any compiler error makes the whole collection fail after the errors have been
            // written out.
            if (compiler.Errors.Count > 0)
            {
                OnOutputString("Template compilation failed.\r\n");
                OutputCompilerErrors(compiler.Errors);
                return false;
            }

            templateCompilers.Add(templatePath, compiler);

            return true;
        }

        #endregion

        #region GenerateCodeAsync

        /// <summary>
        /// Asynchronously generates output based on the specified code template.
        /// </summary>
        /// <param name="xmlFilePath">The file path to the CodeSmith Project xml.</param>
        public void GenerateCodeAsync(string xmlFilePath)
        {
            // Returns right after starting the worker thread; the outcome arrives only through
            // GeneratorComplete.
            StartThread(xmlFilePath);
        }

        public void GenerateCodeAsync(CodeSmithProject project)
        {
            StartThread(project);
        }

        #region CS Project

        /// <summary>
        /// Loads the project from disk and stamps its file name so relative paths resolve against
        /// its directory; load or generation exceptions are reported and turned into false.
        /// </summary>
        public bool GenerateCode(string xmlFilePath)
        {
            try
            {
                CodeSmithProject csp = CodeSmithProject.LoadFile(xmlFilePath);
                csp.FileName = xmlFilePath;
                return GenerateCode(csp);
            }
            catch (Exception ex)
            {
                OnGeneratorError(xmlFilePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Generates output based on the specified code template.
        /// </summary>
        /// <param name="csp">The csp project.</param>
        public bool GenerateCode(CodeSmithProject csp)
        {
            // Saved so the finally block can restore the process-wide current directory, which
            // this method changes for the duration of the run.
            string startingDirectory = Environment.CurrentDirectory;
            // Falls back to the current directory when the project has no file name, for example
            // one built in memory.
            string rootDirectory = Environment.CurrentDirectory;
            int succeeded = 0;
            int failed = 0;
            int skipped = 0;
            var outputWriter = new StringWriter();
            Encoding outputEncoding = Encoding.UTF8;

            string curTemplateName = string.Empty;

            // Paired with OnGenerateEnd in the finally block, so the counter is balanced even on
            // early returns and exceptions.
            OnGenerateStart(csp.FileName);
            var sw = Stopwatch.StartNew();
            bool result = true;

            try
            {
                if (!string.IsNullOrEmpty(csp.FileName))
                {
                    rootDirectory = Path.GetDirectoryName(Path.GetFullPath(csp.FileName));
                    // Changing the current directory also makes relative paths resolved by
                    // templates land under the project directory; this is process-wide.
                    Environment.CurrentDirectory = rootDirectory;
                }

                // Without a multi-output license edition, a project with more than one property
                // set is refused outright and every set is counted as failed.
                if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.SDK | CodeSmithEditions.Server | CodeSmithEditions.Beta | CodeSmithEditions.ProfessionalTrial)
                    && csp.PropertySets.Count > 1)
                {
                    OnOutputString(string.Format(
                                         "The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.vendor.example/ or contact sales@vendor.example.",
                                         "CodeSmith Generator Project w/Multiple Outputs", "Professional", CodeSmithLicense.LicenseName));

                    failed = csp.PropertySets.Count;

                    // Returning from inside try still runs the finally block, so the summary,
                    // final progress and end event are still produced.
                    return (result = false);
                }

                _progressStep = 0;
                // Example: 3 sets give a maximum of 400; compilation fills 0 to 100, and set k
                // finishes at (k+1)*100, reaching 400 after the third.
                _progressMax = (csp.PropertySets.Count + 1)*_progressStepSize;

                //send initial progress
                OnProgress(0, _progressMax);
                OnStatusChanged("Initializing...");

                if (Verbose) OnOutputString("Generating project \"{0}\" outputs...\r\n", csp.FileName);
                //replace project vars
                var replacedCSP = CodeSmithProject.ReplaceVariables(csp);

                // Variable substitution is done on a copy; every later step reads replacedCSP,
                // while the single-output check in the render switch and the error reports use
                // csp.
                OnProgress(10, _progressMax);

                //compile template collection
                Dictionary<string, CodeTemplateCompiler> templateCompilers;
                // Compilation uses the substituted project, so template paths containing variables
                // resolve before compiling.
                if (!CreateTemplateCompilerCollection(replacedCSP, rootDirectory, out templateCompilers))
                {
                    failed = replacedCSP.PropertySets.Count;

                    return (result = false);
                }

                // End of the compilation step; rendering progress starts from here.
                OnProgress(_progressStepSize, _progressMax);

                //write single output header
                if (replacedCSP.HasSingleOutput && !string.IsNullOrEmpty(replacedCSP.SingleOutput.Header))
                {
                    // The header goes into the shared in-memory writer only; nothing touches disk
                    // until all sets have been rendered.
                    outputWriter.Write(StringUtil.NormalizeLineEndings(replacedCSP.SingleOutput.Header));
                }

                foreach (CodeSmith.Engine.Schema.PropertySet ps in replacedCSP.PropertySets)
                {
                    try
                    {
                        // Incremented before the disabled check, so skipped sets still use up
                        // their slice of the progress range.
                        _progressStep++;

                        // A set without a name is identified by its 1-based position in messages.
                        curTemplateName = ps.Name ?? _progressStep.ToString();

                        if (!ps.Enabled)
                        {
                            OnStatusChanged(string.Format("Skipping output '{0}'...", curTemplateName));
                            if (Verbose) OnOutputString("Skipping output '{0}'...\r\n", curTemplateName);

                            skipped++;
                            continue;
                        }

                        //check if this PropertySet overrides the template 
                        string templatePath = ps.Template;

                        //make template path absolute
                        if (!string.IsNullOrEmpty(templatePath) && !Path.IsPathRooted(templatePath))
                            templatePath = Path.GetFullPath(Path.Combine(rootDirectory, templatePath));

                        OnStatusChanged(string.Format("Rendering output '{0}'...", curTemplateName));
                        if (Verbose) OnOutputString("Rendering output '{0}'...\r\n", curTemplateName);

                        //render the template
                        string defaultTemplateName = ps.Template;

                        // A set without its own template falls back to the project's default
                        // template path.
                        if (string.IsNullOrEmpty(defaultTemplateName))
                            defaultTemplateName = replacedCSP.DefaultTemplate.Path;

                        if (!Path.IsPathRooted(defaultTemplateName))
                            defaultTemplateName = Path.GetFullPath(Path.Combine(rootDirectory, defaultTemplateName));

                        // A template that was not compiled, for example because its file was
                        // missing, fails only this set.
                        if (!templateCompilers.ContainsKey(defaultTemplateName))
                        {
                            OnStatusChanged(string.Format("Failed to render output '{0}', path does not exist...", curTemplateName));
                            if (Verbose) OnOutputString("Failed to render output '{0}', path does not exist...\r\n", curTemplateName);
                            failed++;
                            continue;
                        }

                        if (string.IsNullOrEmpty(defaultTemplateName))
                        {
                            OnOutputString("Missing template name for output '{0}'.", curTemplateName);
                            continue;
                        }

                        // Each set gets a new instance from the shared compiler, so property
                        // values do not leak between sets using the same template.
                        CodeTemplate template = templateCompilers[defaultTemplateName].CreateInstance();
                        // These subscriptions feed the registered outputs and references, forward
                        // pre-write notifications, and map the template's own progress into this
                        // set's slice.
                        template.SetContextData(ContextData);
                        template.OutputRegistered += template_OutputRegistered;
                        template.PreOutputWritten += template_PreOutputWritten;
                        template.Progress.OnProgress += Progress_OnProgress;
                        template.ReferenceRegistered += template_ReferenceRegistered;

                        // Project defaults are applied first and the set's own properties
                        // afterwards, so for the same property the set's value is the last one
                        // applied.
                        foreach (CodeSmith.Engine.Schema.Property property in replacedCSP.DefaultProperties)
                        {
                            SetTemplateProperty(template, property, rootDirectory);
                        }

                        foreach (CodeSmith.Engine.Schema.Property property in ps.Properties)
                        {
                            SetTemplateProperty(template, property, rootDirectory);
                        }

                        // The Properties table, when present, is restored over the values just
                        // set; otherwise the template is told its properties are loaded.
                        if (Properties != null)
                            template.RestorePropertiesFromHashtable(Properties);
                        else
                            template.OnPropertiesLoaded();

                        string outputFileName = ps.Output;
                        // With no output path in the set, the template supplies its own file name.
                        if (string.IsNullOrEmpty(outputFileName))
                            outputFileName = template.GetFileName();

                        if (!Path.IsPathRooted(outputFileName))
                            outputFileName = Path.GetFullPath(Path.Combine(rootDirectory, outputFileName));

                        // Any non-empty merge type turns on merging; it requires a license edition
                        // that allows it.
                        bool usingMerge = !string.IsNullOrEmpty(ps.MergeType);
                        IMergeStrategy mergeStrategy = null;
                        if (usingMerge && CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.SDK | CodeSmithEditions.Server | CodeSmithEditions.Beta | CodeSmithEditions.ProfessionalTrial))
                        {
                            var mergeType = Util.GetMergeType(ps.MergeType);
                            if (mergeType != null)
                            {
                                // The merge type is created through its parameterless constructor
                                // and initialized with the set's merge init string.
                                mergeStrategy = (IMergeStrategy) Activator.CreateInstance(mergeType);
                                mergeStrategy.Init(ps.MergeInit);
                            }
                            else
                            {
                                //error
                                string message = string.Format("Output {0}:  Invalid merge type specified {1}.", curTemplateName, ps.MergeType);
                                // After this error the set is left without rendering and the
                                // succeeded and failed counts are left unchanged.
                                OnGeneratorError(csp.FileName, false, 1, message, 0, 0);
                                continue;
                            }
                        }
                        else if (usingMerge)
                        {
                            //error
                            string msg = string.Format("Output {0}:  The merge feature requires a CodeSmith Professional license.", curTemplateName);
                            // Same handling as an invalid merge type: error reported, set left
                            // unrendered, counters left unchanged.
                            OnGeneratorError(csp.FileName, false, 1, msg, 0, 0);
                            continue;
                        }

                        switch (template.CodeTemplateInfo.OutputType)
                        {
                            case CodeTemplateOutputType.Trace:
                                // Trace output goes to a trace writer instead of any file.
                                template.Render(new TraceTextWriter("Template"));
                                break;
                            case CodeTemplateOutputType.None:
                                // Rendered only for its side effects; the returned string is
                                // discarded.
                                template.RenderToString();
                                break;
                            default:
                                // In single-output mode each set appends to the shared writer, and
                                // the encoding of the last set rendered this way is used for the
                                // whole file.
                                if (csp.HasSingleOutput)
                                {
                                    outputEncoding = template.GetEncoding();
                                    template.Render(outputWriter);
                                }
                                else if (mergeStrategy != null)
                                    template.RenderToFile(outputFileName, mergeStrategy);
                                else
                                    template.RenderToFile(outputFileName, true);

                                break;
                        }

                        // Reached only when rendering returned normally.
                        succeeded++;
                        result = result && true;
                    }
                    catch (FileLoadException ex)
                    {
                        // A failed assembly load is reported with the assembly's file name; the
                        // set counts as failed and the loop moves on.
                        var message = string.Format("Output {0}:  Error loading assembly {1}.  Please make sure that you re-compile any custom assemblies against the current version of CodeSmith.", curTemplateName, ex.FileName);
                        OnGeneratorError(csp.FileName, false, 1, message, 0, 0);
                        // This message identifies the set by its position rather than by its name.
                        OnOutputString("Unable to render output {0}, skipping...\r\n", _progressStep);

                        result = false;
                        failed++;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception fails only this set; later sets still render unless
                        // StopOnError is set.
                        OnGeneratorError(csp.FileName, ex);
                        OnOutputString("Unable to render output {0}, skipping...\r\n", curTemplateName);
                        result = false;
                        failed++;
                    }

                    // Marks this set's slice as complete, so the bar ends on a step boundary even
                    // if the template reported partial progress.
                    OnProgress((_progressStep + 1)*_progressStepSize, _progressMax);

                    // Checked after progress, so with StopOnError the run ends right after the
                    // first failed set.
                    if (csp.StopOnError && failed > 0)
                        break;
                }

                if (replacedCSP.HasSingleOutput)
                {
                    if (!string.IsNullOrEmpty(replacedCSP.SingleOutput.Footer))
                        outputWriter.Write(StringUtil.NormalizeLineEndings(replacedCSP.SingleOutput.Footer));

                    // A relative single-output path resolves against the project directory.
                    string path = Path.GetFullPath(Path.Combine(rootDirectory, replacedCSP.SingleOutput.Path));
                    // Handlers can cancel the combined file's write; if cancelled, the file is
                    // neither written nor registered.
                    var preEventArgs = new OutputCancelEventArgs(path);
                    OnPreOutputWritten(preEventArgs);
                    if (!preEventArgs.Cancel)
                    {
                        // The whole buffer is written at once, overwriting any existing file.
                        File.WriteAllText(path, outputWriter.GetStringBuilder().ToString(), outputEncoding);
                        OnStatusChanged(string.Format("  Single Output: {0}", path));
                        if (Verbose) OnOutputString("  Single Output: {0}", path);

                        // The combined file is added directly to the inner list, without the
                        // duplicate check used for template-registered outputs.
                        _innerRegisteredOutputs.Add((OutputFile) path);
                    }
                }
            }
            finally
            {
                // The summary is produced on every exit path, including early license and
                // compilation failures.
                OnStatusChanged(string.Format("Done rendering outputs: {0} succeeded, {1} failed, {2} skipped ({3}ms).", succeeded, failed, skipped, sw.Elapsed.TotalMilliseconds.ToString("0")));
                OnOutputString("Done rendering outputs: {0} succeeded, {1} failed, {2} skipped ({3}ms).\r\n", succeeded, failed, skipped,
                               sw.Elapsed.TotalMilliseconds.ToString("0"));
                // Forces the bar to complete whatever path the run took.
                OnProgress(_progressMax, _progressMax);

                OnGenerateEnd(csp.FileName);
                // Restores the directory captured at entry, undoing the change made for relative
                // path resolution.
                Environment.CurrentDirectory = startingDirectory;
            }

            // False if any set threw or if the run stopped early; sets left unrendered because of
            // a merge error do not change it.
            return result;
        }

        /// <summary>
        /// Generates output based on the specified code template.
        /// </summary>
        /// <param name="xmlFilePath">The file path to the CodeSmith Project xml.</param>
        /// <param name="xmlFragment">The CodeSmith Project xml.</param>
        public bool GenerateCode(string xmlFilePath, string xmlFragment)
        {
            try
            {
                // Parses the given XML instead of reading a file; the path is only stamped as the
                // file name so relative paths resolve against its directory.
                CodeSmithProject csp = CodeSmithProject.LoadFromString(xmlFragment);
                csp.FileName = xmlFilePath;
                return GenerateCode(csp);
            }
            catch (Exception ex)
            {
                OnGeneratorError(xmlFilePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Asynchronously generates output based on the specified code template.
        /// </summary>
        /// <param name="xmlFilePath">The file path to the CodeSmith Project xml.</param>
        /// <param name="xmlFragment">The CodeSmith Project xml.</param>
        public void GenerateCodeAsync(string xmlFilePath, string xmlFragment)
        {
            try
            {
                // Parsing happens on the calling thread before any worker is started.
                CodeSmithProject csp = CodeSmithProject.LoadFromString(xmlFragment);
                csp.FileName = xmlFilePath;
                GenerateCodeAsync(csp);
            }
            catch (Exception ex)
            {
                // A parse failure is reported through GeneratorComplete synchronously, on the
                // caller's thread, instead of being thrown.
                var e = new GeneratorCompleteEventArgs(ex);
                OnGeneratorComplete(e);
            }
        }

        #endregion

        #endregion

        #region Threading

        /// <summary>
        /// The argument is either a project object or a project file path; DoWork tells them apart
        /// by type.
        /// </summary>
        private void StartThread(object argument)
        {
            var thread = new Thread(DoWork);
            // The worker runs in a single-threaded apartment; as a foreground thread by default,
            // it keeps the process alive until generation ends.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Name = "CodeSmithGeneratorThread";

            thread.Start(argument);
        }

        /// <summary>
        /// Runs on the worker thread and always ends by raising GeneratorComplete, so handlers run
        /// on this thread rather than the caller's.
        /// </summary>
        private void DoWork(object argument)
        {
            GeneratorCompleteEventArgs e = null;

            bool result = false;
            string projectFile = string.Empty;

            try
            {
                //CodeSmith Project
                if (argument is CodeSmithProject)
                {
                    result = GenerateCode((CodeSmithProject) argument);
                    projectFile = ((CodeSmithProject) argument).FileName;
                }
                else
                {
                    // Any non-project argument is treated as a file path through ToString.
                    result = GenerateCode(argument.ToString());
                    if (!string.IsNullOrEmpty(argument.ToString()))
                        projectFile = argument.ToString();
                }

                // The args receive the read-only views, so they reflect every output registered on
                // this instance so far, not only this run's.
                e = new GeneratorCompleteEventArgs(result, _registeredOutputs, _registeredReferences, projectFile);
                e.SetContextData(ContextData);
            }
            catch (Exception ex)
            {
                // GenerateCode already catches most errors, so this path mainly covers failures
                // outside it, such as while building the args.
                e = new GeneratorCompleteEventArgs(ex);
            }

            OnGeneratorComplete(e);
        }

        #endregion

        #region Events

        /// <summary>
        /// Scales the template's own progress into 0 to 100 and offsets it by the set's slice;
        /// example: set 2 reporting 50 of 200 gives 25 + 200 = 225.
        /// </summary>
        private void Progress_OnProgress(object sender, ProgressEventArgs e)
        {
            int progress = e.Value*_progressStepSize/e.MaximumValue;
            progress = ((_progressStep*_progressStepSize) + progress);

            OnProgress(progress, _progressMax);
        }

        private void template_OutputRegistered(object sender, OutputRegisteredEventArgs e)
        {
            // An output registered twice is ignored and counts only once toward the license limit
            // below.
            if (_innerRegisteredOutputs.Contains(e.OutputFile))
                return;

            // Without a multi-output license edition only one output may be registered per
            // instance; the second distinct one throws inside the template's event.
            if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.SDK | CodeSmithEditions.Server | CodeSmithEditions.Beta | CodeSmithEditions.ProfessionalTrial) && _innerRegisteredOutputs.Count > 0)
                throw new FeatureNotAllowedException("CodeSmith Generator Project w/Multiple Outputs", "Professional");

            _innerRegisteredOutputs.Add(e.OutputFile);

            // Only the file name part is shown in the status message; verbose output shows the
            // full path.
            FileInfo outputFile = new FileInfo((string) e.OutputFile);
            OnStatusChanged(string.Format("Generated file \"{0}\"...", outputFile.Name));
            if (this.Verbose)
                OnOutputString("  Generated: {0}", e.OutputFile);
        }

        private void template_ReferenceRegistered(object sender, ItemRegisteredEventArgs e)
        {
            // References are kept unique by exact, case-sensitive string comparison.
            if (_innerRegisteredReferences.Contains(e.ItemName))
                return;

            _innerRegisteredReferences.Add(e.ItemName);
        }

        #endregion
    }
}
