/*
 * Runs a project of property sets through compiled templates to produce output, either
 * synchronously or on a worker thread. A GenerateCode overload loads or parses the project. The
 * main overload then moves the working directory to the project's folder and compiles each
 * distinct template once up front. It renders each enabled set in order: to its own file, through
 * a merge strategy, or into one shared writer saved at the end. Template events feed the
 * instance's registered output and reference lists and a progress scale of 100 units per phase. A
 * static counter brackets each run, so IsGenerating reflects generation in progress on any
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using CodeSmith.Engine.Schema;

namespace CodeSmith.Engine
{
    [Serializable]
    public class ProjectCodeGenerator : CodeGeneratorBase
    {
        /// <summary>
        /// The progress scale is 100 units for the compile phase plus 100 per property set,
        /// recomputed at the start of each run; 3 sets give 400.
        /// </summary>
        private int _progressMax = 100;
        /// <summary>
        /// This is the 1-based index of the property set being rendered. Generator_Progress uses it
        /// to offset a template's own progress into that set's 100-unit band.
        /// </summary>
        private int _progressStep;
        private const int PROGRESS_STEP_SIZE = 100;
        /// <summary>
        /// Static, so it counts runs across all instances; BeginGeneration raises it, EndGeneration
        /// lowers it and IsGenerating reads it.
        /// </summary>
        private static int _generationCounter;

        /// <summary>
        /// The read-only RegisteredOutputs wrapper views this list, so entries added by the event
        /// handlers show through it at once. Nothing here clears it, so outputs accumulate across
        /// runs on one instance.
        /// </summary>
        private List<OutputFile> _innerRegisteredOutputs;
        private ReadOnlyCollection<OutputFile> _registeredOutputs;
        public ReadOnlyCollection<OutputFile> RegisteredOutputs
        {
            get { return _registeredOutputs; }
        }

        /// <summary>
        /// Backs RegisteredReferences in the same way; Generator_ReferenceRegistered fills it.
        /// </summary>
        private List<string> _innerRegisteredReferences;
        private ReadOnlyCollection<string> _registeredReferences;
        public ReadOnlyCollection<string> RegisteredReferences
        {
            get { return _registeredReferences; }
        }

        /// <summary>
        /// This is passed to each template instance before rendering and to the async completion
        /// args; its keys compare ordinally, ignoring case.
        /// </summary>
        public NameValueCollection ContextData { get; set; }

        public event GeneratorCompleteEventHandler GeneratorComplete;
        public static event GenerateStartEventHandler GenerateStart;
        public static event GenerateEndEventHandler GenerateEnd;

        /// <summary>
        /// Unless the license allows SDK use, construction throws for an unrecognized publisher or
        /// an edition outside those allowed, before any state is set up.
        /// </summary>
        public ProjectCodeGenerator()
        {
            if (!CodeSmithLicense.AllowSDKFeature)
            {
                if (!CodeSmithLicense.ValidatePublisher(this))
                    throw new InvalidPublisherException();

                if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.All))
                    throw new FeatureNotAllowedException("CodeSmith Generator Project", "Standard");
            }

            _innerRegisteredOutputs = new List<OutputFile>();
            _registeredOutputs = new ReadOnlyCollection<OutputFile>(_innerRegisteredOutputs);

            _innerRegisteredReferences = new List<string>();
            _registeredReferences = new ReadOnlyCollection<string>(_innerRegisteredReferences);

            ContextData = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Generates code for all properties sets in the project
        /// </summary>
        /// <param name="xmlFilePath">The XML file path.</param>
        /// <returns>Returns true if the generation was successfull, otherwise false.</returns>
        public bool GenerateCode(string xmlFilePath)
        {
            // Any exception, whether from loading the file or escaping the generation, is reported
            // through the generator error event and yields false. A load failure means generation
            // never begins, so no start or end event is raised.
            try
            {
                CodeSmithProject project = CodeSmithProject.LoadFile(xmlFilePath);
                project.FileName = xmlFilePath;
                return GenerateCode(project);
            }
            catch (Exception ex)
            {
                OnGeneratorError(xmlFilePath, ex);
                return false;
            }
        }

        /// <summary>
        /// The project's default properties first, then the set's own over them, then the
        /// generator's Properties, which win.
        /// </summary>
        private void RestoreProperties(CodeTemplate codeTemplate, CodeSmithProject project, PropertySet propertySet, string workingDirectory)
        {
            // The project defaults are wrapped in a throwaway PropertySet so they go through the
            // same restore routine as the set's own values.
            codeTemplate.RestorePropertiesFromPropertySet(new PropertySet { Properties = project.DefaultProperties }, workingDirectory);
            codeTemplate.RestorePropertiesFromPropertySet(propertySet, workingDirectory, Properties);
        }

        /// <summary>
        /// Generates code for all properties sets in the project
        /// </summary>
        /// <param name="project">The project object.</param>
        /// <returns>Returns true if the generation was successfull, otherwise false.</returns>
        public bool GenerateCode(CodeSmithProject project)
        {
            // Saved so the finally block can restore it, since the working directory is
            // process-wide and is switched to the project's folder below.
            string currentDirectory = Environment.CurrentDirectory;
            string currentTemplateDirectory = Environment.CurrentDirectory;

            int succeeded = 0;
            int failed = 0;
            int skipped = 0;
            bool success = true;

            // Used only when writing the single merged output. Each template rendered into it
            // replaces this value, so the file gets the last such template's encoding, or UTF-8 if
            // none was rendered.
            Encoding encoding = Encoding.UTF8;
            StringWriter innerMergedOutput = new StringWriter();
            string outputName = string.Empty;

            // Raised before the try, so the EndGeneration in the finally block pairs with it on
            // every exit.
            BeginGeneration(project.FileName);
            Stopwatch generationTimer = Stopwatch.StartNew();

            try
            {
                // Without a file name, relative template and output paths resolve against the
                // caller's current directory.
                if (!string.IsNullOrEmpty(project.FileName))
                {
                    currentTemplateDirectory = Path.GetDirectoryName(Path.GetFullPath(project.FileName));
                    Environment.CurrentDirectory = currentTemplateDirectory;
                }

                // Lesser editions may run only single-set projects. With more sets, every set is
                // counted as failed and the finally block still reports the totals.
                if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.SDK | CodeSmithEditions.Server | CodeSmithEditions.Beta | CodeSmithEditions.ProfessionalTrial) && project.PropertySets.Count > 1)
                {
                    OnOutputString(string.Format("The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.generatorvendor.example/ or contact sales@generatorvendor.example.", "CodeSmith Generator Project w/Multiple Outputs", "Professional", CodeSmithLicense.LicenseName));
                    failed = project.PropertySets.Count;
                    return false;
                }

                _progressStep = 0;
                // For example, 4 property sets give a maximum of 500. The compile phase moves
                // progress through 10, 20 and up to 100, and after set k it reaches (k+1)*100.
                _progressMax = (project.PropertySets.Count + 1) * PROGRESS_STEP_SIZE;
                OnProgress(0, _progressMax);

                OnStatusChanged("Initializing...");
                if (Verbose)
                    OnOutputString("Generating project \"{0}\" outputs...\r\n", project.FileName);

                // Templates, paths and sets are read from the returned project, while StopOnError,
                // HasSingleOutput and FileName are read from the project passed in.
                CodeSmithProject processedProject = CodeSmithProject.ReplaceVariables(project);

                OnProgress(10, _progressMax);

                Dictionary<string, CodeTemplateCompiler> templateCompilers;
                // A compile error in any template aborts the whole run before rendering, and every
                // set is counted as failed.
                if (!CreateTemplateCompilers(processedProject, currentTemplateDirectory, out templateCompilers))
                {
                    failed = processedProject.PropertySets.Count;
                    return false;
                }

                OnProgress(PROGRESS_STEP_SIZE, _progressMax);

                // In single-output mode all renders share innerMergedOutput: the header comes
                // first, then each template's text in set order, then the footer.
                if (processedProject.HasSingleOutput && !string.IsNullOrEmpty(processedProject.SingleOutput.Header))
                    innerMergedOutput.Write(StringUtil.NormalizeLineEndings(processedProject.SingleOutput.Header));

                foreach (PropertySet propertySet in processedProject.PropertySets)
                {
                    try
                    {
                        _progressStep++;
                        // An unnamed set is identified by its 1-based position, because the step
                        // was incremented just above; the third set shows as '3'.
                        outputName = propertySet.Name ?? _progressStep.ToString();

                        // Disabled sets count as skipped; CreateTemplateCompilers also left their
                        // templates uncompiled.
                        if (!propertySet.Enabled)
                        {
                            OnStatusChanged(string.Format("Skipping output '{0}'...", outputName));

                            if (Verbose)
                                OnOutputString("Skipping output '{0}'...\r\n", outputName);

                            skipped++;

                            continue;
                        }

                        OnStatusChanged(string.Format("Rendering output '{0}'...", outputName));

                        if (Verbose)
                            OnOutputString("Rendering output '{0}'...\r\n", outputName);

                        string template = propertySet.Template;

                        // A set without its own template falls back to the project's default
                        // template path.
                        if (string.IsNullOrEmpty(template))
                            template = processedProject.DefaultTemplate.Path;

                        // Rooting the path matches the keys built by CreateTemplateCompilers, and
                        // the dictionary ignores case, so differently cased paths find the same
                        // compiler.
                        if (!Path.IsPathRooted(template))
                            template = Path.GetFullPath(Path.Combine(currentTemplateDirectory, template));

                        // CompileTemplate skipped a template file that did not exist without
                        // error, so it surfaces here as a per-output failure; with StopOnError the
                        // loop ends.
                        if (!templateCompilers.ContainsKey(template))
                        {
                            OnStatusChanged(string.Format("Failed to render output '{0}', path does not exist...", outputName));

                            if (Verbose)
                                OnOutputString("Failed to render output '{0}', path does not exist...\r\n", outputName);

                            failed++;
                            success = false;

                            if (project.StopOnError)
                                break;

                            continue;
                        }


                        if (String.IsNullOrEmpty(template))
                        {
                            OnOutputString("Missing template name for output '{0}'.", outputName);
                            continue;
                        }

                        // Each set gets its own instance from the compiler shared by all sets
                        // using that template. The handlers wired below route the instance's
                        // events into this generator.
                        CodeTemplate codeTemplate = templateCompilers[template].CreateInstance();

                        codeTemplate.SetContextData(ContextData);
                        codeTemplate.OutputRegistered += Generator_FileGenerated;
                        codeTemplate.PreOutputWritten += Generator_PreOutputWritten;
                        codeTemplate.Progress.OnProgress += Generator_Progress;
                        codeTemplate.ReferenceRegistered += Generator_ReferenceRegistered;

                        RestoreProperties(codeTemplate, processedProject, propertySet, currentTemplateDirectory);

                        string outputFileName = propertySet.Output;

                        // With no explicit Output, the name comes from the template instance after
                        // its properties were restored; relative names resolve against the project
                        // folder.
                        if (String.IsNullOrEmpty(outputFileName))
                            outputFileName = codeTemplate.GetFileName();

                        if (!Path.IsPathRooted(outputFileName))
                            outputFileName = Path.GetFullPath(Path.Combine(currentTemplateDirectory, outputFileName));
                        
                        // A merge type needs an allowed edition and must resolve to a type.
                        // Otherwise an error is reported and the set is left via continue. It then
                        // counts as neither succeeded nor failed, the success flag is untouched
                        // and the progress update at the end of the loop is not reached.
                        bool useMergeStrategy = !String.IsNullOrEmpty(propertySet.MergeType);
                        IMergeStrategy strategy = null;
                        if (useMergeStrategy && CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.SDK | CodeSmithEditions.Server | CodeSmithEditions.Beta | CodeSmithEditions.ProfessionalTrial))
                        {
                            Type mergeType = Util.GetMergeType(propertySet.MergeType);
                            if (mergeType != null)
                            {
                                // The strategy is created by reflection and initialized with the
                                // set's MergeInit text before rendering.
                                strategy = (IMergeStrategy) Activator.CreateInstance(mergeType);
                                strategy.Init(propertySet.MergeInit);
                            }
                            else
                            {
                                string message = string.Format("Output {0}:  Invalid merge type specified {1}.", outputName,
                                                               propertySet.MergeType);
                                OnGeneratorError(project.FileName, false, 1, message, 0, 0);
                                continue;
                            }
                        }
                        else if(useMergeStrategy)
                        {
                            string message = string.Format("Output {0}:  The merge feature requires a CodeSmith Professional license.", outputName);
                            OnGeneratorError(project.FileName, false, 1, message, 0, 0);
                            continue;
                        }

                        // OutputType picks the sink. None renders and discards the text, Trace
                        // renders to a trace writer, and any other type writes a file or appends
                        // to the merged output.
                        switch (codeTemplate.CodeTemplateInfo.OutputType)
                        {
                            case CodeTemplateOutputType.None:
                                codeTemplate.RenderToString();
                                break;
                            case CodeTemplateOutputType.Trace:
                                codeTemplate.Render(new Core.Diagnostics.TraceTextWriter("Template"));
                                break;
                            default:
                                // When the project has a single output, merge strategies and the
                                // set's own output path are not used; the text goes into the
                                // shared writer.
                                if (project.HasSingleOutput)
                                {
                                    encoding = codeTemplate.GetEncoding();

                                    codeTemplate.Render(innerMergedOutput);
                                }
                                else if (strategy != null)
                                    codeTemplate.RenderToFile(outputFileName, strategy);
                                else
                                    codeTemplate.RenderToFile(outputFileName, true);
                                break;
                        }

                        succeeded++;
                    }
                    catch (FileLoadException ex)
                    {
                        string message = string.Format("Output {0}:  Error loading assembly {1}.  Please make sure that you re-compile any custom assemblies against the current version of CodeSmith.", outputName, ex.FileName);
                        OnGeneratorError(project.FileName, false, 1, message, 0, 0);
                        OnOutputString("Unable to render output {0}, skipping...\r\n", _progressStep);
                        success = false;
                        failed++;
                    }
                    catch (Exception ex)
                    {
                        OnGeneratorError(project.FileName, ex);
                        OnOutputString("Unable to render output {0}, skipping...\r\n", outputName);
                        success = false;
                        failed++;
                    }

                    // Moves progress to the end of this set's band; after the second of four sets
                    // this is 300 of 500.
                    OnProgress((_progressStep + 1) * PROGRESS_STEP_SIZE, _progressMax);

                    // With StopOnError, any failure, including one caught above, ends the loop.
                    // The single output below is still written with whatever was rendered so far.
                    if (project.StopOnError && failed > 0)
                        break;
                }

                if (processedProject.HasSingleOutput)
                {
                    if (!String.IsNullOrEmpty(processedProject.SingleOutput.Footer))
                        innerMergedOutput.Write(StringUtil.NormalizeLineEndings(processedProject.SingleOutput.Footer));
                    
                    // The path is resolved against the project folder unless it is already rooted.
                    // Subscribers to PreOutputWritten can cancel the write.
                    string path = Path.GetFullPath(Path.Combine(currentTemplateDirectory, processedProject.SingleOutput.Path));

                    OutputCancelEventArgs ocea = new OutputCancelEventArgs(path);
                    OnPreOutputWritten(ocea);
                    if (!ocea.Cancel)
                    {
                        // An existing file at the path is overwritten. The path is then added to
                        // the registered outputs without the duplicate check that
                        // Generator_FileGenerated applies.
                        File.WriteAllText(path, innerMergedOutput.GetStringBuilder().ToString(), encoding);
                        OnStatusChanged(string.Format("  Single Output: {0}", path));
                        if (Verbose)
                            OnOutputString("  Single Output: {0}", path);
                        _innerRegisteredOutputs.Add(path);
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so the totals, full progress,
                // the end event and the restored working directory are always produced.
                OnStatusChanged(string.Format("Done rendering outputs: {0} succeeded, {1} failed, {2} skipped ({3}ms).", succeeded, failed, skipped, generationTimer.Elapsed.TotalMilliseconds.ToString("0")));
                OnOutputString("Done rendering outputs: {0} succeeded, {1} failed, {2} skipped ({3}ms).\r\n", succeeded, failed, skipped, generationTimer.Elapsed.TotalMilliseconds.ToString("0"));

                OnProgress(_progressMax, _progressMax);

                EndGeneration(project.FileName);

                Environment.CurrentDirectory = currentDirectory;
            }

            return success;
        }

        /// <summary>
        /// Generates code for all properties sets in the project.
        /// </summary>
        /// <param name="xmlFilePath">The XML file path.</param>
        /// <param name="xmlFragment">The XML fragment.</param>
        /// <returns>Returns true if the generation was successfull, otherwise false.</returns>
        public bool GenerateCode(string xmlFilePath, string xmlFragment)
        {
            try
            {
                CodeSmithProject project = CodeSmithProject.LoadFromString(xmlFragment);
                project.FileName = xmlFilePath;
                return GenerateCode(project);
            }
            catch (Exception ex)
            {
                OnGeneratorError(xmlFilePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Generates code for all properties sets in the project.
        /// </summary>
        /// <param name="xmlFilePath">The XML file path.</param>
        public void GenerateCodeAsync(string xmlFilePath)
        {
            GeneratePrivateCodeAsync(xmlFilePath);
        }

        /// <summary>
        /// Generates code for all properties sets in the project.
        /// </summary>
        /// <param name="project">The project object.</param>
        public void GenerateCodeAsync(CodeSmithProject project)
        {
            GeneratePrivateCodeAsync(project);
        }

        /// <summary>
        /// Generates code for all properties sets in the project.
        /// </summary>
        /// <param name="xmlFilePath">The XML file path.</param>
        /// <param name="xmlFragment">The XML fragment.</param>
        public void GenerateCodeAsync(string xmlFilePath, string xmlFragment)
        {
            // Parsing happens synchronously on the caller's thread. A parse failure raises
            // GeneratorComplete with the exception on that same thread, and no worker thread is
            // started.
            try
            {
                CodeSmithProject project = CodeSmithProject.LoadFromString(xmlFragment);
                project.FileName = xmlFilePath;
                GenerateCodeAsync(project);
            }
            catch (Exception ex)
            {
                GeneratorCompleteEventArgs complete = new GeneratorCompleteEventArgs(ex);
                OnGeneratorComplete(complete);
            }
        }

        /// <summary>
        /// Each call pairs with EndGeneration for one run, so nested or parallel runs keep the
        /// counter above zero until all have ended; the static events carry a null sender.
        /// </summary>
        internal static void BeginGeneration(string fileName)
        {
            _generationCounter++;

            if (GenerateStart != null)
                GenerateStart(null, new GenerateStartEventArgs(fileName));
        }

        protected virtual void OnGeneratorComplete(GeneratorCompleteEventArgs e)
        {
            if (GeneratorComplete != null)
                GeneratorComplete(this, e);
        }

        internal static void EndGeneration(string fileName)
        {
            // Clamped at zero so an unmatched end cannot make the counter negative.
            _generationCounter = (_generationCounter > 0 ? _generationCounter - 1 : 0);

            if (GenerateEnd != null)
                GenerateEnd(null, new GenerateEndEventArgs(fileName));
        }

        /// <summary>
        /// Gets a value indicating whether this instance is generating.
        /// </summary>
        public static bool IsGenerating
        {
            get { return _generationCounter > 0; }
        }

        /// <summary>
        /// Raises the PreOutputWritten event.
        /// </summary>
        private void Generator_PreOutputWritten(object sender, OutputCancelEventArgs e)
        {
            OnPreOutputWritten(e);
        }

        /// <summary>
        /// Creates the template compliers.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="currentProjectPath">The current project path.</param>
        private bool CreateTemplateCompilers(CodeSmithProject project, string currentProjectPath, out Dictionary<string, CodeTemplateCompiler> templateCompilers)
        {
            // Compiles each distinct template once, the default first and then each enabled set's
            // own template. It returns false at the first template with compile errors, leaving
            // the dictionary partly filled.
            Stopwatch totalCompileTimer = Stopwatch.StartNew();

            // create CodeTemplateCompilers
            templateCompilers = new Dictionary<string, CodeTemplateCompiler>(StringComparer.CurrentCultureIgnoreCase);

            //Compile the default template
            if (project.HasDefaultTemplate)
            {
                string templatePath = project.DefaultTemplate.Path;

                //Convert to full path
                if (!Path.IsPathRooted(templatePath))
                    templatePath = Path.GetFullPath(Path.Combine(currentProjectPath, templatePath));

                if (!CompileTemplate(templatePath, templateCompilers)) 
                    return false;
            }

            OnProgress(20, _progressMax);

            //Compile all of the template paths in the collection
            for (int i = 0; i < project.PropertySets.Count; i++)
            {
                if (project.PropertySets[i].Enabled)
                {
                    PropertySet propertySet = project.PropertySets[i];

                    string templatePath = propertySet.Template;

                    if (!String.IsNullOrEmpty(templatePath))
                    {
                        //Convert to full path
                        if (!Path.IsPathRooted(templatePath))
                            templatePath = Path.GetFullPath(Path.Combine(currentProjectPath, templatePath));

                        if (!CompileTemplate(templatePath, templateCompilers))
                            return false;
                    }

                    // Progress runs from 20 to 100 across the sets using integer math, and 80 /
                    // count is truncated first. With 3 sets the values are 46, 72 and 98, and
                    // disabled sets report nothing.
                    OnProgress((80 / project.PropertySets.Count * (i + 1)) + 20, _progressMax);
                }
            }

            if (Verbose)
                OnOutputString("Template compilation succeeded. ({0} ms)\r\n", totalCompileTimer.Elapsed.TotalMilliseconds.ToString("0"));

            return true;
        }

        /// <summary>
        /// Compiles the template.
        /// </summary>
        /// <param name="templatePath">The template path.</param>
        /// <param name="templateCompilers">The template compilers.</param>
        private bool CompileTemplate(string templatePath, Dictionary<string, CodeTemplateCompiler> templateCompilers)
        {
            if (templatePath == null)
                throw new ArgumentNullException("templatePath", "Template path to compile is null");

            if (templateCompilers == null)
                throw new ArgumentNullException("templateCompilers", "Template compiler collection is null");

            // A path already compiled is reused. A missing file returns true without adding a
            // compiler, leaving the failure to the render loop's lookup.
            if (templateCompilers.ContainsKey(templatePath)) return true;
            if (!File.Exists(templatePath)) return true;

            // The compiler takes the generator's Debug and KeepTempFiles settings.
            CodeTemplateCompiler compiler = new CodeTemplateCompiler(templatePath) {Debug = Debug, KeepTempFiles = KeepTempFiles};

            FileInfo templateFileInfo = new FileInfo(templatePath);

            OnStatusChanged(String.Format("Compiling template \"{0}\"...", templateFileInfo.Name));
            if (Verbose)
                OnOutputString("Compiling template \"{0}\"...\r\n", templatePath);

            compiler.Compile();

            // Compile errors are written out and make the whole run fail; only successful
            // compilers are stored.
            if (compiler.Errors.Count > 0)
            {
                OnOutputString("Template compilation failed.\r\n");
                OutputCompilerErrors(compiler.Errors);

                return false;
            }

            templateCompilers.Add(templatePath, compiler);

            return true;
        }

        private void GeneratePrivateCodeAsync(object arg)
        {
            // Returns at once, with the work running on a new STA thread rather than a pool
            // thread. As a foreground thread it keeps the process alive until done, and the result
            // arrives only through GeneratorComplete, raised on that thread.
            Thread generatorThread = new Thread(GenerateCodeThread) {Name = "CodeSmithGeneratorThread"};

            generatorThread.SetApartmentState(ApartmentState.STA);

            generatorThread.Start(arg);
        }

        /// <summary>
        /// Generates the code thread.
        /// </summary>
        private void GenerateCodeThread(object state)
        {
            GeneratorCompleteEventArgs complete;
            string fileName = string.Empty;

            try
            {
                bool success;
                // The state is either a project or, for the path overload, a file path string.
                if (state is CodeSmithProject)
                {
                    success = GenerateCode((CodeSmithProject) state);
                    fileName = ((CodeSmithProject) state).FileName;
                }
                else
                {
                    success = GenerateCode(state.ToString());

                    if(!String.IsNullOrEmpty(state.ToString()))
                        fileName = state.ToString();
                }

                // The completion args receive the live read-only views of outputs and references,
                // plus the context data.
                complete = new GeneratorCompleteEventArgs(success, _registeredOutputs, _registeredReferences, fileName);
                complete.SetContextData(ContextData);
            }
            catch (Exception ex)
            {
                // Any exception becomes an error completion, so GeneratorComplete is raised once
                // per async run either way.
                complete = new GeneratorCompleteEventArgs(ex);
            }

            OnGeneratorComplete(complete);
        }

        /// <summary>
        /// Step the progress bar based off of the steps and the progress of the current file.
        /// </summary>
        private void Generator_Progress(object sender, ProgressEventArgs e)
        {
            // Scales the template's own progress into 100 units and offsets it by the current
            // set's band. Value 30 of 60 during the second set gives 200 + 50 = 250.
            int value = e.Value * PROGRESS_STEP_SIZE / e.MaximumValue;
            value = (_progressStep * PROGRESS_STEP_SIZE) + value;

            OnProgress(value, _progressMax);
        }

        /// <summary>
        /// Repeated registrations of the same file return before the license check, so only a
        /// second distinct output trips it for lesser editions. The exception is thrown inside the
        /// template's event.
        /// </summary>
        private void Generator_FileGenerated(object sender, OutputRegisteredEventArgs e)
        {
            if (_innerRegisteredOutputs.Contains(e.OutputFile))
                return;

            if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.SDK | CodeSmithEditions.Server | CodeSmithEditions.Beta | CodeSmithEditions.ProfessionalTrial) && _innerRegisteredOutputs.Count > 0)
                throw new FeatureNotAllowedException("CodeSmith Generator Project w/Multiple Outputs", "Professional");

            _innerRegisteredOutputs.Add(e.OutputFile);

            FileInfo fileInfo = new FileInfo(e.OutputFile);

            OnStatusChanged(String.Format("Generated file \"{0}\"...", fileInfo.Name));
            if (Verbose)
                OnOutputString("  Generated: {0}", e.OutputFile);
        }

        /// <summary>
        /// Keeps each reference name once, in first-registered order, whichever template or set
        /// registered it.
        /// </summary>
        private void Generator_ReferenceRegistered(object sender, ItemRegisteredEventArgs e)
        {
            if (_innerRegisteredReferences.Contains(e.ItemName))
                return;

            _innerRegisteredReferences.Add(e.ItemName);
        }
    }
}
