/*
 * Collects written characters into a line and passes each finished line to Trace.WriteLine under
 * the category given at construction. TextWriter's other Write overloads end in Write(char), so
 * every '\n' ends a line and every '\r' is dropped, whichever overload the caller used.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CodeSmith.Core.Diagnostics
{
	/// <summary>
	/// A TextWriter whose lines go to the trace listeners under a category.
	/// </summary>
	public class TraceTextWriter : TextWriter
	{
		private readonly string _category;
		private readonly StringBuilder _line = new StringBuilder();

		public TraceTextWriter(string category)
		{
			_category = category;
		}

		public override Encoding Encoding
		{
			get { return Encoding.Unicode; }
		}

		public override void Write(char value)
		{
			if (value == '\n')
				WriteTraceLine();
			else if (value != '\r')
				_line.Append(value);
		}

		public override void Flush()
		{
			// An unfinished line is written only on Flush or Dispose, so text without a final
			// newline still reaches the listeners, and an empty buffer writes nothing.
			if (_line.Length > 0)
				WriteTraceLine();
		}

		private void WriteTraceLine()
		{
			Trace.WriteLine(_line.ToString(), _category);
			// Setting Length to zero clears the line and keeps the builder's buffer for the next
			// one.
			_line.Length = 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Flush();

			base.Dispose(disposing);
		}
	}
}
