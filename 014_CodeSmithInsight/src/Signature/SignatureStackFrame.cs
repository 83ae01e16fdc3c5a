using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Insight.Signature
{
    /// <summary>
    /// This is a serializable copy of one stack frame, including file position when symbols are
    /// available.
    /// </summary>
    public class SignatureStackFrame
    {
        /// <summary>
        /// The result is never null. If the trace cannot be built, or has no frames, the list is
        /// empty.
        /// </summary>
        public static List<SignatureStackFrame> GetFrom(Exception ex)
        {
            List<SignatureStackFrame> frames = new List<SignatureStackFrame>();
            StackFrame[] stackFrames = null;

            try
            {
                // Passing true requests file name and line information. Without symbols, those
                // stay null or 0.
                StackTrace st = new StackTrace(ex, true);
                stackFrames = st.GetFrames();
            }
            catch { }

            // GetFrames can return null when there are no frames.
            if (stackFrames == null) return frames;

            foreach (var stackFrame in stackFrames)
            {
                SignatureStackFrame frame = new SignatureStackFrame();
                frame.FileColumnNumber = stackFrame.GetFileColumnNumber();
                frame.FileLineNumber = stackFrame.GetFileLineNumber();
                frame.FileName = stackFrame.GetFileName();
                frame.ILOffset = stackFrame.GetILOffset();
                frame.NativeOffset = stackFrame.GetNativeOffset();

                MethodBase method = stackFrame.GetMethod();
                // A frame without a method gives a null Method. ExceptionSignature never treats
                // such frames as user frames.
                frame.Method = SignatureStackMethod.GetFrom(method);

                frames.Add(frame);
            }

            return frames;
        }
        /// <summary>
        /// Gets the file column number.
        /// </summary>
        /// <value>The file column number.</value>
        public int FileColumnNumber { get; set; }

        /// <summary>
        /// Gets the file line number.
        /// </summary>
        /// <value>The file line number.</value>
        public int FileLineNumber { get; set; }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the IL offset.
        /// </summary>
        /// <value>The IL offset.</value>
        public int ILOffset { get; set; }

        /// <summary>
        /// Gets the native offset.
        /// </summary>
        /// <value>The native offset.</value>
        public int NativeOffset { get; set; }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <value>The method.</value>
        public SignatureStackMethod Method { get; set; }

        public override string ToString()
        {
            // The file part is left out when no file name was captured. The line number is then
            // not shown.
            string fileDetails = string.IsNullOrEmpty(FileName) ? "   at {0}" : "   at {0} in {1}:line {2}";
            return fileDetails.FormatWith(Method.ToString(), FileName, FileLineNumber);
        }
    }
}
