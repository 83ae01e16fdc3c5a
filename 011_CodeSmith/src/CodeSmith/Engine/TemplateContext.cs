/*
 * Keeps, per thread, a stack of the templates currently running. SetContext pushes a template onto
 * the calling thread's context, creating that context if the thread has none. Each SetContext is
 * paired with one Dispose on the returned context, which pops the template. The top, second and
 * bottom entries are the current, parent and root templates.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CodeSmith.Engine
{
	public class TemplateContext : IDisposable
	{
		#region Static

		private static readonly object syncRoot = new object();

	    private static ThreadLocal<TemplateContext> threadLocal = new ThreadLocal<TemplateContext>();

		public static TemplateContext SetContext(CodeTemplate template)
		{
			lock (syncRoot)
			{
				if (threadLocal == null)
					threadLocal = new ThreadLocal<TemplateContext>();

				if (threadLocal.Value == null)
					threadLocal.Value = new TemplateContext();

				threadLocal.Value.Stack.Push(template);

				return threadLocal.Value;
			}
		}

		public static TemplateContext Current
		{
			get
			{
				lock (syncRoot)
				{
					return threadLocal == null ? null : threadLocal.Value;
				}
			}
		}

		#endregion

		private readonly Stack<CodeTemplate> stack = new Stack<CodeTemplate>();

		private Stack<CodeTemplate> Stack {
			get { return stack; }
		}

		public CodeTemplate CodeTemplate
		{
			get
			{
				if (Stack.Count <= 0)
					return null;

				return Stack.Peek();
			}
		}

		public CodeTemplate ParentCodeTemplate
		{
			get
			{
				var array = Stack.ToArray();
				// ToArray lists entries from top to bottom, so index 1 is the template pushed just
				// before the current one; with a single entry there is no parent.
				return array.Length > 1 ? array[1] : null;
			}
		}

		public CodeTemplate RootCodeTemplate
		{
			get
			{
				var array = Stack.ToArray();
				// The last array entry is the bottom of the stack, the first template pushed on
				// this thread.
				return array.Length <= 0 ? null : array[array.Length - 1];
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			lock (syncRoot)
			{
				if (Stack.Count > 0)
					Stack.Pop();

				// Once the stack empties this thread's context is cleared, and the next SetContext
				// creates a new one.
				if (Stack.Count == 0 && threadLocal != null)
				{
					threadLocal.Value = null;
				}
			}
		}

		#endregion
	}
}
