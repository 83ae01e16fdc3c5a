/*
 * Runs as an MSBuild task that generates code for each listed generator project file in a separate
 * domain and collects the written files and requested assembly references as task outputs. When
 * the build file is a C# or Visual Basic project, it also adds those files and references to that
 * project and saves it. Execute drives everything. The lazily loaded Project and the parsed
 * Properties are shared by all project files. Events from each generator are forwarded to the
 * build log. A failure in one project file is logged and makes the result false, but the remaining
 * files still run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CodeSmith.Engine;
using CodeSmith.Engine.Utility;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Utilities;

namespace CodeSmith.MSBuild
{
	public class CodeSmith : Task
	{
		/// <summary>
		/// Construction throws FeatureNotAllowedException unless one of the three listed editions
		/// is licensed, so no work starts without that license.
		/// </summary>
		public CodeSmith()
		{
			this.Verbose = false;

			if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.CodeSmith | CodeSmithEditions.CodeSmithSQL))
				throw new FeatureNotAllowedException("CodeSmith Generator MSBuild Task", "Professional");
		}

		#region Properties

		[Microsoft.Build.Framework.Required]
		public Microsoft.Build.Framework.ITaskItem[] ProjectFiles
		{
			get { return this._projectFiles; }
			set { this._projectFiles = value; }
		}
		private Microsoft.Build.Framework.ITaskItem[] _projectFiles;

		/// <summary>
		/// The project being built; when it is unset, empty or not on disk, Project stays null and
		/// no project is modified or saved.
		/// </summary>
		public Microsoft.Build.Framework.ITaskItem BuildFile { get; set; }

		[Microsoft.Build.Framework.Output]
		public Microsoft.Build.Framework.ITaskItem[] OutputFiles
		{
			get { return this._outputFiles.ToArray(); }
		}
		private readonly List<TaskItem> _outputFiles = new List<TaskItem>();

		[Microsoft.Build.Framework.Output]
		public Microsoft.Build.Framework.ITaskItem[] CompileFiles
		{
			get { return this._compileFiles.ToArray(); }
		}
		private readonly List<TaskItem> _compileFiles = new List<TaskItem>();

		[Microsoft.Build.Framework.Output]
		public Microsoft.Build.Framework.ITaskItem[] References
		{
			get { return this._references.ToArray(); }
		}
		private readonly List<TaskItem> _references = new List<TaskItem>();

		public bool Verbose { get; set; }

		public bool Debug { get; set; }

		/// <summary>
		/// Raw strings in the form Name=Value;Other="Quoted;Value", parsed once into Properties.
		/// </summary>
		public string[] Property { get; set; }

		/// <summary>
		/// Built on first read and cached, so later changes to Property are ignored; all strings
		/// merge into one table, and a key repeated within or across strings makes Hashtable.Add
		/// throw.
		/// </summary>
		internal Hashtable Properties
		{
			get
			{
				if (_properties == null)
				{
					_properties = new Hashtable();

					if (this.Property != null && this.Property.Length > 0)
					{
						foreach (string propertyString in this.Property)
							ParseString(propertyString, _properties);
					}
				}

				return _properties;
			}
		}
		private Hashtable _properties;

		/// <summary>
		/// Loaded on first read; a null result is not cached, so every read calls GetCurrentProject
		/// again until a project is found.
		/// </summary>
		internal Project Project
		{
			get
			{
				if (_project == null)
					_project = GetCurrentProject();

				return _project;
			}
		}
		private Project _project;

		#endregion

		#region Methods

		public override bool Execute()
		{
			bool success = true;

			// Reading Project here loads the build project; when it is missing or is not a C# or
			// Visual Basic project, outputs are still collected, but nothing is added to a project
			// or saved.
			bool needToUpdateProject = CanUpdateProject();
			if(!needToUpdateProject) Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, "Project can not be updated.");

			// we don't want to pollute the compile environment for this task so we use a new AppDomain to compile and run CodeSmith
			using (var domainFactory = new CodeSmithDomainFactory())
			{
				// One callback object serves every generator and routes its errors and output text
				// to this task's log.
				var events = new GeneratorEventsCallback();
				events.GeneratorError += new GeneratorErrorEventHandler(this.OnGeneratorError);
				events.OutputString += new MessageEventHandler(this.OnOutputString);

				foreach (var task in _projectFiles)
				{
					try
					{
						string projectFile = Path.GetFullPath(task.ItemSpec);

						Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, "Generating outputs for '{0}'.", task.ItemSpec);

						// A new generator instance is requested for each project file, and its
						// RegisteredOutputs and RegisteredReferences are read only for that file.
						var generator = domainFactory.CreateInstance<ProjectCodeGenerator>();
						generator.Verbose = this.Verbose;
						generator.Debug = this.Debug;
						generator.Properties = this.Properties;
						generator.GeneratorError += events.GeneratorErrorCallback;
						generator.OutputString += events.OutputStringCallback;

						// The &= keeps any single false; a failed generation still goes on to
						// collect whatever outputs were registered.
						success &= generator.GenerateCode(projectFile);

						// Item metadata IncludeOutputs (default true) decides whether outputs
						// enter the project, and HideOutputs (default false) nests them under a
						// parent file.
						bool includeOutputs = ProjectUtility.ShouldIncludeOutputs(task);
						bool hideOutputs = ProjectUtility.ShouldHideOutputs(task);

						foreach (var outputFile in generator.RegisteredOutputs)
						{
							_outputFiles.Add(new TaskItem(Path.GetFullPath(outputFile.OutputFileName)));
							Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, "  Generated output '{0}'.", outputFile.OutputFileName);

							if (!needToUpdateProject)
								continue;

							if (includeOutputs)
							{
								ProjectItem item;

								// With hiding on and no parent named by the output, the generator
								// project file becomes the parent; DependentUpon is only kept when
								// that parent sits in the same folder as the output.
								if (hideOutputs && String.IsNullOrEmpty(outputFile.DependentUpon))
								{
									item = ProjectUtility.AddItemToProject(Project, projectFile, outputFile.OutputFileName);
								}
								else if (hideOutputs)
								{
									item = ProjectUtility.AddItemToProject(Project, outputFile.DependentUpon, outputFile.OutputFileName);
								}
								else
								{
									item = ProjectUtility.AddItemToProject(Project, outputFile.DependentUpon, outputFile.OutputFileName);
								}

								// AddItemToProject returns null for an item already in the
								// project, so CompileFiles lists only newly added Compile items,
								// each carrying its evaluated direct metadata.
								if (item != null && item.ItemType == "Compile")
								{
									var metadata = item.DirectMetadata.ToDictionary(k => k.Name,
																					v => ((ProjectMetadata) v).
																						EvaluatedValue);

									TaskItem compileItem = new TaskItem(item.EvaluatedInclude, metadata);
									_compileFiles.Add(compileItem);
								}
							}
						}

						// References are added only to an updatable project; without one, this
						// file is finished here.
						if (!needToUpdateProject)
							continue;

						foreach (string reference in generator.RegisteredReferences)
						{
							try
							{
								// Null means the reference was already present, so it is neither
								// reported nor logged; a reference that throws is logged, and the
								// loop continues without changing success.
								var referenceItem = ProjectUtility.AddReference(Project, reference);
								if (referenceItem != null)
								{
									var metadata = referenceItem.DirectMetadata.ToDictionary(k => k.Name,
																							 v => ((ProjectMetadata)v).
																								 EvaluatedValue);

									TaskItem item = new TaskItem(referenceItem.EvaluatedInclude, metadata);
									_references.Add(item);
									Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, "  Added reference '{0}' to project.", reference);
								}
							}
							catch (Exception ex)
							{
								Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, "  Could not add reference '{0}' to project. Error: {1}", reference, ex.Message);
							}
						}
					}
					catch (Exception ex)
					{
						Log.LogErrorFromException(ex, this.Verbose);
						success = false;
					}
				}
			}

			// save the project
			try
			{
				// Reevaluation runs whenever a project was loaded, but only a C# or Visual Basic
				// project is saved; a save error is logged yet leaves the returned result
				// unchanged.
				if (this.Project != null)
				{
					this.Project.ReevaluateIfNecessary();

					if(needToUpdateProject)
						this.Project.Save();
				}
			}
			catch (Exception ex)
			{
				this.Log.LogErrorFromException(ex, this.Verbose);
			}

			return success;
		}

		private bool CanUpdateProject()
		{
			if (this.Project == null)
				return false;

			return MSBuildProjectUtility.IsCSharpOrVisualBasicProjectFile(this.Project.FullPath);
		}

		private Project GetCurrentProject()
		{
			if (BuildFile == null || String.IsNullOrEmpty(BuildFile.ItemSpec) || !File.Exists(BuildFile.ItemSpec))
				return null;

			var project = ProjectUtility.GetLoadedProject(BuildFile.ItemSpec);

			return project;
		}

		public void OnOutputString(object sender, MessageEventArgs e)
		{
			this.Log.LogMessage(e.Message);
		}

		public void OnGeneratorError(object sender, GeneratorErrorEventArgs e)
		{
			this.Log.LogError(e.ToString());
		}

		#endregion

		#region Private Methods

		//Name=Value;Other="Quoted;Value"
		private void ParseString(string keyValue, Hashtable properties)
		{
			if(string.IsNullOrEmpty(keyValue))
				return;

			// Scans one character at a time: '=' outside quotes switches from key to value, ';'
			// outside quotes stores the pair and resets, and quotes toggle quoting and are
			// dropped. Example: a=b;c="x;y" gives a→b and c→x;y, while a=b=c gives a→bc because
			// the second '=' is also dropped.
			bool inQuotes = false, isKey = true;
			var key = new StringBuilder();
			var value = new StringBuilder();

			for (int i = 0; i < keyValue.Length; i++)
			{
				char c = keyValue[i];
				// Control characters such as tabs and newlines are dropped everywhere, even inside
				// quotes.
				if (Char.IsControl(c))
					continue;

				if (c == '"')
				{
					// A doubled quote skips the second quote and falls through to append one
					// literal quote without toggling, so "a""b" yields a"b.
					char next = (i < keyValue.Length - 1 ? keyValue[i + 1] : ' ');
					if (next == '"')
						i++;
					else
					{
						inQuotes = !inQuotes;
						continue;
					}
				}

				if (c == '=' && !inQuotes)
				{
					isKey = false;
					continue;
				}

				if (c == ';' && !inQuotes)
				{
					properties.Add(key.ToString(), value.ToString());
					key.Length = 0;
					value.Length = 0;
					isKey = true;
					continue;
				}

				if (isKey)
					key.Append(c);
				else
					value.Append(c);
			}

			// The last pair has no closing ';', so it is stored here unless both key and value are
			// empty.
			if (key.Length > 0 || value.Length > 0)
				properties.Add(key.ToString(), value.ToString());
		}

		#endregion
	}
}
