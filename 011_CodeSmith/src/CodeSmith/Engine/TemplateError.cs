/*
 * Holds one diagnostic from template parsing, compiling or validation, with paths, a text range, a
 * severity and a category. Constructors convert from another TemplateError, an AST node, an editor
 * parse error, a CodeDOM compiler error or a validation error. Through IParseError an instance can
 * go back to the editor, and ToCompilerError turns it back into a CodeDOM error. Equality compares
 * paths and description ignoring case, while ordering looks only at FilePath.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine
{
	[Serializable]
	public class TemplateError : IEquatable<TemplateError>, IComparable<TemplateError>, IParseError
	{
		#region Constructors

		public TemplateError(TemplateError error, string filePath)
		{
			// A non-empty filePath replaces SourceFilePath, but FilePath keeps the copied error's
			// value and takes filePath only when that value is empty.
			SourceFilePath = !string.IsNullOrEmpty(filePath) ? filePath : error.SourceFilePath;
			FilePath = string.IsNullOrEmpty(error.FilePath) ? filePath : error.FilePath;
			ErrorNumber = error.ErrorNumber;
			Description = error.Description;
			Level = error.Level;
			Type = error.Type;
			PositionRange = error.PositionRange;
		}

		public TemplateError(
			string errorNumber,
			string description,
			string filePath,
			TextPositionRange positionRange,
			TemplateErrorLevel level,
			TemplateErrorType errorType)
			: this(errorNumber, description, filePath, positionRange, level, errorType, null)
		{ }

		public TemplateError(
			string errorNumber,
			string description,
			string filePath,
			TextPositionRange positionRange,
			TemplateErrorLevel level,
			TemplateErrorType errorType,
			IClassificationType classificationType)
		{
			ErrorNumber = errorNumber;
			Description = description;

			SourceFilePath = FilePath = filePath;
			PositionRange = positionRange;
			Level = level;
			Type = errorType;
			_classificationType = classificationType;
		}

		public TemplateError(ITemplateAstNode node, string description)
			: this(node, string.Empty, description, false)
		{ }

		public TemplateError(ITemplateAstNode node, string number, string description)
			: this(node, number, description, false)
		{ }

		/// <summary>
		/// Errors built from AST nodes are always parse errors; the shorter overloads pass
		/// isWarning false and, for the two-argument form, an empty number.
		/// </summary>
		public TemplateError(ITemplateAstNode node, string number, string description, bool isWarning)
		{
			SourceFilePath = FilePath = node.FilePath;
			PositionRange = new TextPositionRange(node.StartPosition, node.EndPosition);
			Description = description;
			Level = isWarning ? TemplateErrorLevel.Warning : TemplateErrorLevel.Error;
			Type = TemplateErrorType.Parse;
			ErrorNumber = number;
		}

		public TemplateError(IParseError error, string filePath)
		{
			SourceFilePath = FilePath = filePath;
			_classificationType = error.ClassificationType;
			Description = error.Description;

			// Editor severity maps onto template severity; Information and any unrecognised level
			// both become Message.
			switch (error.Level)
			{
				case ParseErrorLevel.Error:
					Level = TemplateErrorLevel.Error;
					break;
				case ParseErrorLevel.Warning:
					Level = TemplateErrorLevel.Warning;
					break;
				case ParseErrorLevel.Information:
					Level = TemplateErrorLevel.Message;
					break;
				default:
					Level = TemplateErrorLevel.Message;
					break;
			}

			PositionRange = error.PositionRange;
			Type = TemplateErrorType.Parse;
		}

		public TemplateError(CompilerError error)
		{
			SourceFilePath = FilePath = error.FileName;
			ErrorNumber = error.ErrorNumber;
			Description = error.ErrorText;
			PositionRange = ToTextPositionRange(error.Line, error.Column);

			Level = error.IsWarning ? TemplateErrorLevel.Warning : TemplateErrorLevel.Error;
			Type = TemplateErrorType.Compile;
		}

		public TemplateError(ValidationError error)
		{
			Description = error.Message;
			Level = TemplateErrorLevel.Error;
			Type = TemplateErrorType.Validation;

			// Only PropertyRequiredValidationError carries location data; any other validation
			// error leaves both paths and the range unset.
			var requiredValidationError = error as PropertyRequiredValidationError;
			if (requiredValidationError == null)
				return;

			// For a subtemplate the error is reported against SourceFilePath, so both paths end up
			// the same.
			FilePath = requiredValidationError.IsSubTemplate ? requiredValidationError.SourceFilePath : requiredValidationError.FilePath;
			SourceFilePath = requiredValidationError.SourceFilePath;
			PositionRange = ToTextPositionRange(requiredValidationError.Line, requiredValidationError.Column);
		}

		#endregion

		public string ErrorNumber { get; private set; }
		public string Description { get; private set; }

		public string SourceFilePath { get; private set; }
		public string FilePath { get; private set; }
		public string FileName
		{
			get { return Path.GetFileName(FilePath); }
		}

		public TextPositionRange PositionRange { get; private set; }

		public TemplateErrorLevel Level { get; private set; }

		public TemplateErrorType Type { get; private set; }

		internal CompilerError ToCompilerError()
		{
			// Display line and character give the CodeDOM error its position; SourceFilePath and
			// the classification type are not carried over.
			return new CompilerError(FilePath, PositionRange.StartPosition.DisplayLine, PositionRange.StartPosition.DisplayCharacter, ErrorNumber, Description)
					   {IsWarning = IsWarning};
		}

		public bool IsError
		{
			get { return Level == TemplateErrorLevel.Error; }
		}

		public bool IsMessage
		{
			get { return Level == TemplateErrorLevel.Message; }
		}

		public bool IsWarning
		{
			get { return Level == TemplateErrorLevel.Warning; }
		}

		IClassificationType IParseError.ClassificationType
		{
			get { return _classificationType; }
		}

		ParseErrorLevel IParseError.Level
		{
			get
			{
				// This reverses the mapping in the IParseError constructor, with Message and
				// unknown levels both becoming Information.
				switch (Level)
				{
					case TemplateErrorLevel.Error:
						return ParseErrorLevel.Error;
					case TemplateErrorLevel.Warning:
						return ParseErrorLevel.Warning;
					case TemplateErrorLevel.Message:
						return ParseErrorLevel.Information;
					default:
						return ParseErrorLevel.Information;
				}
			}
		}

		public override string ToString()
		{
			// Produces compiler-style text such as "path(3,5): error 101: text"; anything that is
			// not a warning, messages included, is labelled error.
			string error = string.Format(
				"{0}({1},{2}): {3} {4}: {5}",
				FilePath,
				PositionRange.StartPosition.DisplayLine,
				PositionRange.StartPosition.DisplayCharacter,
				IsWarning ? "warning" : "error",
				ErrorNumber,
				Description);

			return error;
		}

		#region IComparable<TemplateError> Members

		int IComparable<TemplateError>.CompareTo(TemplateError other)
		{
			// This compares other against this, the reverse of the usual order, so a sort with it
			// yields file paths in descending order ignoring case; no other field is looked at.
			return string.Compare(other.FilePath, FilePath, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region IEquatable<TemplateError> Members

		public bool Equals(TemplateError other)
		{
			// Paths and description match ignoring case while ErrorNumber must match exactly, the
			// same way GetHashCode hashes each field, so equal errors get equal hashes.
			if (string.Compare(other.SourceFilePath, SourceFilePath, StringComparison.OrdinalIgnoreCase) != 0) return false;
			if (string.Compare(other.FilePath, FilePath, StringComparison.OrdinalIgnoreCase) != 0) return false;
			if (string.Compare(other.Description, Description, StringComparison.OrdinalIgnoreCase) != 0) return false;
			if (other.PositionRange != PositionRange) return false;
			if (other.Type != Type) return false;
			if (other.ErrorNumber != ErrorNumber) return false;
			if (other.Level != Level) return false;

			return true;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is TemplateError)) return false;

			return Equals((TemplateError)obj);
		}

		public override int GetHashCode()
		{
			// XOR of the field hashes, with a null string contributing 0.
			return ((SourceFilePath != null ?
				StringComparer.OrdinalIgnoreCase.GetHashCode(SourceFilePath)
				: 0) ^ (FilePath != null
					? StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath)
					: 0) ^ (Description != null
						? StringComparer.OrdinalIgnoreCase.GetHashCode(Description)
						: 0) ^ PositionRange.GetHashCode() ^ Type.GetHashCode() ^ (ErrorNumber != null
							? ErrorNumber.GetHashCode()
							: 0) ^ Level.GetHashCode());
		}

		#endregion

		/// <summary>
		/// The editor classification returned through IParseError, set only by constructors that
		/// receive one and null otherwise.
		/// </summary>
		private readonly IClassificationType _classificationType;

		private TextPositionRange ToTextPositionRange(int line, int column)
		{
			// Only positive values are decremented, so a 0 line or column stays 0 instead of
			// becoming -1.
			if (line > 0) line--;
			if (column > 0) column--;
			return new TextPositionRange(line, column, line, column);
		}
	}
}
