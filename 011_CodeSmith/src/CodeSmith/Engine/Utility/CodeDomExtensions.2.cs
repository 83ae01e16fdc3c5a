using System;
using System.CodeDom;

using CodeSmith.Engine;

namespace CodeSmith.Engine.Utility {
	public static class CodeDomExtensions
    {
        public static void AddWriteLineTerminator(this CodeMemberMethod method)
        {
            AddWriteLineTerminator(method, null, -1);
        }

        public static void AddWriteLineTerminator(this CodeMemberMethod method, string file, int line)
        {
            // Emits writer.WriteLine() with no arguments, which ends the current output line.
            var statement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("writer"), "WriteLine"));

            if (!String.IsNullOrEmpty(file) && line >= 0)
                statement.LinePragma = new CodeLinePragma(file, line);

            method.Statements.Add(statement);
        }

		public static void AddWriteStatements(this CodeMemberMethod method, string value)
        {
            AddWriteStatements(method, value, true, true, null, -1);
        }

        public static void AddWriteStatements(this CodeMemberMethod method, string value, string file, int line)
        {
            AddWriteStatements(method, value, true, true, file, line);
        }

        public static void AddWriteStatements(this CodeMemberMethod method, string value, bool quoted)
        {
            AddWriteStatements(method, value, quoted, true, null, -1);
        }

        public static void AddWriteStatements(this CodeMemberMethod method, string value, bool quoted, bool escaped)
        {
            AddWriteStatements(method, value, quoted, escaped, null, -1);
        }

        public static void AddWriteStatements(this CodeMemberMethod method, string value, bool quoted, string file, int line)
        {
            AddWriteStatements(method, value, quoted, true, file, line);
        }

        /// <summary>
        /// quoted decides whether each piece is wrapped in double quotes as a string literal or
        /// emitted as raw code text; escaped decides whether StringUtil.PrepareStatement is applied
        /// to the piece first.
        /// </summary>
        public static void AddWriteStatements(this CodeMemberMethod method, string value, bool quoted, bool escaped, string file, int line)
        {
            // CRLF and lone CR are changed to LF first so every line-break style splits the same
            // way; "a\r\nb" and "a\rb" both become the pieces a and b.
            value = value.Replace("\r\n", "\n");
            value = value.Replace("\r", "\n");
            string[] lines = value.Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                string t = lines[i];

                if (escaped)
                    t = StringUtil.PrepareStatement(t);

                // An empty piece stays empty even when quoted, and the length checks below depend
                // on that.
                if (quoted && t.Length > 0)
                    t = "\"" + t + "\"";

                // The last piece gets Write because no line break followed it in the input. Quoted
                // "a\nb" gives WriteLine("a") then Write("b"). For "a\n" the trailing empty piece
                // is dropped, which leaves only WriteLine("a").
                if (i == lines.Length - 1 || (i == 0 && lines.Length == 1))
                {
                    if (t.Length > 0)
                    {
                        var statement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("writer"), "Write", new CodeSnippetExpression(t)));

                        if (!quoted && !String.IsNullOrEmpty(file) && line >= 0)
                            statement.LinePragma = new CodeLinePragma(file, line + i);

                        method.Statements.Add(statement);
                    }
                }
                else
                {
                    // An empty middle piece becomes an empty snippet, so the call writes only a
                    // line break.
                    var statement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("writer"), "WriteLine", new CodeSnippetExpression(t)));

                    if (!quoted && !String.IsNullOrEmpty(file) && line >= 0)
                        statement.LinePragma = new CodeLinePragma(file, line + i);

                    method.Statements.Add(statement);
                }
            }
        }

        public static void AddCode(this CodeMemberMethod method, string code)
        {
            AddCode(method, code, null, -1);
        }

        public static void AddCode(this CodeMemberMethod method, string code, string file, int line)
        {
            // The code text goes in unchanged as a statement, so it must be complete statement
            // syntax in the target language.
            var statement = new CodeSnippetStatement(code);

            if (!String.IsNullOrEmpty(file) && line >= 0)
                statement.LinePragma = new CodeLinePragma(file, line);

            method.Statements.Add(statement);
        }

        public static void AddExressionWrite(this CodeMemberMethod method, string value)
        {
            AddExressionWrite(method, value, null, -1);
        }

        public static void AddExressionWrite(this CodeMemberMethod method, string value, string file, int line)
        {
            // Unlike AddWriteStatements, value is one expression passed to Write as it is, with no
            // splitting, quoting or escaping.
            var statement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("writer"), "Write", new CodeSnippetExpression(value)));

            if (!String.IsNullOrEmpty(file) && line >= 0)
                statement.LinePragma = new CodeLinePragma(file, line);

            method.Statements.Add(statement);
        }

        /// <summary>
        /// Adds an property that returns a constant value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void AddInfoProperty(this CodeTypeDeclaration typeDecl, string name, object value)
        {
            AddLiteralProperty(typeDecl, name, value, typeof(ICodeTemplateInfo));
        }

        /// <summary>
        /// Adds an property that returns a constant value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void AddLiteralProperty(this CodeTypeDeclaration typeDecl, string name, object value)
        {
            AddLiteralProperty(typeDecl, name, value, null);
        }

        /// <summary>
        /// Adds an Implemented Interface property that returns a constant value.
        /// </summary>
        /// <param name="typeDecl">The type Declaration.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="implements">The implements.</param>
        public static void AddLiteralProperty(this CodeTypeDeclaration typeDecl, string name, object value, Type implements)
        {
            var prop = new CodeMemberProperty();

            if (implements != null)
                prop.ImplementationTypes.Add(implements);

            prop.Attributes = MemberAttributes.Public | MemberAttributes.Final;

            // For a null value the property type is left unset, and the final branch makes the
            // getter return null.
            if (value != null)
                prop.Type = new CodeTypeReference(value.GetType());

            prop.Name = name;
            prop.HasGet = true;
            prop.HasSet = false;

            Type t = typeof(string);
            if (value != null)
                t = value.GetType();

            // Most values become a primitive literal, but three cases differ: DateTime is rebuilt
            // from its Ticks count, and an enum becomes the snippet TypeName.Member using the
            // short type name, which the generated code must be able to resolve.
            if (t == typeof(string[]))
            {
                var arrayValue = value as string[];
                // Each string becomes a literal initializer, so the generated getter creates a new
                // array on every call.
                var arrayExp = new CodeArrayCreateExpression(typeof(string[]), new CodeExpression[0]);
                foreach (string val in arrayValue)
                {
                    arrayExp.Initializers.Add(new CodePrimitiveExpression(val));
                }
                prop.GetStatements.Add(new CodeMethodReturnStatement(arrayExp));
            }
            else if (t == typeof(DateTime)) //CodeDom bug does not generate string for DateTime type
                prop.GetStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(typeof(DateTime), new CodePrimitiveExpression(((DateTime)value).Ticks))));
            else if (t.IsEnum)
                prop.GetStatements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression(String.Format("{0}.{1}", value.GetType().Name, value.ToString()))));
            else
                prop.GetStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(value)));

            typeDecl.Members.Add(prop);
        }
    }
}
