/*
 * Runs CodeSmith project generation for the selected item and merges the results back into the
 * Visual Studio solution. Invoke checks the license and refuses to start while another run holds
 * the static domain. It then saves everything and creates a separate domain holding a
 * ProjectCodeGenerator, whose events pass through a GenerateOutputsCallback relay to this
 * command's handlers before generation starts asynchronously. The handlers write status text,
 * output lines and errors, cancel writes to files already in the solution that cannot be edited,
 * and record template progress. On completion they add the registered outputs and references to
 * the project, and the domain is always released. A UI timer merges fixed setup steps out of 100
 * with template progress into the status bar and stops once both reach their totals.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using CodeSmith.Engine;
using CodeSmith.Engine.Diagnostics;
using CodeSmith.VisualStudio.Package.Services;
using EnvDTE;
using EnvDTE80;

namespace CodeSmith.VisualStudio.Package.Commands
{
    /// <summary>
    /// Relays each generator event raised through the base class callbacks to a public delegate
    /// field, with the relay as sender; an event with no handler attached is dropped.
    /// </summary>
    internal class GenerateOutputsCallback : GeneratorEventsCallbackBase
    {
        public GeneratorCompleteEventHandler GenerateComplete;
        public GeneratorErrorEventHandler GeneratorError;
        public MessageEventHandler OutputString;
        public OutputCancelEventHandler PreOutputWritten;
        public GeneratorProgressEventHandler Progress;
        public MessageEventHandler StatusChanged;

        protected override void InternalOutputStringCallback(object sender, MessageEventArgs e)
        {
            if (OutputString != null)
                OutputString.Invoke(this, e);
        }

        protected override void InternalStatusChangedCallback(object sender, MessageEventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged.Invoke(this, e);
        }

        protected override void InternalProgressCallback(object sender, GeneratorProgressEventArgs e)
        {
            if (Progress != null)
                Progress.Invoke(this, e);
        }

        protected override void InternalGeneratorErrorCallback(object sender, GeneratorErrorEventArgs e)
        {
            if (GeneratorError != null)
                GeneratorError.Invoke(this, e);
        }

        protected override void InternalGenerateCompleteCallback(object sender, GeneratorCompleteEventArgs e)
        {
            if (GenerateComplete != null)
                GenerateComplete.Invoke(this, e);
        }

        protected override void InternalPreOutputWrittenCallback(object sender, OutputCancelEventArgs e)
        {
            if (PreOutputWritten != null)
                PreOutputWritten.Invoke(this, e);
        }

        /// <summary>
        /// A null lease means the remoting lifetime service never expires this object while the
        /// generator in the other domain holds it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

	[Serializable]
	public class GenerateOutputsCommand : ProjectContextCommandBase
	{
        /// <summary>
        /// Static, so only one run holds a domain at a time. It is disposed and cleared when
        /// generation completes.
        /// </summary>
        private static CodeSmithDomainFactory _codeSmithDomain;

		private GenerateOutputsCallback _callback;
        /// <summary>
        /// Counts nodes collapsed so far in one CollapseItems pass, so the walk can stop once every
        /// requested item has been handled.
        /// </summary>
        private int _collapseCount;
        private ProjectCodeGenerator _generator;
		/// <summary>
		/// Both output options are read at the start of each run and consulted later by the
		/// completion handler.
		/// </summary>
		private bool _hideOutput;
		private bool _includeOutput;
        /// <summary>
        /// Setup progress, measured out of _otherProgressTotal, which is reset to 100 on every run.
        /// </summary>
        private int _otherProgress;
        private int _otherProgressTotal = 100;
		private System.Windows.Forms.Timer _progressTimer;
		/// <summary>
		/// Template progress as last reported by the generator; the timer adds it to the setup
		/// progress.
		/// </summary>
		private int _templateProgress;
		private int _templateProgressTotal;

		public GenerateOutputsCommand(CommandID id) : base(id) {}

        /// <summary>
        /// Created on first access and then reused by every run of this command instance, so the
        /// command's handlers are attached to the relay only once.
        /// </summary>
        internal GenerateOutputsCallback Callback
        {
            get
            {
                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Callback: Callback Start.");
                if (_callback == null)
                {
                    Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Callback: Registering Callbacks.");
                    try
                    {
                        _callback = new GenerateOutputsCallback();
                        _callback.GeneratorError += generator_GeneratorError;
                        _callback.OutputString += generator_OutputString;
                        _callback.Progress += generator_Progress;
                        _callback.StatusChanged += generator_StatusChanged;
                        _callback.GenerateComplete += generator_GeneratorComplete;
                        _callback.PreOutputWritten += generator_PreOutputWritten;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Callback Exception: " + ex.Message);
                        Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Callback Inner Exception: " + ex.InnerException);
                        throw;
                    }
                    Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Callback: Callbacks Registered.");
                }
                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Callback: Callback End.");
                return _callback;
            }
        }

	    public override void Invoke()
		{
            Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(): Start.");
            // A null argument makes the run use the single-argument GenerateCodeAsync overload.
            Invoke(null, IntPtr.Zero);
            Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(): End.");
		}

	    public override void Invoke(object inArg, IntPtr outArg)
        {
            try
            {
                if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.PRODUCTION))
                {
                    string error = string.Format("The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.vendor.example/ or contact sales@vendor.example.",
                        "CodeSmith Visual Studio integration",
                        "Professional",
                        CodeSmithLicense.GetLicenseName()
                        );
                    System.Windows.Forms.MessageBox.Show(error, "CodeSmith Visual Studio integration", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }
            }
            catch(Exception ex)
            {
                ServiceFactory.Logging.WriteError(ex);
                return;
            }

            Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): Start.");
            try
            {
                // The domain field is static, so a run from any instance blocks a new one until
                // ReleaseDomain clears it.
                if (_codeSmithDomain != null)
                    return;

                // Unsaved edits are saved before anything else; the generator is given only file
                // paths.
                ProjectService.SaveAll();

                _includeOutput = ProjectService.ShouldIncludeOutputs();
                _hideOutput = ProjectService.ShouldHideOutputs();
                ServiceFactory.Logging.Clear();
                // Template totals start at 0 until the first Progress event, so early on the bar
                // reads, for example, 50 of 100 after the generator is wired up.
                _otherProgressTotal = 100; 
                _otherProgress = 0;
                _templateProgressTotal = 0;
                _templateProgress = 0;

                // The timer is created once and restarted each run; a Windows Forms timer ticks on
                // the UI thread, here every 100 ms.
                if (_progressTimer == null)
                {
                    _progressTimer = new System.Windows.Forms.Timer();
                    _progressTimer.Interval = 100;
                    _progressTimer.Tick += progressTimer_Tick;
                }
                _progressTimer.Start();

                ProjectItem projectItem = ProjectService.GetFirstSelectedItem();
                if(projectItem == null)
                    return;

                // Items of this kind are checked only for their own file; for any other kind,
                // their child items' files are added to the edit check.
                bool isCodeSmithProject = projectItem.Kind == "{66A26722-8FB5-11D2-AA7E-00C04F688DDE}";

                var fileNames = new List<String>();
                // FileNames is 1-based in the automation model, so index 1 is the item's first
                // file path.
                fileNames.Add(projectItem.FileNames[1]);

                if (!isCodeSmithProject && projectItem.ProjectItems != null)
                {
                    foreach (ProjectItem item in projectItem.ProjectItems)
                        fileNames.Add(item.FileNames[1]);
                }

                // Generation stops here when ProjectService reports that any of the collected
                // files cannot be edited.
                if(!ProjectService.CanEditFile(fileNames.ToArray()))
                    return;

                // Setup milestones are fixed at 5, 10 and 50 out of 100; the completion handler
                // jumps straight to the total.
                _otherProgress = 5;

                string cspFile = projectItem.FileNames[1];
                _otherProgress = 10;

                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): Creating new CodeSmithDomainFactory.");
                // Each run gets a fresh domain, and the generator is created inside it; this
                // command only hears from it through Callback.
                _codeSmithDomain = new CodeSmithDomainFactory("VisualStudioCodeSmithDomain");
                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): Created new CodeSmithDomainFactory.");

                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): Creating Instance of ProjectCodeGenerator.");
                _generator = _codeSmithDomain.CreateInstance<ProjectCodeGenerator>();
                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): Created Instance of ProjectCodeGenerator.");

                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): Registering Callbacks.");
                // Each generator is a new instance, so its events are wired on every run, always
                // to the single shared relay.
                _generator.Progress += Callback.ProgressCallback;
                _generator.OutputString += Callback.OutputStringCallback;
                _generator.GeneratorError += Callback.GeneratorErrorCallback;
                _generator.StatusChanged += Callback.StatusChangedCallback;
                _generator.GeneratorComplete += Callback.GenerateCompleteCallback;
                _generator.PreOutputWritten += Callback.PreOutputWrittenCallback;
                Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): Callbacks Registered.");

                _otherProgress = 50;

                // Only a string argument is passed on to the generator as a second argument; any
                // other non-null argument is ignored.
                if (inArg != null && inArg is string)
                {
                    _generator.GenerateCodeAsync(cspFile, (string)inArg);
                }
                else
                {
                    _generator.GenerateCodeAsync(cspFile);
                }
            }
            catch(Exception ex)
            {
                // On failure both progress values are forced to their totals so the next timer
                // tick finishes and stops the bar, and the domain is released so a later Invoke
                // can start.
                _otherProgress = _otherProgressTotal;
                _templateProgress = _templateProgressTotal;
                ReleaseDomain();

                ServiceFactory.Logging.WriteError(ex);
            }
            Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.Invoke(object, IntPtr): End.");
		}

        /// <summary>
        /// Handles the end of a run. Each early return only skips adding outputs, because the
        /// finally block always completes the progress and releases the domain.
        /// </summary>
        private void generator_GeneratorComplete(object sender, GeneratorCompleteEventArgs e)
        {
            Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.generator_GeneratorComplete: Start.");
            try
            {
                try
                {
                    if (e == null)
                        return;
                    if (e.Error != null)
                    {
                        ServiceFactory.Logging.WriteError(e.Error.GetBaseException());
                        return;
                    }
                    
                    // Outputs are merged only when the include option was on at the start of the
                    // run, generation succeeded, outputs were registered and the project file
                    // still exists on disk.
                    if (!_includeOutput)
                        return;

                    if (!e.Result || e.RegisteredOutputs == null || e.RegisteredOutputs.Count == 0)
                        return;

                    if (string.IsNullOrEmpty(e.ProjectFile) || !File.Exists(e.ProjectFile))
                        return;

                    Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.generator_GeneratorComplete: Get selected project.");
                    ProjectItem selectedItem = GetItemFromGeneratedCodeSmithProject(e.ProjectFile);
                    // The project file is looked up in the solution; nothing is added when it is
                    // missing or is of the same kind that Invoke singles out.
                    if (selectedItem == null || selectedItem.Kind == "{66A26722-8FB5-11D2-AA7E-00C04F688DDE}")
                        return;

                    Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.generator_GeneratorComplete: Get containting project.");
                    Project project = selectedItem.ContainingProject;
                    if (project == null)
                        return;

                    // With the hide option on, outputs are nested under the selected item;
                    // otherwise AddItems places them using each output's DependentUpon.
                    if (_hideOutput)
                    {
                        AddHiddenItems(e.RegisteredOutputs, selectedItem, project);
                    }
                    else
                    {
                        AddItems(e.RegisteredOutputs, selectedItem, project);
                    }

                    Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.generator_GeneratorComplete: Adding references.");
                    // References are added only after the items, and only for projects that expose
                    // a VSProject.
                    AddReferences(e.RegisteredReferences, project);
                    Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.generator_GeneratorComplete: Added references.");
                }
                catch (NotImplementedException ex )
                {
                    ServiceFactory.Logging.WriteError(ex, "The current Visual Studio project type hasn't implemented 'ContainingProject'. Please contact the creator of this Visual Studio project type for more information.", false);
                    return;
                }
                catch (Exception ex)
                {
                    ServiceFactory.Logging.WriteError(ex);
                }
            }
            finally
            {
                _otherProgress = _otherProgressTotal;
                _templateProgress = _templateProgressTotal;
                ReleaseDomain();
            }
            Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "GenerateOutputsCommand.generator_GeneratorComplete: End.");
        }

        /// <summary>
        /// Clears the run's domain before unloading it: the unload can end the calling thread when
        /// it is the generator's, and the next run starts only once the field is null.
        /// </summary>
        private static void ReleaseDomain()
        {
            var codeSmithDomain = _codeSmithDomain;
            _codeSmithDomain = null;
            if (codeSmithDomain != null)
                codeSmithDomain.Dispose();
        }

        /// <summary>
        /// Returns the solution item for the given file, or null when the solution has no such
        /// item.
        /// </summary>
        private static ProjectItem GetItemFromGeneratedCodeSmithProject(string cspFileName)
        {
            Solution sln = ServiceFactory.Application.Solution;
            ProjectItem selectedItem = sln.FindProjectItem(cspFileName);
            if (selectedItem != null)
            {
                return selectedItem;
            }
            return null;
        }

        /// <summary>
        /// Projects whose automation object is not a VSProject get no references. A failure on one
        /// reference is logged, and the loop goes on with the others.
        /// </summary>
        private void AddReferences(ICollection<String> references, Project project)
        {
            var vsProject = project.Object as VSLangProj.VSProject;
            if(vsProject == null)
                return;

            foreach (string reference in references)
            {
                try
                {
                    if(!HasReference(vsProject, reference))
                        vsProject.References.Add(reference);
                }
                catch
                {
                    ServiceFactory.Logging.WriteError("Could not add the reference '{0}' to the project.", reference);
                }
            }
        }

        /// <summary>
        /// Compares by name without regard to case. A rooted path or a .dll name is reduced to its
        /// file name without extension, so "C:\lib\Foo.dll" matches a reference named "foo"; any
        /// other string is compared whole.
        /// </summary>
        private bool HasReference(VSLangProj.VSProject vsProject, string reference)
        {
            foreach (VSLangProj.Reference r in vsProject.References)
            {
                bool isFile = (Path.IsPathRooted(reference) || string.Equals(".dll", Path.GetExtension(reference), StringComparison.OrdinalIgnoreCase));
                string name = isFile ? Path.GetFileNameWithoutExtension(reference) : reference;

                if (string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each output path to its existing solution item; outputs not yet in the solution are
        /// left out, so callers can tell new files from existing ones. Keys use default string
        /// comparison, so later lookups must match the path exactly, including case.
        /// </summary>
        private Dictionary<string, ProjectItem> FindAllOutputs(ICollection<OutputFile> outputs)
        {
            Solution sln = ServiceFactory.Application.Solution;
            var allItems = new Dictionary<string, ProjectItem>();

            ProjectItem item;
            foreach (OutputFile output in outputs)
            {
                item = sln.FindProjectItem(output);
                if (item != null)
                    allItems.Add(output, item);
            }

            return allItems;
        }

        /// <summary>
        /// A new output is nested under the selected item when it sits in the same directory as
        /// that item's file, and goes to the project root otherwise. Example: for C:\p\a.csp,
        /// C:\p\a.cs is nested and C:\p\gen\b.cs goes to the root.
        /// </summary>
        private void AddHiddenItems(ICollection<OutputFile> outputs, ProjectItem selectedItem, Project project)
        {
            var allItems = FindAllOutputs(outputs);
            
            string selectedItemFullPath = selectedItem.FileNames[1];
            string selectedItemDir = Path.GetDirectoryName(selectedItemFullPath);

            foreach (OutputFile output in outputs)
            {
                string outputDir = Path.GetDirectoryName(output);
                bool isNestedUnderCSPFile = selectedItemDir.Equals(outputDir, StringComparison.OrdinalIgnoreCase);
                ProjectItem item;

                if (!allItems.TryGetValue(output, out item))
                {
                    if (isNestedUnderCSPFile)
                    {
                        item = AddFromFile(selectedItem.ProjectItems, output);
                    }
                    else
                    {
                        item = AddFromFile(project.ProjectItems, output);
                    }
                }
                else if (!ReferenceEquals(item.Collection.Parent, selectedItem))
                {
                    // its already been added so remove from the project
                    item.Remove();

                    // make sure the item is nested under the selected item
                    item = AddFromFile(selectedItem.ProjectItems, output);
                }
                SyncProjectItemMetaData(output, item);
            }
        }

        /// <summary>
        /// Splits outputs into independent files and those with a DependentUpon path. Dependents
        /// are placed first, under their parent's item, and any parent handled there is removed
        /// from the independent list so its metadata is synced only once. The independent files
        /// that remain go to the project root.
        /// </summary>
        private void AddItems(ICollection<OutputFile> outputs, ProjectItem selectedItem, Project project)
        {
            var allItems = FindAllOutputs(outputs);

            var allOutputs = new List<OutputFile>();
            var dependents = new List<OutputFile>();

            foreach (OutputFile output in outputs)
            {
                if (string.IsNullOrEmpty(output.DependentUpon))
                {
                    allOutputs.Add(output);
                }
                else
                {
                    dependents.Add(output);
                }
            }

            foreach (OutputFile child in dependents)
            {
                ProjectItem parent;
                ProjectItem item;

                // When the parent is not yet in the solution, it is added at the project root, but
                // only if its file exists; otherwise parent stays null and the child goes to the
                // project root.
                if (!allItems.TryGetValue(child.DependentUpon, out parent))
                {
                    if (File.Exists(child.DependentUpon))
		            {
			            parent = AddFromFile(project.ProjectItems, child.DependentUpon);
		            }
                }

                if (!allItems.TryGetValue(child, out item))
                {
                    if (parent == null)
                    {
                        item = AddFromFile(project.ProjectItems, child);
                    }
                    else
                    {
                        item = AddFromFile(parent.ProjectItems, child);
                    }
                }
                else if (parent != null && !ReferenceEquals(item.Collection.Parent, parent))
                {
                    // its already been added so remove from the project
                    item.Remove();

                    item = AddFromFile(parent.ProjectItems, child);
                }
                
                SyncProjectItemMetaData(child, item);

                if (parent != null)
                {
                    // The parent's OutputFile is matched on exact OutputFileName equality with the
                    // child's DependentUpon path.
                    OutputFile parentItem = allOutputs.Find(o => o.OutputFileName == child.DependentUpon);
                    if (parentItem != null)
                    {
                        SyncProjectItemMetaData(parentItem, parent);
                        allOutputs.Remove(parentItem);
                    }
                }
            }

            foreach (var parent in allOutputs)
            {
                ProjectItem parentItem;
                if (!allItems.TryGetValue(parent, out parentItem))
                {
                    // Independent outputs whose file is missing stay null, and the sync call that
                    // follows ignores null.
                    if (File.Exists(parent))
                    {
                        parentItem = AddFromFile(project.ProjectItems, parent);
                    }
                }
                SyncProjectItemMetaData(parent, parentItem);
            }
        }

        /// <summary>
        /// Returns null for a null collection, an empty name or a failed add. The logged message
        /// depends on the exception text: the three duplicate-file messages point to the output
        /// path, and anything else is reported as an unsupported project type.
        /// </summary>
        private ProjectItem AddFromFile(ProjectItems items, string fileName)
        {
            if (items == null || String.IsNullOrEmpty(fileName))
                return null;

            ProjectItem item = null;

            try
            {
                item = items.AddFromFile(fileName);
            }
            catch (Exception ex)
            {
                string message = "This project type is not supported. Please contact support for more information.";
                if (ex.Message.Contains("A project cannot have more than one link to the same file.") || ex.Message.Contains("There is already a linked file in this folder with the same name.") || ex.Message.Contains("There is already a file of the same name in this folder."))
                {
                    message = "Please check the output properties file path.";
                }
                ServiceFactory.Logging.WriteError(ex, message, false);
            }

            return item;
        }

        /// <summary>
        /// Copies each metadata entry onto the item property of the same name. A key that cannot be
        /// set is logged on its own, and the remaining keys are still applied.
        /// </summary>
        private void SyncProjectItemMetaData(OutputFile output, ProjectItem item)
        {
            if (output == null || item == null)
                return;

            foreach (string key in output.Metadata.Keys)
            {
                try
                {
                    Property prop = item.Properties.Item(key);
                    if (prop != null)
                        prop.Value = output.Metadata[key];
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format("Error setting property '{0}' on project item '{1}'.", key, item.Name);
                    ServiceFactory.Logging.WriteError(ex, errorMessage);
                }
            }
        }
        /// <summary>
        /// Walks Solution Explorer from its root and collapses the nodes whose Object is one of the
        /// given items. The counter is reset on each call.
        /// </summary>
        private void CollapseItems(IList<ProjectItem> items)
		{
			try
			{
				DTE2 dte2 = (DTE2) ServiceFactory.Application;
				UIHierarchy solExplorer = dte2.ToolWindows.SolutionExplorer;
				UIHierarchyItems root = solExplorer.UIHierarchyItems;
				_collapseCount = 0;
				CollapseItems(root, items);
			}
			catch(Exception ex)
			{
                ServiceFactory.Logging.WriteError(ex);
			}
		}

        /// <summary>
        /// Depth-first: children are searched before the node itself, and the loop stops once the
        /// counter equals the number of items.
        /// </summary>
        private void CollapseItems(UIHierarchyItems hItems, IList<ProjectItem> items)
		{
			if(hItems == null || items == null)
				return;

			foreach (UIHierarchyItem hItem in hItems)
			{
                if (_collapseCount == items.Count)
                    break;

				CollapseItems(hItem.UIHierarchyItems, items);

				if(hItem.Object is ProjectItem)
				{
					foreach(ProjectItem item in items)
					{
                        if (!ReferenceEquals(hItem.Object, item))
							continue;

						hItem.UIHierarchyItems.Expanded = false;
						_collapseCount++;
					}
				}
			}
		}

        /// <summary>
        /// Properties are 1-based. The result is true only when an "IsDependentFile" property
        /// exists and its value's text is exactly "True"; a missing property gives false.
        /// </summary>
        private bool IsDependantItem(ProjectItem item)
        {
            for (int i = 1; i <= item.Properties.Count; i++)
            {
                if (item.Properties.Item(i).Name == "IsDependentFile")
                {
                    if ((item.Properties.Item(i).Value).ToString().Equals("True"))
                        return true;
                    return false;
                }
            }
            return false;
        }

        private void generator_StatusChanged(object sender, MessageEventArgs e)
		{
            ServiceFactory.Status.UpdateText(e.Message);
		}

        /// <summary>
        /// Only outputs already in the solution are checked; new files are never cancelled here,
        /// while existing ones get Cancel set when ProjectService says they cannot be edited.
        /// </summary>
        private void generator_PreOutputWritten(object sender, OutputCancelEventArgs e)
        {
            Solution sln = ServiceFactory.Application.Solution;
            ProjectItem item = sln.FindProjectItem(e.OutputFile);
            if (item == null)
                return;

            e.Cancel = !ProjectService.CanEditFile(e.OutputFile);
        }

        /// <summary>
        /// Each event replaces the template values rather than adding to them; the timer reads
        /// whatever was stored last.
        /// </summary>
        private void generator_Progress(object sender, GeneratorProgressEventArgs e)
		{
            _templateProgressTotal = e.Total;
            _templateProgress = e.Complete;
		}

		/// <summary>
		/// Example: setup at 50 of 100 and templates at 3 of 10 show 53 of 110. Once the sum
		/// reaches the total, the bar is shown full, the timer stops, and a final call with false
		/// as its first argument closes the progress display.
		/// </summary>
		private void progressTimer_Tick(object sender, EventArgs e)
		{
			if(_otherProgress + _templateProgress < _otherProgressTotal + _templateProgressTotal)
			{
                ServiceFactory.Status.UpdateProgress(true, null, (uint)(_otherProgress + _templateProgress), (uint)(_otherProgressTotal + _templateProgressTotal));
                return;
			}

            ServiceFactory.Status.UpdateProgress(true, null, (uint)(_otherProgressTotal + _templateProgressTotal), (uint)(_otherProgressTotal + _templateProgressTotal));
            _progressTimer.Stop();
            ServiceFactory.Status.UpdateProgress(false, null, (uint)(_otherProgressTotal + _templateProgressTotal), (uint)(_otherProgressTotal + _templateProgressTotal));
		}

        private void generator_OutputString(object sender, MessageEventArgs e)
        {
            ServiceFactory.Logging.WriteOutputLine(e.Message); 
        }

        private void generator_GeneratorError(object sender, GeneratorErrorEventArgs e)
        {
            // Writes each generator error as file(line,column) followed by the message.
            ServiceFactory.Logging.WriteError("{0}({1},{2}) {3}", e.File, e.Line, e.Column, e.Message);
        }
	}
}
