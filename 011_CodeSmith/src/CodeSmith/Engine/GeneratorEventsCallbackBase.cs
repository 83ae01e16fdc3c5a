using System;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Abstract base class for proper delegate functions across process boundaries
    /// </summary>
    public abstract class GeneratorEventsCallbackBase : System.MarshalByRefObject
    {
        #region Abstracts

        /// <summary>
        /// Abstract base function for output string callback
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeSmith.Engine.MessageEventArgs"/> instance containing the event data.</param>
        protected abstract void InternalOutputStringCallback(object sender, MessageEventArgs e);

        /// <summary>
        /// Abstract base function for status changed callback
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeSmith.Engine.MessageEventArgs"/> instance containing the event data.</param>
        protected abstract void InternalStatusChangedCallback(object sender, MessageEventArgs e);

        /// <summary>
        /// Abstract base function for progress callback
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeSmith.Engine.GeneratorProgressEventArgs"/> instance containing the event data.</param>
        protected abstract void InternalProgressCallback(object sender, GeneratorProgressEventArgs e);

        /// <summary>
        /// Abstract base function for generator error callback
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeSmith.Engine.GeneratorErrorEventArgs"/> instance containing the event data.</param>
        protected abstract void InternalGeneratorErrorCallback(object sender, GeneratorErrorEventArgs e);

        /// <summary>
        /// Overridable base function for generate complete callback; does nothing by default
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeSmith.Engine.GeneratorCompleteEventArgs"/> instance containing the event data.</param>
        protected virtual void InternalGenerateCompleteCallback(object sender, GeneratorCompleteEventArgs e)
        {
        }

        /// <summary>
        /// Abstract base function for pre output callback
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeSmith.Engine.OutputCancelEventArgs"/> instance containing the event data.</param>
        protected abstract void InternalPreOutputWrittenCallback(object sender, OutputCancelEventArgs e);

        #endregion

        #region Public Methods

        /// <summary>
        /// Because the class derives from MarshalByRefObject, callers in another app domain or
        /// process get a proxy. These public methods then run in the domain that created the
        /// instance. Each public method forwards its arguments unchanged to the protected member.
        /// This gives delegates a fixed public target while subclasses supply the behaviour.
        /// </summary>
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

        /// <summary>
        /// Subclasses need not override this, because the base implementation does nothing.
        /// </summary>
        public void GenerateCompleteCallback(object sender, GeneratorCompleteEventArgs e)
    	{
            InternalGenerateCompleteCallback(sender, e);
    	}

        public void PreOutputWrittenCallback(object sender, OutputCancelEventArgs e)
    	{
            // The same event args instance is passed to the override.
            InternalPreOutputWrittenCallback(sender, e);
    	}

        #endregion
    }
}
