/*
 * Carries the outcome of a generation run to event handlers: a success flag, the registered output
 * files and references, an optional project file, any exception, and name/value context data. The
 * constructors differ in what they create. The parameterless one makes empty lists, and the
 * result-based ones store the caller's collections as given, leaving references null unless
 * supplied. The error one leaves outputs, references and ContextData null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CodeSmith.Engine
{
    [Serializable]
    public class GeneratorCompleteEventArgs : EventArgs
    {
        public GeneratorCompleteEventArgs()
        {
            RegisteredOutputs = new List<OutputFile>();
            RegisteredReferences = new List<string>();
            ContextData = new List<ContextItem>();
        }

        public GeneratorCompleteEventArgs(bool result, ICollection<OutputFile> registeredOutputs)
        {
            ProjectFile = null;
            Error = null;
            RegisteredReferences = null;

            Result = result;
            RegisteredOutputs = registeredOutputs;
            ContextData = new List<ContextItem>();
        }

        /// <summary>
        /// Runs the two-argument constructor first, which nulls the references, and then replaces
        /// them with the given collection.
        /// </summary>
        public GeneratorCompleteEventArgs(bool result, ICollection<OutputFile> registeredOutputs, ICollection<string> registeredReferences)
            :this(result, registeredOutputs)
        {
            RegisteredReferences = registeredReferences;
        }

        public GeneratorCompleteEventArgs(bool result, ICollection<OutputFile> registeredOutputs, ICollection<string> registeredReferences, string cspFileName)
            :this(result, registeredOutputs, registeredReferences)
        {
            ProjectFile = cspFileName;
        }

        public GeneratorCompleteEventArgs(Exception error)
        {
            ProjectFile = null;
            RegisteredReferences = null;
            RegisteredOutputs = null;
            Error = error;
            Result = false;
        }

        public bool Result { get; set; }

        public ICollection<OutputFile> RegisteredOutputs { get; private set; }

        public ICollection<string> RegisteredReferences { get; private set; }

        public ICollection<ContextItem> ContextData { get; private set; }

        public Exception Error { get; set; }

        public string ProjectFile { get; set; }

        /// <summary>
        /// Appends one ContextItem per key after any items already present. For a key holding
        /// several values, the NameValueCollection indexer returns them comma-joined, for example
        /// "a,b". The method needs a non-null ContextData, which the error constructor does not
        /// create.
        /// </summary>
        public void SetContextData(NameValueCollection contextData)
        {
			foreach (string key in contextData.AllKeys)
            {
                var item = new ContextItem();
                item.Name = key;
                item.Value = contextData[key];
                ContextData.Add(item);
            }
        }
    }
}
