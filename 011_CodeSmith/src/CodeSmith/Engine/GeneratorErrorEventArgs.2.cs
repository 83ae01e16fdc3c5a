/*
 * Carries one compiler-style error or warning: the file, line, column, level and message, which
 * ToString formats in the common file(line,column) layout.
 */
using System;

namespace CodeSmith.Engine
{
	[Serializable]
	public class GeneratorErrorEventArgs : System.EventArgs
	{
		public GeneratorErrorEventArgs() { }

		public GeneratorErrorEventArgs(string file, bool warning, int level, string message, int line, int column)
		{
			File = file;
			Warning = warning;
			Level = level;
			Message = message;
			Line = line;
			Column = column;
		}

		public string File { get; set; }
		public bool Warning { get; set; }
		public int Level { get; set; }
		public string Message { get; set; }
		public int Line { get; set; }
		public int Column { get; set; }

		public override string ToString()
		{
			return string.Format("{0}({1},{2}) {3}", File, Line, Column, Message);
		}
	}
}
