using System;
using System.CodeDom;
using CodeSmith.Core.Util;

namespace CodeSmith.Engine.Utility;

public static class CodeDomExtensions
{
    public static void AddWriteLineTerminator(this CodeMemberMethod method)
    {
        AddWriteLineTerminator(method, null, -1);
    }


    public static void AddWriteLineTerminator(this CodeMemberMethod method, string file, int line)
    {
        // Emits writer.WriteLine() with no argument, which ends the current output line.
        var castStatement = new CodeExpressionStatement(
                              new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("writer"), "WriteLine"));

        if (!string.IsNullOrEmpty(file) && line >= 0)
            castStatement.LinePragma = new CodeLinePragma(file, line);

        method.Statements.Add(castStatement);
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
    /// Splits the text into lines and emits WriteLine for every piece but the last, then Write for
    /// the last piece only if it is non-empty, so trailing text stays on the open line. For
    /// example, quoted "a\r\nb" gives WriteLine("a") then Write("b"), while "a\n" gives
    /// WriteLine("a") and nothing more.
    /// </summary>
    public static void AddWriteStatements(this CodeMemberMethod method, string value, bool quoted, bool escaped, string file, int line)
    {
        // \r\n is replaced before a lone \r, so a Windows line break counts as one break and not
        // two.
        value = value.Replace("\r\n", "\n");
        value = value.Replace("\r", "\n");
        string[] lines = value.Split('\n');
        for (int i = 0; i < lines.Length; ++i)
        {
            string piece = lines[i];
            // Escaping runs before quoting, so the quote marks added next are not passed through
            // PrepareStatement.
            if (escaped)
                piece = StringUtil.PrepareStatement(piece);

            // Empty pieces are not wrapped in quotes, so an empty middle line emits
            // writer.WriteLine() with no argument text.
            if (quoted && piece.Length > 0)
                piece = "\"" + piece + "\"";

            // Every piece except the last was followed by a line break in the input.
            if (i != lines.Length - 1)
            {
                CodeExpressionStatement statement = new CodeExpressionStatement(
                    new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("writer"), "WriteLine",
                                                   new CodeSnippetExpression(piece)));
                // don't line directive dynamic lines
                if (!quoted && !string.IsNullOrEmpty(file) && line >= 0)
                    statement.LinePragma = new CodeLinePragma(file, line + i);
                method.Statements.Add(statement);
            }
            else if (piece.Length > 0)
            {
                // The last piece uses Write, so whatever is emitted next continues on the same
                // output line.
                CodeExpressionStatement statement = new CodeExpressionStatement(
                    new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("writer"), "Write",
                                                   new CodeSnippetExpression(piece)));

                // don't line directive dynamic lines
                if (!quoted && !string.IsNullOrEmpty(file) && line >= 0)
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
        // The code is inserted verbatim as a statement, so it must stand on its own in the target
        // language.
        var invokeMethod = new CodeSnippetStatement(code);

        if (!string.IsNullOrEmpty(file) && line >= 0)
            invokeMethod.LinePragma = new CodeLinePragma(file, line);

        method.Statements.Add(invokeMethod);
    }

    public static void AddExressionWrite(this CodeMemberMethod method, string value)
    {
        AddExressionWrite(method, value, null, -1);
    }

    public static void AddExressionWrite(this CodeMemberMethod method, string value, string file, int line)
    {
        // Unlike AddWriteStatements, the value is not split, escaped or quoted; its snippet's
        // result is passed straight to writer.Write.
        var snippet = new CodeExpressionStatement(
                              new CodeMethodInvokeExpression(
                                  new CodeVariableReferenceExpression("writer"),
                                  "Write",
                                  new CodeSnippetExpression(value)));

        if (!string.IsNullOrEmpty(file) && line >= 0)
            snippet.LinePragma = new CodeLinePragma(file, line);

        method.Statements.Add(snippet);
    }

    public static void AddInfoProperty(this CodeTypeDeclaration typeDecl, string name, object value)
    {
        // Records ICodeTemplateInfo as the interface that the generated property implements.
        typeDecl.AddLiteralProperty(name, value, typeof(ICodeTemplateInfo));
    }

    public static void AddLiteralProperty(this CodeTypeDeclaration typeDecl, string name, object value)
    {
        typeDecl.AddLiteralProperty(name, value, null);
    }

    public static void AddLiteralProperty(this CodeTypeDeclaration typeDecl, string name, object value, Type implements)
    {
        var property = new CodeMemberProperty();
        if (implements != null)
            property.ImplementationTypes.Add(implements);
        // Final makes the property non-virtual.
        property.Attributes = MemberAttributes.Final | MemberAttributes.Public;

        // With a null value, the property type is left unset.
        if (value != null)
            property.Type = new CodeTypeReference(value.GetType());

        property.Name = name;
        property.HasGet = true;
        property.HasSet = false;

        // A null value is treated as a string and reaches the last branch, so the getter returns a
        // null literal.
        var type = typeof(string);

        if (value != null)
            type = value.GetType();

        // A string array becomes an array creation with each element as a literal initializer.
        if (type == typeof(string[]))
        {
            var arg = value as string[];
            var arrayExpr = new CodeArrayCreateExpression(typeof(string[]));

            foreach (string s in arg)
                arrayExpr.Initializers.Add(new CodePrimitiveExpression(s));

            property.GetStatements.Add(new CodeMethodReturnStatement(arrayExpr));
        }
        else if (type == typeof(DateTime))
        {
            // A DateTime is rebuilt in the generated code as new DateTime(ticks), using its Ticks
            // value.
            property.GetStatements.Add(new CodeMethodReturnStatement(
                                          new CodeObjectCreateExpression(
                                            typeof(DateTime),
                                            new CodePrimitiveExpression(((DateTime)value).Ticks))));
        }
        else if (type.IsEnum)
        {
            // An enum is written as SimpleTypeName.Member, for example Color.Red, so its namespace
            // must be resolvable where the code is compiled.
            property.GetStatements.Add(new CodeMethodReturnStatement(
                                          new CodeSnippetExpression(
                                              $"{value.GetType().Name}.{value}")));
        }
        else
        {
            // Everything else goes through CodePrimitiveExpression as a literal.
            property.GetStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(value)));
        }

        typeDecl.Members.Add(property);
    }
}
