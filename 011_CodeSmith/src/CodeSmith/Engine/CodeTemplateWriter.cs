#region

using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using CodeSmith.Core.Extensions;

#endregion

namespace CodeSmith.Engine
{
    /// <summary>
    /// A writer that has a list of outputs.
    /// </summary>
    public class CodeTemplateWriter : TextWriter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeTemplateWriter"/> class.
        /// </summary>
        public CodeTemplateWriter()
        {
            // A new writer starts at the beginning of a line, so its first write is indented at
            // the current IndentLevel, which is zero unless changed.
            _tabString = DefaultTabString;
            _newLine = DefaultNewLine;
            _tabsNeeded = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeTemplateWriter"/> class.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        public CodeTemplateWriter(Encoding encoding)
        {
            _tabString = DefaultTabString;
            _newLine = DefaultNewLine;
            _tabsNeeded = true;
            // The encoding is only reported through the Encoding property. This writer forwards
            // values as text and never encodes them, so the targets' own encodings decide the
            // bytes written.
            _encoding = encoding;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeTemplateWriter"/> class.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public CodeTemplateWriter(TextWriter writer)
        {
            // The writer's encoding follows this first target. A null writer throws here.
            _encoding = writer.Encoding;
            AddTextWriter(writer);
            _tabString = DefaultTabString;
            _newLine = DefaultNewLine;
            _tabsNeeded = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeTemplateWriter"/> class.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="indentValue">The indent value.</param>
        public CodeTemplateWriter(TextWriter writer, string indentValue)
        {
            // Here the encoding stays at the UTF-8 default rather than following the writer, and
            // indentValue replaces the four-space default.
            AddTextWriter(writer);
            _tabString = indentValue;
            _newLine = DefaultNewLine;
            _tabsNeeded = true;
        }

        #endregion

        #region Constants

        /// <summary>
        /// One indent level is four spaces by default. Every constructor assigns DefaultNewLine, so
        /// lines end with CRLF until NewLine is changed, whatever Environment.NewLine is.
        /// </summary>
        public const string DefaultTabString = "    ";
        public const string DefaultNewLine = "\r\n";

        #endregion

        #region Private Members

        private string _tabString;
        private string _newLine;
        private int _indentLevel;
        private bool _tabsNeeded;
        private readonly TextWriterCollection _textWriterCollection = new TextWriterCollection();
        /// <summary>
        /// Constructors that do not assign _encoding keep UTF-8.
        /// </summary>
        private readonly Encoding _encoding = Encoding.UTF8;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the Encoding in which the output is written.
        /// </summary>
        /// <value>The Encoding in which the output is written.</value>
        public override Encoding Encoding
        {
            get { return _encoding; }
        }

        /// <summary>
        /// Gets or sets the indent level.
        /// </summary>
        /// <value>The indent level.</value>
        public int IndentLevel
        {
            get { return _indentLevel; }
            // The setter accepts any value. Only Unindent keeps the level from going below zero.
            set { _indentLevel = value; }
        }

        /// <summary>
        /// Increases the indentation.
        /// </summary>
        public void Indent()
        {
            // The new level applies from the next line start. Text already begun on the current
            // line keeps the indent it was given.
            IndentLevel++;
        }

        /// <summary>
        /// Decreases the indentation.
        /// </summary>
        public void Unindent()
        {
            // Extra calls at level zero are ignored, so unbalanced Unindent calls cannot make the
            // level negative.
            if (IndentLevel > 0) --IndentLevel;
        }

        /// <summary>
        /// Gets the target writers.
        /// </summary>
        /// <value>The target writers.</value>
        public TextWriterCollection TargetWriters
        {
            get { return _textWriterCollection; }
        }

        /// <summary>
        /// Gets or sets the character string to use as a new line.
        /// </summary>
        /// <value>The NewLine property is used whenever a new line is appended to the contents of an output control.
        /// The default is Environment.NewLine.</value>
        public override string NewLine
        {
            get { return _newLine; }
            set
            {
                _newLine = value;
                // Pushed to every current target so all outputs end lines the same way. Targets
                // added later receive it in AddTextWriter.
                foreach (TextWriter writer in TargetWriters)
                    writer.NewLine = _newLine;
            }
        }

        /// <summary>
        /// Gets or sets the indent value used for each indent level.
        /// </summary>
        /// <value>The indent.</value>
        public string IndentValue
        {
            get { return _tabString; }
            // Takes effect at the next line start. Each indent level adds one copy of this string,
            // so "\t" at level 3 gives three tabs.
            set { _tabString = value; }
        }

        #endregion

        #region TextWriterCollection Helpers

        /// <summary>
        /// Adds the specified CodeTemplateWriter to list of outputs and returns the list of outputs.
        /// </summary>
        /// <param name="lhs">The list of outputs.</param>
        /// <param name="rhs">The target.</param>
        /// <returns><see cref="CodeTemplateWriter"/> with the target writer appended to the list of outputs.</returns>
        public static CodeTemplateWriter operator +(CodeTemplateWriter lhs, TextWriter rhs)
        {
            // Mutates and returns the left operand, so "writer += target" adds to the same
            // instance and does not create a new writer.
            lhs.AddTextWriter(rhs);
            return lhs;
        }

        /// <summary>
        /// Removes the specified output to the list of outputs and returns the list of outputs.
        /// </summary>
        /// <param name="lhs">The list of outputs.</param>
        /// <param name="rhs">The output text writer.</param>
        /// <returns><see cref="CodeTemplateWriter"/> with the output text writer removed to the list of outputs.</returns>
        public static CodeTemplateWriter operator -(CodeTemplateWriter lhs, TextWriter rhs)
        {
            // Likewise changes lhs in place and returns it.
            lhs.RemoveTextWriter(rhs);
            return lhs;
        }

        /// <summary>
        /// Adds the specified output.
        /// </summary>
        /// <param name="writer">The output text writer.</param>
        public void AddTextWriter(TextWriter writer)
        {
            // Overwrites the target's own NewLine so that every output ends lines identically.
            writer.NewLine = NewLine;
            _textWriterCollection.Add(writer);
        }

        /// <summary>
        /// Removes the specified output.
        /// </summary>
        /// <param name="writer">The output text writer.</param>
        public void RemoveTextWriter(TextWriter writer)
        {
            // The removed writer is neither flushed nor closed here, so the caller remains
            // responsible for it.
            _textWriterCollection.Remove(writer);
        }

        #endregion

        #region Writer Overrides

        /// <summary>
        /// Closes the current writer and releases any system resources associated with the writer.
        /// </summary>
        public override void Close()
        {
            // Closing this writer closes every target, including any that are still used
            // elsewhere. The targets are closed before the base writer.
            foreach (TextWriter writer in TargetWriters)
                writer.Close();
            base.Close();
        }

        /// <summary>
        /// Clears all buffers for the current writer and causes any buffered data to be written to the underlying list of outputs.
        /// </summary>
        public override void Flush()
        {
            // Nothing is buffered in this writer itself, because every write is forwarded at once.
            // Flushing therefore only matters for the targets.
            foreach (TextWriter writer in TargetWriters)
                writer.Flush();
            base.Flush();
        }

        /// <summary>
        /// Outputs the tabs to the list of outputs.
        /// </summary>
        protected virtual void OutputTabs()
        {
            // Indentation is written once per line. _tabsNeeded is true only after construction or
            // a WriteLine, so further Write calls on the same line add no indent.
            if (!_tabsNeeded) return;

            // The indent is emitted even when the text that follows is empty. Write("") at a line
            // start still writes the indent and clears the flag.
            foreach (TextWriter writer in TargetWriters)
                writer.Write(_tabString.Replicate(_indentLevel));

            // Cleared only after every target has received the indent, so all outputs carry the
            // same line start.
            _tabsNeeded = false;
        }

        /// <summary>
        /// Writes a subarray of characters to the list of outputs.
        /// </summary>
        /// <param name="value">The character to write to the list of outputs.</param>
        public override void Write(char[] value)
        {
            // Every Write overload follows this pattern: indent if at a line start, then forward
            // the value unchanged to each target in collection order. With no targets, the value
            // is discarded.
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the value as either "True" or "False" to the list of outputs.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void Write(bool value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes a character to the list of outputs.
        /// </summary>
        /// <param name="value">The character to write to the list of outputs.</param>
        public override void Write(char value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified decimal value to the list of outputs.
        /// </summary>
        /// <param name="value">The decimal value to write.</param>
        public override void Write(decimal value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified double value to the list of outputs.
        /// </summary>
        /// <param name="value">The double value to write.</param>
        public override void Write(double value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified integer value to the list of outputs.
        /// </summary>
        /// <param name="value">The integer value to write.</param>
        public override void Write(int value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified long integer value to the list of outputs.
        /// </summary>
        /// <param name="value">The Int64 value to write.</param>
        public override void Write(long value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified <see cref="object"/> to the list of outputs.
        /// </summary>
        /// <param name="value"> The <see cref="object"/> to write.</param>
        public override void Write(object value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified float value to the list of outputs.
        /// </summary>
        /// <param name="value">The single float value to write.</param>
        public override void Write(float value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the specified string value to the list of outputs.
        /// </summary>
        /// <param name="value">The string value to write.</param>
        public override void Write(string value)
        {
            // Line breaks inside the string are not detected. Text after an embedded newline gets
            // no indent, and the next Write continues that line without one.
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified integer value to the list of outputs.
        /// </summary>
        /// <param name="value">The UInt32 value to write.</param>
        [CLSCompliant(false)]
        public override void Write(uint value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes the decimal string representation of the specified long integer value to the list of outputs.
        /// </summary>
        /// <param name="value">The UInt64 value to write.</param>
        [CLSCompliant(false)]
        public override void Write(ulong value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(value);
        }

        /// <summary>
        /// Writes a formatted string to the list of outputs.
        /// </summary>
        /// <param name="format">A <see cref="string"/> containing one or more format items.</param>
        /// <param name="arg">The objects to format and write.</param>
        public override void Write(string format, object arg)
        {
            // Each target formats the value with its own FormatProvider, so targets with different
            // cultures can receive different text. If formatting throws, the indent has already
            // been written and the flag cleared.
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(format, arg);
        }

        /// <summary>
        /// Writes a formatted string to the list of outputs.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The object arguments.</param>
        public override void Write(string format, params object[] args)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(format, args);
        }

        /// <summary>
        /// Writes a subarray of characters to the list of outputs.
        /// </summary>
        /// <param name="buffer">The character array to write data from.</param>
        /// <param name="index">Character position in the buffer at which to begin retrieving data.</param>
        /// <param name="count">Number of characters to write.</param>
        public override void Write(char[] buffer, int index, int count)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
				writer.Write(buffer, index, count);
        }

        /// <summary>
        /// Writes a formatted string to the list of outputs.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="arg0">The first object argument.</param>
        /// <param name="arg1">The second object argument.</param>
        public override void Write(string format, object arg0, object arg1)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(format, arg0, arg1);
        }

        /// <summary>
        /// Writes a formatted string to the list of outputs.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="arg0">The first object argument.</param>
        /// <param name="arg1">The second object argument.</param>
        /// <param name="arg2">The third object argument.</param>
        public override void Write(string format, object arg0, object arg1, object arg2)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.Write(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Writes out a new line to the list of outputs.
        /// </summary>
        public override void WriteLine()
        {
            // On an empty line, the indent is still written before the line break, so blank lines
            // carry trailing whitespace whenever IndentLevel is above zero.
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine();
            // Set after the line break so the next write starts the new line with indentation.
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of a Char object followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(char value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes a character followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(char[] value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes either "True" or "False" followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(bool value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of a decimal followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(decimal value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of a double followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(double value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of an integer followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(int value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of an 8-byte integer followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(long value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of an object by calling ToString on that object, 
        /// followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(object value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of a float followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteLine(float value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes a character string to a list of outputs, 
        /// followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The string to write.</param>
        public override void WriteLine(string value)
        {
            // Only the first line of a multi-line value is indented, as with Write(string).
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of a UInt32 followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        [CLSCompliant(false)]
        public override void WriteLine(uint value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes the text representation of a UInt64 followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="value">The value to write.</param>
        [CLSCompliant(false)]
        public override void WriteLine(ulong value)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes out a formatted string followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="arg">The value to write.</param>
        public override void WriteLine(string format, object arg)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(format, arg);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes out a formatted string followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The args.</param>
        public override void WriteLine(string format, params object[] args)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(format, args);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes out a formatted string followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="arg0">The first object argument.</param>
        /// <param name="arg1">The second object argument.</param>
        public override void WriteLine(string format, object arg0, object arg1)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(format, arg0, arg1);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes a subarray of characters followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs. 
        /// </summary>
        /// <param name="buffer">Character array to write from.</param>
        /// <param name="index">Character position in the buffer at which to begin retrieving data.</param>
        /// <param name="count">Number of characters to write.</param>
        public override void WriteLine(char[] buffer, int index, int count)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(buffer, index, count);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes out a formatted string followed by the current <see cref="TextWriter.NewLine"/> to the list of outputs.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="arg0">The first object argument.</param>
        /// <param name="arg1">The second object argument.</param>
        /// <param name="arg2">The third object argument.</param>
        public override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            OutputTabs();
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(format, arg0, arg1, arg2);
            _tabsNeeded = true;
        }

        /// <summary>
        /// Writes a line without the tabs to the list of outputs. Use this within the template for manual indenting when using multi line strings.
        /// </summary>
        /// <param name="value">The value.</param>
        public void WriteLineNoIndent(string value)
        {
            // No indent is written, even at a line start, so multi-line text can carry its own
            // leading whitespace. If called mid-line, the value is appended to that line and the
            // line is ended. Either way, the next write is indented again.
            foreach (TextWriter writer in TargetWriters)
                writer.WriteLine(value);
            _tabsNeeded = true;
        }

        #endregion
    }
}
