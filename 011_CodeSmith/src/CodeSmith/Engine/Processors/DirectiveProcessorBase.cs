/*
 * Base class for directive processors. It supplies no-op parse and code-generation steps, so a
 * subclass overrides only the stages it needs. It also turns the subclass's GetAttributes into a
 * lazily built, cached attribute list.
 */
using System.Collections.Generic;
using System.CodeDom;

using CodeSmith.Core.Extensions;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
    internal abstract class DirectiveProcessorBase : IDirectiveProcessor
    {
        protected DirectiveProcessorBase()
        {
            Aliases = new List<string>();
        }

        public virtual void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context) { }

        public virtual void GenerateCode(DirectiveNode directive, CodeGenContext context) { }

        /// <summary>
        /// Stays null until Attributes is first read. The list built then is reused by every later
        /// read on this instance.
        /// </summary>
        private List<AttributeDefinition> _attributes;
        public List<AttributeDefinition> Attributes
        {
            get
            {
                if (_attributes == null)
                    _attributes = GetAttributes();
                return _attributes;
            }
        }

        /// <summary>
        /// Called by the Attributes getter. The returned list is cached there and shared by all
        /// later reads, so callers that change it affect everyone.
        /// </summary>
        protected abstract List<AttributeDefinition> GetAttributes();

        public string Name { get; protected set; }
        public List<string> Aliases { get; protected set; }
        public string Description { get; protected set; }
        public bool IsRequired { get; protected set; }
    }
}
