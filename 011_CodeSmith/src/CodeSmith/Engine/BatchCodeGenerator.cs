/*
 * Reads a batch XML file, compiles its master template and listed templates, then renders each
 * RenderJob to a file. Every relative path in the document is resolved against the XML file's own
 * directory. Compiled templates are cached per instance, keyed case-insensitively by resolved
 * path, so later calls on the same generator reuse them. Each job gets a fresh template instance,
 * fills its properties from shared Table elements, its own element and command-line Properties,
 * and then renders directly or through a merge strategy. The first compile error or job exception
 * stops all further work and makes GenerateCode return false.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Generates code from an xml input file.  Input file is defined in CodeSmith.Engine/BatchTemplateCompiler.xsd
	/// </summary>
	public class BatchCodeGenerator : CodeGeneratorBase
	{
		/// <summary>
		/// Compile templates only once for speed.
		/// </summary>
		private Hashtable _templates = new Hashtable(10, StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Initializes a new instance of the <see cref="BatchCodeGenerator"/> class.
		/// </summary>
		public BatchCodeGenerator()
		{
			// Construction fails unless the license allows professional features and the publisher
			// check passes for this instance, so no batch run can start without both.
			if(!CodeSmithLicense.AllowProfessionalFeature)
				throw new FeatureNotAllowedException("BatchCodeGenerator");

			if(!CodeSmithLicense.ValidatePublisher(this))
				throw new InvalidPublisherException();
		}

		/// <summary>
		/// Generates code from a valid input file in the Codesmith/BatchTemplateCompiler.xsd schema.
		/// </summary>
		/// <param name="xmlFilePath">Complete path to the xml file.</param>
		/// <returns></returns>
		public bool GenerateCode(string xmlFilePath)
		{
			var hasError = false;

			var totalCodeFilesGeneratedSuccessfully = 0;
			var totalCodeFilesGeneratedWithErrors = 0;

			// Started before the XML is loaded, so the reported time covers loading, compiling and
			// rendering.
			var sw = new HiResTimer();
			sw.Start();

			var inputFileInfo = new FileInfo(xmlFilePath);

			var document = new XmlDocument();
			// With no resolver, external resources such as DTDs or external entities referenced by
			// the batch file are not fetched while it loads.
			document.XmlResolver = null;
			document.Load(xmlFilePath);

			//compile master template if it exists
			CodeTemplateCompiler compiler = null;
			// The path is the element's own text (its Table elements follow it). An empty path
			// means no master template.
			var masterTemplateXmlElement = document.SelectSingleNode("BatchTemplateCompiler/MasterTemplate/text()");
			// Path.Combine returns the second argument when it is rooted, so an absolute path is
			// used as is; for example, "t\Master.cst" in C:\jobs\batch.xml resolves to
			// C:\jobs\t\Master.cst.
			var masterTemplatePath = (masterTemplateXmlElement != null) && (masterTemplateXmlElement.Value.Length > 0)
				              ? Path.Combine(inputFileInfo.DirectoryName, masterTemplateXmlElement.Value)
				              : string.Empty;
			// A master template that fails to compile is not cached, and the error flag skips
			// every later step. One already cached by an earlier run is not compiled again.
			if((masterTemplatePath.Length > 0) && (!_templates.ContainsKey(masterTemplatePath)))
			{
				compiler = new CodeTemplateCompiler(masterTemplatePath);

				// Verbose still holds its value from before this call here, because the document's
				// Verbose element is read only after compiling.
				if(Verbose)
					OnOutputString($"Compiling master template {masterTemplatePath}...");

				compiler.Compile();

				if(compiler.Errors.Count > 0)
				{
					OutputCompilerErrors(compiler.Errors);
					hasError = true;
				}
				else
				{
					_templates.Add(masterTemplatePath, compiler);
				}
			}

			// enumerate template nodes and compile
			XmlNodeList templateNodeList = document.SelectNodes("BatchTemplateCompiler/Templates/Template");
			// Compilation stops at the first failing template; a template already cached under the
			// same resolved path is skipped.
			for (var ii = 0; ii < templateNodeList.Count && !hasError; ii++)
			{
				var templatePath = (templateNodeList[ii] != null) && (templateNodeList[ii].InnerText.Length > 0)
						   ? Path.Combine(inputFileInfo.DirectoryName, templateNodeList[ii].InnerText)
						   : string.Empty;
				if ((templatePath.Length > 0) && (!_templates.ContainsKey(templatePath)))
				{
					compiler = new CodeTemplateCompiler(templatePath);

					// Unlike the master-template message, this one is written whether or not
					// Verbose is set.
					OnOutputString($"Compiling template {templatePath}...");
                    compiler.Compile();
					if (compiler.Errors.Count > 0)
					{
						OutputCompilerErrors(compiler.Errors);
						hasError = true;
					}
					else
					{
						_templates.Add(templatePath, compiler);
					}
				}
			}

			if(!hasError)
			{
				if(Verbose)
					OnOutputString("Templates compiled...");

				// Check the verbose flag
			    var verboseXmlElement = document.SelectSingleNode("BatchTemplateCompiler/Verbose");
				// Text that is not a boolean throws here.
				if(verboseXmlElement != null)
					Verbose = bool.Parse(verboseXmlElement.InnerText);

				// Setup the variable dictionary
				var variableDictionary = GetVariables(document);

                // Add relative directory paths
                if(!variableDictionary.ContainsKey("@@InputFileDirectory@@"))
                    variableDictionary.Add("@@InputFileDirectory@@", inputFileInfo.DirectoryName);

                // Both variables are added only when the document's variables do not already
                // define them, so a document can override them.
                if (!variableDictionary.ContainsKey("@@InputFilePath@@"))
                    variableDictionary.Add("@@InputFilePath@@", inputFileInfo.FullName);

			    // These Table elements are applied to every render job, ahead of the job's own
			    // element.
			    XmlNodeList masterTemplateTableNodeList = document.SelectNodes("BatchTemplateCompiler/MasterTemplate/Table");

				// enumerate RenderJobs
				var renderJobNodeList = document.SelectNodes("BatchTemplateCompiler/RenderJobs/RenderJob");
				for (var jj = 0; (jj < renderJobNodeList.Count) && (!hasError); jj++)
				{
					try
					{
						if (Verbose)
							OnOutputString("Processing RenderJob: " + (jj + 1) + "...");

						// Create a code template object
						CodeTemplate codeTemplate = null;
						var templateXmlElement = renderJobNodeList[jj].SelectSingleNode("Template");
						// A job with no Template uses the master template; with no master either,
						// codeTemplate stays null and the first property restore throws, which the
						// general catch reports as a failed job.
						if ((templateXmlElement == null) || (templateXmlElement.InnerText.Length == 0))
						{
							if (masterTemplatePath.Length > 0)
								codeTemplate = ((CodeTemplateCompiler) _templates[masterTemplatePath]).CreateInstance();
						}
						else
						{
							var templatePath = Path.Combine(inputFileInfo.DirectoryName, templateXmlElement.InnerText);
							// The path must match one compiled above; the lookup ignores case, but
							// a template not listed under Templates has no entry and
							// CreateInstance then throws into the general catch.
							codeTemplate = ((CodeTemplateCompiler) _templates[templatePath]).CreateInstance();
						}

						// Add properties from the Table elements
						for (var kk = 0; kk < masterTemplateTableNodeList.Count; kk++)
						{
							var tableOuterXml = masterTemplateTableNodeList[kk].OuterXml;
							// Replace variables
							tableOuterXml = ReplaceVariables(variableDictionary, tableOuterXml);
							codeTemplate.RestorePropertiesFromXml(tableOuterXml, inputFileInfo.DirectoryName);
						}

						// Add properties from the RenderJob element
						var renderJobOuterXml = renderJobNodeList[jj].OuterXml;
						// Replace variables
						renderJobOuterXml = ReplaceVariables(variableDictionary, renderJobOuterXml);
						// Properties are applied in a fixed order: master Table elements, then
						// this RenderJob element, then command-line Properties.
						codeTemplate.RestorePropertiesFromXml(renderJobOuterXml, inputFileInfo.DirectoryName);

						// copy command line properties over
						if (Properties != null)
							codeTemplate.RestorePropertiesFromHashtable(Properties);

						// set the output directory
						var outputDirectoryXmlElement = renderJobNodeList[jj].SelectSingleNode("OutputDirectory");
						var outputDirectory = ((outputDirectoryXmlElement != null) && (outputDirectoryXmlElement.InnerText.Length > 0))
							                      ? Path.Combine(inputFileInfo.DirectoryName, outputDirectoryXmlElement.InnerText)
							                      : string.Empty;

						if (outputDirectory.Length == 0)
						{
							// Without an OutputDirectory, the target is the file name the template
							// reports, placed in the input file's directory.
							outputDirectory = Path.Combine(inputFileInfo.DirectoryName, codeTemplate.GetFileName());
						}

						var mergeTypeXmlElement = renderJobNodeList[jj].SelectSingleNode("MergeType");
						var mergeType = ((mergeTypeXmlElement != null) && (mergeTypeXmlElement.InnerText.Length > 0))
							                ? mergeTypeXmlElement.InnerText
							                : string.Empty;

						var codeBlockStartXmlElement = renderJobNodeList[jj].SelectSingleNode("MergeRegionStart");
						var codeBlockStart = ((codeBlockStartXmlElement != null) && (codeBlockStartXmlElement.InnerText.Length > 0))
							                     ? codeBlockStartXmlElement.InnerText
							                     : string.Empty;

						var mergeSourceXmlElement = renderJobNodeList[jj].SelectSingleNode("MergeSource");
						var mergeSource = ((mergeSourceXmlElement != null) && (mergeSourceXmlElement.InnerText.Length > 0))
							                  ? Path.Combine(inputFileInfo.DirectoryName, mergeSourceXmlElement.InnerText)
							                  : string.Empty;
						if (mergeSource.Length == 0)
							mergeSource = outputDirectory;

						// check if this is a merge job
						if ((mergeType.Length > 0) && (CodeSmithLicense.AllowProfessionalFeature))
						{
							var mergeStrategyType = Util.GetMergeType(mergeType);
							if (mergeStrategyType != null)
							{
								// Activator.CreateInstance needs the strategy type to have a
								// public parameterless constructor.
								var mergeEngine = (IMergeStrategy) Activator.CreateInstance(mergeStrategyType);
								mergeEngine.Init(codeBlockStart);

								// call the merge functinality
								codeTemplate.RenderToFile(outputDirectory, mergeEngine);
							}
							else
							{
								var error = $"Error processing RenderJob: " + (jj + 1) + $" MergeType \"{mergeType}\" is not a registered MergeStrategy.";
								OnGeneratorError(xmlFilePath, false, 1, error, 0, 0);
							}
						}
						else if (mergeType.Length > 0)
							OnGeneratorError(xmlFilePath, false, 1, "Error processing RenderJob: " + (jj + 1) + " MergeType requires a professional license.", 0, 0);
						else
							// no merge requirements
							codeTemplate.RenderToFile(outputDirectory, true);

						// update progress
						OnProgress(jj + 1, renderJobNodeList.Count);

						// Counted only after rendering returns without throwing.
						totalCodeFilesGeneratedSuccessfully++;
					}
					catch (FileLoadException e)
					{
						// This catch must come before the general Exception catch, because
						// FileLoadException derives from Exception.
						var message = $"Error processing RenderJob: " + (jj + 1) + $" \"{e.FileName}\"\r\n";
						message += ".NET was unable to load one of the dependent assemblies for this CodeTemplate.\r\n";
						message += "Check if this is a CodeSmith System Assembly before deploy your templates to ";
						message += "another machine.\r\n";

						OnGeneratorError(xmlFilePath, false, 1, message, 0, 0);
						OnOutputString($"Stopping RenderJob: " + (jj + 1) + "...");
						// Setting hasError ends the job loop, so at most one job is ever counted
						// as failed.
						hasError = true;
						totalCodeFilesGeneratedWithErrors++;
					}
					catch (Exception renderEx)
					{
						var text = "Error processing RenderJob: " + (jj + 1) + " - " + CreateExceptionMessage(renderEx);

						OnGeneratorError(xmlFilePath, false, 1, text, 0, 0);
						OnOutputString($"Stopping RenderJob: " + (jj + 1) + "...");
						hasError = true;
						totalCodeFilesGeneratedWithErrors++;
					}
				}

				sw.Stop();

				// Printed only when every template compiled; the elapsed time includes loading and
				// compiling.
				OnOutputString($"Finished processing RenderJobs. {totalCodeFilesGeneratedSuccessfully} succeeded. {totalCodeFilesGeneratedWithErrors} failed. [{sw.ElapsedMilliseconds}ms]");
			}
			else
				OnOutputString("Error compiling templates...");

			// True only when no template failed to compile and no job threw; merge-type errors do
			// not affect it.
			return !hasError;
		}
	}
}
