/*
 * Turns one typed line such as "alias arg1 arg2" into rendered template code, or prints usage help
 * when that fails. GenerateSnippet parses the line and finds the mapping for the alias and file
 * extension. It copies the positional arguments into the inherited Properties table under the
 * mapping's argument names. Generate then compiles the mapped template, applies the property set
 * and the arguments, validates, and renders using the line's leading whitespace as the indent.
 * Each failure is reported through the base class output and status events rather than thrown, and
 * then falls back to OutputUsage or OutputDetailedUsage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using CodeSmith.Core.Extensions;
using CodeSmith.Engine;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine
{
	public class ActiveSnippetGenerator : CodeGeneratorBase
	{
		/// <summary>
		/// Because ^\s* can match zero characters, the match always succeeds, and Value is "" when
		/// the line has no indent.
		/// </summary>
		private static readonly Regex _spaceRegex = new Regex(@"^\s*", RegexOptions.Compiled);

		/// <summary>
		/// Throws unless the SDK feature flag is set. Without that flag, publisher validation and
		/// then the edition check must both pass.
		/// </summary>
		public ActiveSnippetGenerator()
		{
			if (!CodeSmithLicense.AllowSDKFeature)
			{
				if (!CodeSmithLicense.ValidatePublisher(this))
					throw new InvalidPublisherException();

				if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.ProfessionalOrProfessionalTrial))
					throw new FeatureNotAllowedException("CodeSmith Generator ActiveSnippets", "Professional");
			}
		}

		/// <summary>
		/// Returns true only when rendering succeeded, and output stays null on every failure path.
		/// All exceptions are caught and reported here, so callers only see the boolean.
		/// </summary>
		public bool GenerateSnippet(string rawLine, string targetExtension, out string output)
		{
			output = null;

			try
			{
				// The indent is taken from the raw line before trimming, so "    prop Id int"
				// yields four spaces for the render indent.
				Match m = _spaceRegex.Match(rawLine);
				string indentValue = m.Value;

				string[] args = ArgumentParser.ParserArguments(rawLine.Trim());
				
				if (args == null || args.Length == 0)
				{
					ShowErrorMessage("ActiveSnippet alias not found.", rawLine, targetExtension);
					return false;
				}

				string snippetName = args[0];

				ActiveSnippetMapping snippet = ActiveSnippetConfiguration.Instance.Find(snippetName, targetExtension);
				if (snippet == null)
				{
					ShowErrorMessage(string.Format("ActiveSnippet not found for alias '{0}'.", snippetName), rawLine, targetExtension);
					return false;
				}

				// A new table on each call keeps arguments from an earlier snippet from carrying
				// over.
				Properties = new Hashtable();
				
				// Surplus tokens are dropped and missing ones are simply left unset. For example,
				// arguments Name and Type with the line "prop Id int long" give argc = min(3, 2) =
				// 2, so Name="Id" and Type="int", and "long" is ignored.
				int argc = Math.Min(args.Length - 1, snippet.Arguments.Count);
				
				for (int i = 0; i < argc; i++)
					Properties[snippet.Arguments[i]] = args[i + 1];

				bool success = Generate(indentValue, snippet, out output);
				
				return success;
			}
			catch (Exception ex)
			{
				OnGeneratorError(targetExtension, ex);
				OnOutputString("Unable to generate ActiveSnippet code.\r\n");
				OnStatusChanged("Failed to generate ActiveSnippet.");
			}

			return false;
		}

		/// <summary>
		/// Chooses the output by how many mappings match. Several print one line each, exactly one
		/// prints detailed usage, and none similar falls back to every configured mapping. If that
		/// list is empty too, a configuration hint is printed.
		/// </summary>
		public void OutputUsage(string rawLine, string targetExtension)
		{
			try
			{
				string[] args = ArgumentParser.ParserArguments(rawLine.Trim());
				
				// An empty name is used when the line has no tokens, so FindSimilar still receives
				// a non-null alias.
				string snippetName = string.Empty;
				
				if (args != null && args.Length > 0)
					snippetName = args[0];

				IList<ActiveSnippetMapping> snippets = ActiveSnippetConfiguration.Instance.FindSimilar(snippetName, targetExtension);
				
				if (snippets == null || snippets.Count == 0)
					snippets = ActiveSnippetConfiguration.Instance.SnippetMappings;

				if (snippets.Count > 1)
				{
					OnOutputString("ActiveSnippets:\r\n");
					
					foreach (ActiveSnippetMapping snippet in snippets)
						OutputUsage(snippet);
				}
				else if (snippets.Count == 1)
				{
					OutputDetailedUsage(snippets[0]);
				}
				else if (snippets.Count == 0)
				{
					OnOutputString("ActiveSnippets are currently not configured, please open the ActiveSnippet configuration.\r\n");
				}
			}
			catch (Exception ex)
			{
				OnGeneratorError(targetExtension, ex);
				OnOutputString("Unable to output ActiveSnippet usage.\r\n");
				OnStatusChanged("Failed to output ActiveSnippet usage.");
			}
		}

		private void OutputUsage(ActiveSnippetMapping snippet)
		{
			OnOutputString("  {0}\r\n", snippet.DisplayName);
		}

		private void OutputDetailedUsage(ActiveSnippetMapping snippet)
		{
			OnOutputString("ActiveSnippet:\r\n");
			OnOutputString("  {0}\r\n", snippet.DisplayName);

			OnOutputString("Usage:\r\n");
			OnOutputString("  {0}\r\n", snippet.SnippetUsage);

			OnOutputString("Parameters:\r\n");
			// Compiles the template only to read each argument's description and required flag, so
			// detailed usage costs a full compile.
			CodeTemplate template = CompileTemplate(snippet.TemplateFile);
			if (template == null)
			{
				OnOutputString("Unable to create template instance \"{0}\" located \"{1}\".\r\n", snippet.DisplayName, snippet.TemplateFile);
				return;
			}

			foreach (string arg in snippet.Arguments)
			{
				PropertyInfo propertyInfo = template.GetPropertyInfo(arg, true);

				string description = template.GetPropertyDescription(propertyInfo);
				bool required = template.IsPropertyRequired(propertyInfo);

				OnOutputString("  {0} - {1}{2}\r\n", arg, description, required ? " (Required)" : string.Empty);
			}
		}

		private void ShowErrorMessage(string message, string rawLine, string targetExtension)
		{
			OnOutputString("Error: " + message);
			OutputUsage(rawLine, targetExtension);
		}

		/// <summary>
		/// Switches the current directory to the template's folder so relative paths resolve there
		/// during compile and render. The finally block restores it on every exit, including early
		/// returns.
		/// </summary>
		private bool Generate(string indentValue, ActiveSnippetMapping snippet, out string output)
		{
			string templateFile = snippet.TemplateFile;

			string originalDirectory = System.Environment.CurrentDirectory;

			string currentDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(templateFile));

			output = null;

			try
			{
				System.Environment.CurrentDirectory = currentDirectory;

				CodeTemplate template = CompileTemplate(templateFile);
				if (template == null)
				{
					OnOutputString("Unable to create template instance.\r\n");
					return false;
				}

				//assign property set(s) first and individual properties second
				if (snippet.PropertySet != null)
					template.RestorePropertiesFromPropertySet(snippet.PropertySet, currentDirectory);

				if (Properties != null && Properties.Count > 0)
					template.RestorePropertiesFromHashtable(Properties);

				// Runs after both the property set and the arguments are applied, so the arguments
				// override the set and required values from either source count.
				template.Validate();

				if (template.ValidationErrors.Count > 0)
				{
					OnOutputString("Template is not valid.\r\n");
					foreach (ValidationError error in template.ValidationErrors)
						OnOutputString("  {0}\r\n", error.Message);

					OutputDetailedUsage(snippet);

					return false;
				}

				if (Verbose)
					OnOutputString("Generating ActiveSnippet code \"{0}\"...\r\n", templateFile);

				OnStatusChanged(string.Format("Generating ActiveSnippet code \"{0}\"...", templateFile));

				// With indent level 1 and the captured whitespace, the rendered lines line up
				// under the place where the alias was typed.
				template.Response.IndentValue = indentValue;
				template.Response.IndentLevel = 1;

				output = template.RenderToString();

				if (Verbose)
					OnOutputString("Successfully generated ActiveSnippet.\r\n");

				OnStatusChanged("Successfully generated ActiveSnippet.");

				return true;
			}
			catch (Exception ex)
			{
				OnGeneratorError(templateFile, false, 1, ex.GetAllMessages(true), 0, 0);
				OnOutputString("Unable to generate ActiveSnippet code.\r\n");
				OnStatusChanged("Failed to generate ActiveSnippet.");
			}
			finally
			{
				System.Environment.CurrentDirectory = originalDirectory;
			}

			// Reached only after an exception, because the success and validation paths return
			// inside try, so usage prints after the directory is restored.
			OutputDetailedUsage(snippet);

			return false;
		}

		/// <summary>
		/// Returns null when there are compile errors or an exception, and callers treat null as
		/// failure. The Debug and KeepTempFiles settings are copied from this generator.
		/// </summary>
		private CodeTemplate CompileTemplate(string template)
		{
			try
			{
				var templateCompiler = new CodeTemplateCompiler(template);
				templateCompiler.Debug = Debug;
				templateCompiler.KeepTempFiles = KeepTempFiles;

				OnStatusChanged(string.Format("Compiling template \"{0}\"...", System.IO.Path.GetFileName(template)));
				if (Verbose)
					OnOutputString("Compiling template \"{0}\"...\r\n", template);

				templateCompiler.Compile();

				if (templateCompiler.Errors.Count > 0)
				{
					OnOutputString("Template compilation failed.\r\n");
					OutputCompilerErrors(templateCompiler.Errors);
					return null;
				}

				CodeTemplate instance = templateCompiler.CreateInstance();

				instance.Progress.OnProgress += Progress_OnProgress;

				return instance;
			}
			catch (System.IO.FileLoadException fle)
			{
				string message = string.Format(
						"Error loading assembly {0}.  Please make sure that you re-compile any custom assemblies against the current version of CodeSmith Generator.",
						fle.FileName);
				OnGeneratorError(template, false, 1, message, 0, 0);
				OnOutputString("Failed to compile ActiveSnippet template.\r\n");
				OnStatusChanged("Failed to compile ActiveSnippet template.");
			}
			catch (Exception ex)
			{
				OnGeneratorError(template, ex);
				OnOutputString("Failed to compile ActiveSnippet template.\r\n");
				OnStatusChanged("Failed to compile ActiveSnippet template.");
			}

			return null;
		}

		private void Progress_OnProgress(object sender, ProgressEventArgs e)
		{
			// Scales the value to a percentage with integer division, so Value 3 and MaximumValue
			// 8 give 300/8 = 37.
			int progress = (e.Value * 100) / e.MaximumValue;
			OnProgress(progress, e.MaximumValue);
		}
	}
}
