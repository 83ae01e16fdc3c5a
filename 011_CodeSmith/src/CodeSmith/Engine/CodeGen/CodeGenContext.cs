using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;
using System.CodeDom;
using CodeSmith.Core.Common;

namespace CodeSmith.Engine.CodeGen
{
    public class CodeGenContext
    {
        private CodeGenContext _rootContext;
        private CodeGenContext _parentContext;
        private TemplateParseResult _parseResult;
        private IEngineHost _host;
        private CodeCompileUnit _codeCompileUnit;
        private CodeNamespace _codeNamespace;
        private CodeTypeDeclaration _codeTypeDeclaration;
        private CodeMemberMethod _setPropertyDefaultsMethod;
        private CodeMemberMethod _setUnknownDirectiveAttributesMethod;
        private CodeMemberMethod _createChildControlsMethod;
        private CodeMemberMethod _renderMethod;

        /// <summary>
        /// Top-level context: with no root and no parent, RootContext resolves to this instance.
        /// </summary>
        public CodeGenContext(TemplateParseResult parseResult, IEngineHost host)
            : this(null, null, parseResult, host)
        {
        }

        /// <summary>
        /// Parent, Result and Host are assigned before InitializeGeneratedClass receives this
        /// instance, so that call can already read them.
        /// </summary>
        public CodeGenContext(CodeGenContext rootContext, CodeGenContext parentContext, TemplateParseResult parseResult, IEngineHost host)
        {
            _rootContext = rootContext;
            ParentContext = parentContext;
            Result = parseResult;
            Host = host;
            CodeDomUtil.InitializeGeneratedClass(this);
        }

        public CodeGenContext ParentContext
        {
            get { return _parentContext; }
            set { _parentContext = value; }
        }

        public TemplateParseResult Result
        {
            get { return _parseResult; }
            set { _parseResult = value; }
        }

        public IEngineHost Host
        {
            get { return _host; }
            set { _host = value; }
        }

        public CodeCompileUnit CompileUnit
        {
            get { return _codeCompileUnit; }
            set { _codeCompileUnit = value; }
        }

        public CodeNamespace Namespace
        {
            get { return _codeNamespace; }
            set { _codeNamespace = value; }
        }

        public CodeTypeDeclaration TypeDeclaration
        {
            get { return _codeTypeDeclaration; }
            set { _codeTypeDeclaration = value; }
        }

        public CodeMemberMethod SetPropertyDefaultsMethod
        {
            get { return _setPropertyDefaultsMethod; }
            set { _setPropertyDefaultsMethod = value; }
        }

        public CodeMemberMethod SetUnknownDirectiveAttributesMethod
        {
            get { return _setUnknownDirectiveAttributesMethod; }
            set { _setUnknownDirectiveAttributesMethod = value; }
        }

        public CodeMemberMethod CreateChildControlsMethod
        {
            get { return _createChildControlsMethod; }
            set { _createChildControlsMethod = value; }
        }

        public CodeMemberMethod RenderMethod
        {
            get { return _renderMethod; }
            set { _renderMethod = value; }
        }

        /// <summary>
        /// A null root means this context is the root. RegisterDirectiveProcessor passes
        /// context.RootContext when it creates a child context, so every nested context shares the
        /// same root however deep the nesting goes.
        /// </summary>
        public CodeGenContext RootContext
        {
            get { return _rootContext ?? this; }
        }

        /// <summary>
        /// The root template's parse result. RegisterDirectiveProcessor looks up sub-templates in
        /// this table, not in the current Result.
        /// </summary>
        public TemplateParseResult RootResult
        {
            get { return RootContext.Result; }
        }

        /// <summary>
        /// Read from the root result, not from this context's own Result, so every sub-template
        /// follows the top template's LinePragmas setting.
        /// </summary>
        public bool LinePragmas
        {
            get { return RootResult.LinePragmas; }
        }
    }
}
