/*
 * Represents one diagnostic from parsing, compiling or validating a template as a single kind of
 * object for display, sorting and storage. Constructors convert from a template AST node, an
 * Actipro IParseError, a CodeDom CompilerError or a ValidationError. Each sets the Type that
 * records the source and maps the source's severity onto TemplateErrorLevel. The class also
 * converts the other way, exposing itself as an IParseError and producing a CompilerError.
 * Equality is defined over path, text, position, type, number and level.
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
    public class TemplateError : IParseError, IEquatable<TemplateError>, IComparable<TemplateError>
    {
        /// <summary>
        /// Set only by the full constructor and the IParseError conversion; it takes no part in
        /// equality or hashing.
        /// </summary>
        private readonly IClassificationType _classificationType;

        public TemplateError(string errorNumber, string description, string filePath, TextPositionRange positionRange, TemplateErrorLevel level, TemplateErrorType errorType)
            : this(errorNumber, description, filePath, positionRange, level, errorType, null)
        {

        }

        public TemplateError(string errorNumber, string description, string filePath, TextPositionRange positionRange, TemplateErrorLevel level, TemplateErrorType errorType, IClassificationType classificationType)
        {
            ErrorNumber = errorNumber;
            Description = description;
            FilePath = filePath;
            PositionRange = positionRange;
            Level = level;
            Type = errorType;
            _classificationType = classificationType;
        }

        public TemplateError(ITemplateAstNode node, string description) 
            : this(node, string.Empty, description, false)
        {
            
        }

        public TemplateError(ITemplateAstNode node, string number, string description)
             : this(node, number, description, false)
        {

        }

        /// <summary>
        /// Spans the node from its start to its end position and always has type Parse. The shorter
        /// node overloads pass isWarning as false, so they produce errors.
        /// </summary>
        public TemplateError(ITemplateAstNode node, string number, string description, bool isWarning)
        {
            FilePath = node.FilePath;
            PositionRange = new TextPositionRange(node.StartPosition, node.EndPosition);
            Description = description;
            Level = isWarning ? TemplateErrorLevel.Warning : TemplateErrorLevel.Error;
            Type = TemplateErrorType.Parse;
            ErrorNumber = number;
        }

        /// <summary>
        /// ErrorNumber is not set here; Information and any unrecognised level both become Message.
        /// </summary>
        public TemplateError(IParseError error, string filePath)
        {
            FilePath = filePath;
            _classificationType = error.ClassificationType;
            Description = error.Description;
            switch (error.Level)
            {
                case ParseErrorLevel.Error:
                    Level = TemplateErrorLevel.Error;
                    break;
                case ParseErrorLevel.Information:
                    Level = TemplateErrorLevel.Message;
                    break;
                case ParseErrorLevel.Warning:
                    Level = TemplateErrorLevel.Warning;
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
            ErrorNumber = error.ErrorNumber;

            Description = error.ErrorText;

            FilePath = error.FileName;
            PositionRange = new TextPositionRange(error.Line - 1, error.Column - 1, error.Line - 1, error.Column - 1);

            Level = error.IsWarning ? TemplateErrorLevel.Warning : TemplateErrorLevel.Error;
            Type = TemplateErrorType.Compile;
        }

        /// <summary>
        /// Only the message, path and Validation type are set; number, position and level keep
        /// their default values.
        /// </summary>
        public TemplateError(ValidationError error, string filePath)
        {
            Description = error.Message;

            FilePath = filePath;

            Type = TemplateErrorType.Validation;
        }

        public string ErrorNumber { get; private set; }

        public string Description { get; private set; }

        public string FilePath { get; private set; }

        public string FileName { get { return Path.GetFileName(FilePath); } }

        public TextPositionRange PositionRange { get; private set; }

        public TemplateErrorLevel Level { get; private set; }

        public TemplateErrorType Type { get; private set; }

        internal CompilerError ToCompilerError()
        {
            // Only the start position carries over, as its display line and character; the end of
            // the range is dropped.
            return new CompilerError(FilePath, PositionRange.StartPosition.DisplayLine, PositionRange.StartPosition.DisplayCharacter, ErrorNumber, Description)
            {
                IsWarning = IsWarning
            };
        }

        public bool IsWarning { get { return Level == TemplateErrorLevel.Warning; } }

        public bool IsError { get { return Level == TemplateErrorLevel.Error; } }

        IClassificationType IParseError.ClassificationType { get { return _classificationType; } }

        ParseErrorLevel IParseError.Level
        {
            get
            {
                // The inverse of the mapping in the IParseError constructor; Message and any other
                // level report as Information.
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
            // Builds a compiler-style line such as "Main.cst(3,5): warning CS0168: text". Every
            // level other than Warning, including Message, prints as "error".
            return string.Format("{0}({1},{2}): {3} {4}: {5}", FilePath, PositionRange.StartPosition.DisplayLine, PositionRange.StartPosition.DisplayCharacter, IsWarning ? "warning" : "error", ErrorNumber, Description);
        }

        int IComparable<TemplateError>.CompareTo(TemplateError other)
        {
            // The arguments are in reverse order, so sorting puts paths in descending
            // case-insensitive order. Errors from the same file compare as equal whatever their
            // position.
            return string.Compare(other.FilePath, FilePath, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(TemplateError other)
        {
            // Path and description compare ignoring case, while ErrorNumber compares ordinally
            // with case; the classification type is not compared.
            if (string.Compare(other.FilePath, FilePath, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            if (string.Compare(other.Description, Description, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            if (other.PositionRange != PositionRange)
                return false;

            if (other.Type != Type)
                return false;

            if (other.ErrorNumber != ErrorNumber)
                return false;

            if (other.Level != Level)
                return false;

            return true;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TemplateError))
                return false;

            return Equals((TemplateError) obj);
        }

        public override int GetHashCode()
        {
            // Hashes path and description with the same case-insensitive comparer that Equals
            // uses, so errors differing only in that casing still hash alike; XOR combines the
            // fields.
            return (FilePath != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath) : 0) ^
                   (Description != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Description) : 0) ^
                   PositionRange.GetHashCode() ^
                   Type.GetHashCode() ^
                   (ErrorNumber != null ? ErrorNumber.GetHashCode() : 0) ^
                   Level.GetHashCode();
        }

        /// <summary>
        /// The three factory methods only forward to the matching constructors.
        /// </summary>
        public static TemplateError FromCompilerError(CompilerError compilerError)
        {
            return new TemplateError(compilerError);
        }

        public static TemplateError FromParserError(IParseError error, string filePath)
        {
            return new TemplateError(error,filePath);
        }

        public static TemplateError FromValidationError(ValidationError error, string filePath)
        {
            return new TemplateError(error, filePath);
        }
    }
}
