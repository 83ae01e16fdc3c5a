/*
 * Collects template errors and warnings from compiler results, parser errors, validation errors,
 * AST nodes or another collection, wrapping each in a TemplateError, and lets callers query, clear
 * by type or file, and convert them back. Every overload hands off to the inherited Add or
 * AddRange, so the per-item conversion lives in the TemplateError constructors. Queries and clears
 * filter on each entry's IsError, Type and SourceFilePath, and file paths are compared without
 * regard to case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom.Compiler;
using System.Linq;

using ActiproSoftware.Text.Parsing;
using CodeSmith.Core.Collections;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine
{
    [Serializable]
    public class TemplateErrorCollection : SmartObservableCollection<TemplateError>
    {
        /// <summary>
        /// Add a parse error
        /// </summary>
        public void Add(CompilerError error)
        {
            Add(new TemplateError(error));
        }

        /// <summary>
        /// Add parse errors
        /// </summary>
        public void Add(CompilerErrorCollection errors)
        {
            // OrderBy on IsWarning puts false before true, so errors come before warnings, and the
            // sort is stable, so [warn A, err B, warn C] is added as [err B, warn A, warn C].
            AddRange(errors.Cast<CompilerError>().OrderBy(compilerError => compilerError.IsWarning).Select(compilerError => new TemplateError(compilerError)));
        }

        /// <summary>
        /// Add parse errors
        /// </summary>
        public void AddRange(IEnumerable<IParseError> errors, string filePath)
        {
            AddRange(errors.Select(error => new TemplateError(error, filePath)));
        }

        /// <summary>
        /// Add parse errors
        /// </summary>
        public void AddRange(IEnumerable<ValidationError> errors)
        {
            AddRange(errors.Select(error => new TemplateError(error)));
        }

        /// <summary>
        /// Add parse errors
        /// </summary>
        public void AddRange(TemplateErrorCollection errors, string filePath)
        {
            // Each entry is rewrapped with the given path, so the added copies carry filePath
            // while the source collection's entries are left as they are.
            AddRange(errors.Select(error => new TemplateError(error, filePath)));
        }

        /// <summary>
        /// Add a parse error
        /// </summary>
        public void Add(ITemplateAstNode node, string description)
        {
            Add(new TemplateError(node, description));
        }

        /// <summary>
        /// Add a parse error
        /// </summary>
        public void Add(ITemplateAstNode node, string number, string description)
        {
            Add(new TemplateError(node, number, description));
        }

        /// <summary>
        /// Add a parse error
        /// </summary>
        public void Add(ITemplateAstNode node, string number, string description, bool isWarning)
        {
            Add(new TemplateError(node, number, description, isWarning));
        }

        /// <summary>
        /// Add a parse error
        /// </summary>
        public void Add(TemplateError error, string filePath)
        {
            Add(new TemplateError(error, filePath));
        }

        /// <summary>
        /// Indicates whether or not the result has parse errors
        /// </summary>
        public bool HasErrors
        {
            // Warnings are ignored, so a collection holding only warnings reports false.
            get { return this.Any(templateError => templateError.IsError); }
        }

        public bool HasParserErrors
        {
            // True only for errors, not warnings, whose type is Parse or TranslatedParse.
            get { return this.Any(templateError => templateError.IsError && (templateError.Type == TemplateErrorType.Parse || templateError.Type == TemplateErrorType.TranslatedParse)); }
        }

        /// <summary>
        /// Called with no arguments, errorTypes is an empty array and the whole collection is
        /// cleared.
        /// </summary>
        public void Clear(params TemplateErrorType[] errorTypes)
        {
            if (Count <= 0)
                return;

            if (errorTypes != null && errorTypes.Length > 0)
            {
                // Each listed type is removed in its own pass, and entries of types not listed
                // stay.
                foreach (TemplateErrorType errorType in errorTypes)
                    RemoveWhere(te => te.Type == errorType);

                return;
            }

            // The inherited parameterless Clear; a bare Clear() would bind to this params overload
            // and call itself.
            base.Clear();
        }

        public void Clear(string filePath, TemplateErrorType? errorType = null)
        {
            if (Count <= 0)
                return;

            // Without a type, every entry for the file is removed whatever its type.
            if (!errorType.HasValue)
            {
                // string.Equals treats two nulls as equal, so a null filePath matches entries that
                // have no source path.
                RemoveWhere(te => (string.Equals(te.SourceFilePath, filePath, StringComparison.OrdinalIgnoreCase)));
                return;
            }

            RemoveWhere(te => (string.Equals(te.SourceFilePath, filePath, StringComparison.OrdinalIgnoreCase) && te.Type == errorType.Value));
        }

        public bool HasFileErrors(string filePath)
        {
            return this.Any(templateError => (string.Equals(templateError.SourceFilePath, filePath, StringComparison.OrdinalIgnoreCase)));
        }

        public CompilerErrorCollection ToCompilerErrorCollection()
        {
            CompilerErrorCollection errors = new CompilerErrorCollection();

            // The result keeps this collection's order and includes warnings as well as errors.
            foreach (TemplateError error in this)
                errors.Add(error.ToCompilerError());

            return errors;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // Each entry goes on its own line, and an empty collection yields an empty string.
            foreach (TemplateError error in this)
            {
                result.AppendLine(error.ToString());
            }

            return result.ToString();
        }
    }
}
