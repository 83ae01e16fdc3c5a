using System;
using System.CodeDom.Compiler;
using System.IO;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Compiles one template file through the TemplateEngine (whose Compile holds the licence check)
    /// and creates instances of it. Debug, Namespace and TypeName change the template's own
    /// settings for this compile; a compile with any of them set is not taken from the cache.
    /// </summary>
    public class CodeTemplateCompiler
    {
        private readonly string _templatePath;
        private readonly ICodeTemplateInfo _templateInfo;
        private TemplateEngine _engine;
        private CompileTemplateResult _compileResult;
        private string _generatedSource;

        public CodeTemplateCompiler(string templatePath)
        {
            _templatePath = Path.GetFullPath(templatePath);
            Errors = new CompilerErrorCollection();
        }

        /// <summary>
        /// The template's text is taken from the info, so a template held in memory compiles too.
        /// </summary>
        public CodeTemplateCompiler(ICodeTemplateInfo templateInfo)
            : this(templateInfo.FullPath)
        {
            _templateInfo = templateInfo;
        }

        public bool Debug { get; set; }

        /// <summary>
        /// Kept for the callers' settings; the engine keeps the temporary files of every compile
        /// in its template cache folder.
        /// </summary>
        public bool KeepTempFiles { get; set; }

        /// <summary>The namespace of the generated class, instead of the template's own.</summary>
        public string Namespace { get; set; }

        /// <summary>The name of the generated class, instead of the template's own.</summary>
        public string TypeName { get; set; }

        /// <summary>Where each compile error is written as well, one per line.</summary>
        public TextWriter CompilerOutputWriter { get; set; }

        public CompilerErrorCollection Errors { get; private set; }

        /// <summary>
        /// The C# (or VB) source generated for the template by the last compile; empty when the
        /// template does not parse.
        /// </summary>
        public string GeneratedAssemblySourceCode
        {
            get
            {
                if (_generatedSource == null && _engine != null)
                {
                    TemplateParseResult parseResult = _engine.Parse(Path.GetFileName(_templatePath));
                    _generatedSource = parseResult.Success ? _engine.GenerateTemplateSource(parseResult) : string.Empty;
                }

                return _generatedSource ?? string.Empty;
            }
        }

        public void Compile()
        {
            Compile(null, false);
        }

        /// <summary>
        /// Compiles the template; with outputAssembly, a successful build is also copied to
        /// outputFile.
        /// </summary>
        public void Compile(string outputFile, bool outputAssembly)
        {
            var host = new CompilerHost(this, DefaultEngineHost.GetDirectoryOrTempPath(_templatePath));
            string fileName = Path.GetFileName(_templatePath);
            if (_templateInfo != null)
                host.RegisteredContent[fileName] = _templateInfo.GetContent();

            _engine = new TemplateEngine(host);
            _generatedSource = null;
            bool useCache = !Debug && string.IsNullOrEmpty(Namespace) && string.IsNullOrEmpty(TypeName);
            _compileResult = _engine.Compile(fileName, useCache);

            Errors = _compileResult.Errors.ToCompilerErrorCollection();
            if (CompilerOutputWriter != null)
            {
                foreach (CompilerError error in Errors)
                    CompilerOutputWriter.WriteLine(error.ToString());
            }

            if (outputAssembly && !string.IsNullOrEmpty(outputFile) && _compileResult.Success)
                File.Copy(_compileResult.PathToAssembly, outputFile, true);
        }

        /// <summary>
        /// A new instance of the compiled template; Compile must have succeeded.
        /// </summary>
        public CodeTemplate CreateInstance()
        {
            if (_compileResult == null)
                throw new InvalidOperationException("The template has not been compiled.");

            return _compileResult.CreateTemplateInstance();
        }

        /// <summary>
        /// Hands the compiler's settings to the parsed template before its code is generated.
        /// </summary>
        private class CompilerHost : DefaultEngineHost
        {
            private readonly CodeTemplateCompiler _compiler;

            public CompilerHost(CodeTemplateCompiler compiler, string basePath)
                : base(basePath)
            {
                _compiler = compiler;
            }

            public override void PostProcessParseResult(TemplateParseResult templateResult)
            {
                base.PostProcessParseResult(templateResult);

                if (_compiler.Debug)
                    templateResult.Debug = true;

                if (!string.IsNullOrEmpty(_compiler.Namespace))
                    templateResult.Namespace = _compiler.Namespace;

                if (!string.IsNullOrEmpty(_compiler.TypeName))
                    templateResult.ClassName = _compiler.TypeName;
            }
        }
    }
}
