/*
 * Describes one compiler-style diagnostic for error events: its file, line and column, its
 * message, a warning flag and a level.
 */
using System;

namespace CodeSmith.Engine
{
    [Serializable]
    public class GeneratorErrorEventArgs : EventArgs
    {
        public GeneratorErrorEventArgs()
        { }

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
			return String.Format("{0}({1},{2}) {3}", File, Line, Column, Message);
        }
    }
}
