using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CodeSmith.Engine
{
    public class TemplateContext : IDisposable
    {
        private readonly Stack<CodeTemplate> _templateStack = new Stack<CodeTemplate>();

        /// <summary>
        /// Pushes the template onto this thread's stack unless it is already on top, so setting the
        /// same template twice adds only one entry; each push expects a matching Dispose.
        /// </summary>
        public static TemplateContext SetContext(CodeTemplate template)
        {
            // Rebuild the shared field if it is missing before use.
            if (_templateContext == null)
                _templateContext = new ThreadLocal<TemplateContext>();

            if (_templateContext.Value == null)
                _templateContext.Value = new TemplateContext(); 

            if (_templateContext.Value._templateStack.Count == 0 || _templateContext.Value.CodeTemplate != template)
                _templateContext.Value._templateStack.Push(template);

            return _templateContext.Value;
        }

        /// <summary>
        /// Null when no context has been set since the last full unwind.
        /// </summary>
        public static TemplateContext Current
        {
            get
            {
                if (_templateContext == null)
                    return null;

                return _templateContext.Value;
            }
        }

        public CodeTemplate CodeTemplate 
        {
            get
            {
                if (_templateStack.Count > 0)
                    return _templateStack.Peek();

                return null;
            }
        }

        /// <summary>
        /// ToArray on a stack lists the top first, so index 1 is the template just below the
        /// current one.
        /// </summary>
        public CodeTemplate ParentCodeTemplate
        {
            get
            {
                var templates = _templateStack.ToArray();
                if (templates.Length > 1)
                    return templates[1];

                return null;
            }
        }

        /// <summary>
        /// The last array entry is the bottom of the stack, the first template pushed.
        /// </summary>
        public CodeTemplate RootCodeTemplate
        {
            get
            {
                var templates = _templateStack.ToArray();
                if (templates.Length > 0)
                    return templates[templates.Length - 1];

                return null;
            }
        }

        /// <summary>
        /// Pops one level; once the stack is empty this thread's value in the holder is cleared,
        /// so Current then returns null on this thread.
        /// </summary>
        public void Dispose()
        {
            if (_templateStack.Count > 0)
                _templateStack.Pop();

            // The holder is a single static field, so only this thread's value is cleared here;
            // other threads keep their contexts.
            if (_templateStack.Count == 0 && _templateContext != null)
            {
                _templateContext.Value = null;
            }            
        }

		private static ThreadLocal<TemplateContext> _templateContext = new ThreadLocal<TemplateContext>();
    }
}
