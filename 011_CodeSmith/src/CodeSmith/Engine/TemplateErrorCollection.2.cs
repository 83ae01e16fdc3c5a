/*
 * Gathers TemplateErrors from every stage of template processing in one set, whose entries are
 * matched by TemplateError's Equals and GetHashCode. The Add overloads wrap compiler, parser and
 * AST-node inputs in TemplateError before adding them. Queries ask whether real errors exist
 * overall, from parsing, or for one file. Clear removes one file's entries, optionally only those
 * of one type. The contents can be turned back into a CodeDom CompilerErrorCollection or a text
 * listing.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using CodeSmith.Core.Collections;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine
{
    [Serializable]
    public class TemplateErrorCollection : ObservableHashSet<TemplateError>
    {
        public void Add(CompilerError error)
        {
            Add(new TemplateError(error));
        }

        public void Add(CompilerErrorCollection errors)
        {
            // OrderBy on IsWarning puts false first, so the batch's errors are added before its
            // warnings.
            foreach (CompilerError error in errors.Cast<CompilerError>().OrderBy(e => e.IsWarning))
            {
                Add(new TemplateError(error));
            }
        }

        public void Add(IParseError error, string filePath)
        {
            Add(new TemplateError(error, filePath));
        }

        public void AddRange(IEnumerable<IParseError> errors, string filePath)
        {
            foreach (var error in errors)
                Add(new TemplateError(error, filePath));
        }

        public void AddRange(IEnumerable<TemplateError> errors)
        {
            foreach (var error in errors)
                Add(error);
        }

        /// <summary>
        /// The node overloads without isWarning record errors, not warnings.
        /// </summary>
        public void Add(ITemplateAstNode node, string description)
        {
            Add(new TemplateError(node,description));
        }

        public void Add(ITemplateAstNode node, string number, string description)
        {
	        Add(new TemplateError(node, number, description));
        }

	    public void Add(ITemplateAstNode node, string number, string description, bool isWarning)
        {
            Add(new TemplateError(node, number, description,isWarning));
        }

        public bool HasErrors
        {
            // Only the Error level counts; warnings and messages leave this false.
            get { return this.Any(e => e.IsError); }
                    }

        public bool HasParserErrors
        {
            // TranslatedParse counts as well as Parse; compile and validation errors do not.
            get { return this.Any(e => e.IsError && (e.Type == TemplateErrorType.Parse || e.Type == TemplateErrorType.TranslatedParse)); }
        }

        public void Clear(string filePath, TemplateErrorType? errorType = null)
        {
            // The path match ignores case. With a null type, every entry for the file goes;
            // otherwise only that type goes, so clearing Compile for a file keeps its Parse
            // entries.
            if (errorType == null)
                RemoveWhere(e => string.Equals(e.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
            else
                RemoveWhere(e => string.Equals(e.FilePath, filePath, StringComparison.OrdinalIgnoreCase) && e.Type == errorType.Value);
        }

        public bool HasFileErrors(string filePath)
        {
            return this.Any(e => string.Equals(e.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
                    }

        public CompilerErrorCollection ToCompilerErrorCollection()
        {
            CompilerErrorCollection errors = new CompilerErrorCollection();

            foreach (TemplateError error in this)
            {
                // Each entry keeps only its start position; see TemplateError.ToCompilerError.
                errors.Add(error.ToCompilerError());
            }

            return errors;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // One line per entry, from TemplateError.ToString, in the set's enumeration order.
            foreach (TemplateError e in this)
                sb.AppendLine(e.ToString());

            return sb.ToString();
        }
    }
}
