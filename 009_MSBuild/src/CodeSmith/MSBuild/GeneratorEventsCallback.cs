/*
 * Forwards generator notifications to public delegate fields, re-raising each one with this object
 * as sender and doing nothing when no handler is attached; the task hooks OutputString and
 * GeneratorError to its log.
 */
using System;
using CodeSmith.Engine;

namespace CodeSmith.MSBuild
{
	internal class GeneratorEventsCallback : GeneratorEventsCallbackBase
	{
		/// <summary>
		/// Returning null gives the remoted object no lifetime lease, so the generator in the other
		/// domain can keep calling back for the whole run.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region Fields

		public MessageEventHandler OutputString;
		public MessageEventHandler StatusChanged;
		public GeneratorProgressEventHandler Progress;
		public GeneratorErrorEventHandler GeneratorError;
		public OutputCancelEventHandler PreOutputWritten;

		#endregion

		#region Override Methods

		protected override void InternalOutputStringCallback(object sender, MessageEventArgs e)
		{
			if (this.OutputString != null)
				this.OutputString(this, e);
		}

		protected override void InternalStatusChangedCallback(object sender, MessageEventArgs e)
		{
			if (this.StatusChanged != null)
				this.StatusChanged(this, e);
		}

		protected override void InternalProgressCallback(object sender, GeneratorProgressEventArgs e)
		{
			if (this.Progress != null)
				this.Progress(this, e);
		}

		protected override void InternalGeneratorErrorCallback(object sender, GeneratorErrorEventArgs e)
		{
			if (this.GeneratorError != null)
				this.GeneratorError(this, e);
		}

		protected override void InternalPreOutputWrittenCallback(object sender, OutputCancelEventArgs e)
		{
			if (this.PreOutputWritten != null)
				this.PreOutputWritten(this, e);
		}

		#endregion
	}
}
