/*
 * Carries the options of a command line, each public field tagged with an attribute that names its
 * switch and allows it at most once. File takes the unnamed default argument, and the three
 * read-only properties sort it by extension, compared case-insensitively, so at most one of them
 * is true. A null or empty File makes all three false.
 */
using System;
using System.IO;
using CodeSmith.Core.CommandLine;
using CodeSmith.Engine.Utility;

namespace CodeSmith
{
	[DoNotObfuscate]
	public class CodeSmithArguments
	{
		[DefaultArgument(ArgumentType.AtMostOnce, HelpText = "Target template or project file.", LongName = "file")]
		public string File;

		[Argument(ArgumentType.AtMostOnce, HelpText = "Edit the template or project file.", ShortName = "e", LongName = "edit")]
		public bool Edit;

		[Argument(ArgumentType.AtMostOnce, HelpText = "Add output to a project file.", ShortName = "a", LongName = "add")]
		public bool Add;

		[Argument(ArgumentType.AtMostOnce, HelpText = "Manage outputs of a project file.", ShortName = "m", LongName = "manage")]
		public bool Manage;

		[Argument(ArgumentType.AtMostOnce, HelpText = "Remove all CodeSmith samples and configuration data.", LongName = "uninstall")]
		public bool Uninstall;

		public bool IsTemplateFile
		{
			get
			{
				if (string.IsNullOrEmpty(File)) return false;
				// Path.GetExtension keeps the dot and only the last suffix, so "Orders.CST"
				// matches, but "Orders.cst.bak" gives ".bak" and does not.
				return string.Equals(".cst", Path.GetExtension(File), StringComparison.OrdinalIgnoreCase);
			}
		}

		public bool IsProjectFile
		{
			get
			{
				if (string.IsNullOrEmpty(File)) return false;
				return string.Equals(".csp", Path.GetExtension(File), StringComparison.OrdinalIgnoreCase);
			}
		}

		public bool IsMapFile
		{
			get
			{
				if (string.IsNullOrEmpty(File)) return false;
				return string.Equals(".csmap", Path.GetExtension(File), StringComparison.OrdinalIgnoreCase);

			}
		}
	}
}
