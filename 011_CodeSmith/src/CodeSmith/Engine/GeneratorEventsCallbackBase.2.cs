/*
 * Forwards each public generator callback to a protected hook that a subclass supplies, so the
 * handler signatures stay fixed while derived types decide how output text, status, progress,
 * errors and pre-write cancellation are handled. Because the class derives from
 * MarshalByRefObject, a caller in another application domain reaches these methods through a proxy
 * rather than a serialized copy.
 */
using System;

using CodeSmith.Core.Component;

using CodeSmith.Engine.Messages;

namespace CodeSmith.Engine
{
	// used to pass callback events down to generator so that it can execute and deal with any gui stuffs it needs to deal with after each generate callback
	public abstract class GeneratorEventsCallbackBase : MarshalByRefObject
	{
		protected abstract void InternalOutputStringCallback(object sender, MessageEventArgs e);
		protected abstract void InternalStatusChangedCallback(object sender, MessageEventArgs e);
		protected abstract void InternalProgressCallback(object sender, GeneratorProgressEventArgs e);
		protected abstract void InternalGeneratorErrorCallback(object sender, GeneratorErrorEventArgs e);
		protected abstract void InternalPreOutputWrittenCallback(object sender, OutputCancelEventArgs e);

		public void OutputStringCallback(object sender, MessageEventArgs e)
		{
			InternalOutputStringCallback(sender, e);
		}

		public void StatusChangedCallback(object sender, MessageEventArgs e)
		{
			InternalStatusChangedCallback(sender, e);
		}

		public void ProgressCallback(object sender, GeneratorProgressEventArgs e)
		{
			InternalProgressCallback(sender, e);
		}

		public void GeneratorErrorCallback(object sender, GeneratorErrorEventArgs e)
		{
			InternalGeneratorErrorCallback(sender, e);
		}

		public void GenerateCompleteCallback(object sender, GeneratorCompleteEventArgs e)
		{
			InternalGenerateCompleteCallback(sender, e);
		}

		/// <summary>
		/// Unlike the other hooks this one is virtual with an empty body, so a subclass that
		/// ignores completion need not override it.
		/// </summary>
		protected virtual void InternalGenerateCompleteCallback(object sender, GeneratorCompleteEventArgs e)
		{

		}

		public void PreOutputWrittenCallback(object sender, OutputCancelEventArgs e)
		{
			InternalPreOutputWrittenCallback(sender, e);
		}
	}
}
