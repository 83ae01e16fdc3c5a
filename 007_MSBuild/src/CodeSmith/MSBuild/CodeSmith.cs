/*
 * Runs code generation as an MSBuild task: each ProjectFiles item goes to a ProjectCodeGenerator
 * that CodeSmithDomainFactory creates in a separate app domain. A shared GeneratorEventsCallback
 * carries generator messages and errors back into the build log. Every generated file is reported
 * through OutputFiles. When the build file is a C# or VB project, the outputs and registered
 * references are written into it, and the project is saved at the end only if every item
 * succeeded. Name=value pairs from Property are parsed once into one Hashtable that every
 * generator receives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CodeSmith.Engine;
using Microsoft.Build.BuildEngine;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Project = Microsoft.Build.BuildEngine.Project;

namespace CodeSmith.MSBuild
{
	public class CodeSmith: Task
	{
		public CodeSmith()
		{
			// Checking the license here makes the task fail as soon as MSBuild instantiates it,
			// before any parameter is set or Execute runs.
			if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.Enterprise | CodeSmithEditions.Subscription))
				throw new FeatureNotAllowedException("CodeSmith MSBuild Task", "Professional");
		}

		private ITaskItem[] _projectFiles;
		[Required]
		public ITaskItem[] ProjectFiles { get { return _projectFiles; } set { _projectFiles = value; } }

		private ITaskItem _buildFile;
		public ITaskItem BuildFile { get { return _buildFile; } set { _buildFile = value; } }

		/// <summary>
		/// Execute fills this for every registered output, whether or not generation succeeded; the
		/// getter returns a fresh array each time.
		/// </summary>
		private readonly List<TaskItem> _outputFiles = new List<TaskItem>();
		[Output]
		public ITaskItem[] OutputFiles { get { return _outputFiles.ToArray(); } }

		private bool _verbose;
		public bool Verbose { get { return _verbose; } set { _verbose = value; } }

		private bool _debug;
		public bool Debug { get { return _debug; } set { _debug = value; } }

		private string[] _property;
		public string[] Property { get { return _property; } set { _property = value; } }

		/// <summary>
		/// Built on first read from every Property entry and then reused, so all generators in one
		/// run share the same table.
		/// </summary>
		private Hashtable _properties;
		internal Hashtable Properties
		{
			get
			{
				// lazy initialize properties
				if (_properties == null)
				{
					_properties = new Hashtable();

					if (Property != null
						&& Property.Length > 0)
					{
						foreach (string property in Property)
						{
							ParseString(property, _properties);
						}
					}
				}

				return _properties;
			}
		}

		private Project _project;
		/// <summary>
		/// Cached once found; while GetCurrentProject returns null, each access repeats the lookup.
		/// </summary>
		internal Project Project
		{
			get
			{
				if (_project == null)
				{
					_project = GetCurrentProject();
				}

				return _project;
			}
		}

		public override bool Execute()
		{
			bool result = true;

			// False when BuildFile is missing or is not a .csproj/.vbproj; all project edits and
			// the final save are then skipped, and only generation and OutputFiles happen.
			bool canUpdateProject = CanUpdateProject();

			if (!canUpdateProject)
				Log.LogMessage(MessageImportance.Low, "Project can not be updated.");

			CodeSmithDomainFactory factory = null;

			try
			{
				GeneratorEventsCallback callback = new GeneratorEventsCallback();
				callback.GeneratorError += generator_GeneratorError;
				callback.OutputString += generator_OutputString;

				factory = new CodeSmithDomainFactory();

				foreach (ITaskItem file in _projectFiles)
				{
					try
					{
						BuildItem item = new BuildItem("Generate", file);

						Log.LogMessage(MessageImportance.Low, "Generating outputs for '{0}'.", item.FinalItemSpec);

						// use factory to create generator inside a app domain so we can unload referenced assemblies
						ProjectCodeGenerator generator = factory.CreateInstance<ProjectCodeGenerator>();

						generator.Verbose = Verbose;
						generator.Debug = Debug;
						generator.Properties = Properties;

						generator.GeneratorError += callback.GeneratorErrorCallback;
						generator.OutputString += callback.OutputStringCallback;

						string fileName = Path.GetFullPath(item.FinalItemSpec);
						bool success = generator.GenerateCode(fileName);
						
						// One failed item makes the task return false, but the loop still
						// processes the remaining items.
						result &= success;

						bool includeOutputs = ProjectUtility.ShouldIncludeOutputs(item);
						bool hideOutputs = ProjectUtility.ShouldHideOutputs(item);
						// Parent used for hidden outputs that name no DependentUpon, so they nest
						// under the template item itself.
						string fullPathParent = Path.GetFullPath(file.ItemSpec);

						foreach (OutputFile o in generator.RegisteredOutputs)
						{
							_outputFiles.Add(new TaskItem(Path.GetFullPath(o.OutputFileName)));

							Log.LogMessage(MessageImportance.Low, "  Generated output '{0}'.", o.OutputFileName);

							// Outputs enter the project only if generation succeeded, the project
							// is editable and the item's IncludeOutputs metadata is not false.
							// With HideOutputs on and no DependentUpon, the output nests under the
							// template; otherwise its own DependentUpon is passed, and an empty
							// one leaves it un-nested.
							if (success && canUpdateProject && includeOutputs)
							{
								if (hideOutputs && string.IsNullOrEmpty(o.DependentUpon))
								{
									ProjectUtility.AddItemToProject(Project, fullPathParent, o.OutputFileName);
								}
								else if (hideOutputs)
								{
									ProjectUtility.AddItemToProject(Project, o.DependentUpon, o.OutputFileName);
								}
								else
								{
									ProjectUtility.AddItemToProject(Project, o.DependentUpon, o.OutputFileName);
								}
							}
						}

						if (!success || !canUpdateProject)
							continue;

						foreach (string reference in generator.RegisteredReferences)
						{
							try
							{
								bool added = ProjectUtility.AddReference(Project, reference);
								if (added)
									Log.LogMessage(MessageImportance.Low, "  Added reference '{0}' to project.", reference);
							}
							catch (Exception ex)
							{
								// A reference that cannot be added is logged at low importance and
								// does not fail the item.
								Log.LogMessage(MessageImportance.Low, "  Could not add reference '{0}' to project. Error: {1}", reference, ex.Message);
							}
						}
					}
					catch (Exception ex)
					{
						// An exception in one item is logged and fails the task, while later items
						// still run.
						Log.LogErrorFromException(ex, Verbose);
						result = false;
					}
				}
			}
			finally
			{
				if (factory != null)
				{
					// Disposing the factory tears down the app domain so assemblies loaded by the
					// generators are released.
					factory.Dispose();
				}
			}

			try
			{
				if (canUpdateProject)
				{
					// this forces msbuild to reload the project
					// if we don't call this, msbuild will copy the generated outputs to the output directory
					var t1 = Project.EvaluatedItems;
					var t2 = Project.EvaluatedProperties;
				}

				// Saving needs every item to have succeeded and a real change. BuildFile is valid
				// here because canUpdateProject requires a project, which GetCurrentProject only
				// returns for an existing build file.
				if (result && canUpdateProject && Project.IsDirty)
				{
					Project.Save(BuildFile.ItemSpec);
					Project.MarkProjectAsDirty();
					Project.Save(BuildFile.ItemSpec);
				}
			}
			catch (Exception ex)
			{
				Log.LogErrorFromException(ex, Verbose);
			}
			return result;
		}

		private bool CanUpdateProject()
		{
			return Project != null
				   && (Path.GetExtension(Project.FullFileName).Equals(".csproj", StringComparison.OrdinalIgnoreCase) ||
					Path.GetExtension(Project.FullFileName).Equals(".vbproj", StringComparison.OrdinalIgnoreCase));
		}

		private Project GetCurrentProject()
		{
			if (BuildFile == null
				|| string.IsNullOrEmpty(BuildFile.ItemSpec)
				|| !File.Exists(BuildFile.ItemSpec))
			{
				return null;
			}

			// First, look to see if we know about the project already because we're currently building it.
			Project project = Microsoft.Build.BuildEngine.Engine.GlobalEngine.GetLoadedProject(BuildFile.ItemSpec);
			if (project != null)
			{
				return project;
			}

			// We weren't able to find the project, so construct it from scratch...
			project = new Project();
			project.Load(BuildFile.ItemSpec);
			return project;
		}

		public void generator_OutputString(object sender, MessageEventArgs e)
		{
			Log.LogMessage(e.Message);
		}

		public void generator_GeneratorError(object sender, GeneratorErrorEventArgs e)
		{
			Log.LogError(e.ToString());
		}

		/// <summary>
		/// Turns "key=value;key=value" into table entries; double quotes protect = and ;, and a
		/// doubled quote gives one literal quote. Example: a=1;b="x;y" adds a→1 and b→x;y, while in
		/// a=b=c the second = is dropped, giving a→bc. A duplicate key makes Hashtable.Add throw,
		/// which Execute's per-item catch reports.
		/// </summary>
		private void ParseString(string keyValue, Hashtable properties)
		{
			if (string.IsNullOrEmpty(keyValue))
				return;

			bool inQuotes = false;
			bool isKey = true;
			System.Text.StringBuilder key = new System.Text.StringBuilder();
			System.Text.StringBuilder val = new System.Text.StringBuilder();

			for (int i = 0; i < keyValue.Length; i++)
			{
				char c = keyValue[i];

				// ignore control characters
				if (char.IsControl(c))
					continue;

				if (c == '"')
				{
					char next = i < keyValue.Length - 1 ? keyValue[i + 1] : ' ';

					// The second quote is skipped and the first falls through, so one literal
					// quote is appended to the key or value.
					if (next == '"')
						i++;
					else
					{
						inQuotes = !inQuotes;
						continue;
					}
				}

				if (c == '=' && !inQuotes)
					isKey = false;
				else if ((c == ';' && !inQuotes))
				{
					properties.Add(key.ToString(), val.ToString());
					key.Length = 0;
					val.Length = 0;

					isKey = true;
				}
				else
				{
					if (isKey)
						key.Append(c);
					else
						val.Append(c);
				}
			}

			// Adds the final pair, which has no closing semicolon; a key with no = is stored with
			// an empty value.
			if (key.Length != 0 || val.Length != 0)
			{
				properties.Add(key.ToString(), val.ToString());
			}
		}
	}

	/// <summary>
	/// Re-raises each generator event on its own delegate with itself as sender; delegates nobody
	/// set are skipped by the null checks.
	/// </summary>
	internal class GeneratorEventsCallback: GeneratorEventsCallbackBase
	{
		public MessageEventHandler OutputString;
		public MessageEventHandler StatusChanged;
		public GeneratorProgressEventHandler Progress;
		public GeneratorErrorEventHandler GeneratorError;
		public OutputCancelEventHandler PreOutputWritten;

		protected override void InternalOutputStringCallback(object sender, MessageEventArgs e)
		{
			if (OutputString != null)
				OutputString(this, e);
		}

		protected override void InternalStatusChangedCallback(object sender, MessageEventArgs e)
		{
			if (StatusChanged != null)
				StatusChanged(this, e);
		}

		protected override void InternalProgressCallback(object sender, GeneratorProgressEventArgs e)
		{
			if (Progress != null)
				Progress(this, e);
		}

		protected override void InternalGeneratorErrorCallback(object sender, GeneratorErrorEventArgs e)
		{
			if (GeneratorError != null)
				GeneratorError(this, e);
		}

		protected override void InternalPreOutputWrittenCallback(object sender, OutputCancelEventArgs e)
		{
			if (PreOutputWritten != null)
				PreOutputWritten(this, e);
		}

		/// <summary>
		/// A null lease keeps the remoting infrastructure from expiring this object, so the
		/// generator's app domain can call it for the whole run.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
