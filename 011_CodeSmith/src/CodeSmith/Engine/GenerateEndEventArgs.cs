/*
 * Event arguments that carry a project file path. The parameterless constructor leaves ProjectFile
 * null until it is assigned.
 */
using System;

namespace CodeSmith.Engine
{
    [Serializable]
    public class GenerateEndEventArgs : EventArgs
    {
        public GenerateEndEventArgs()
        {
        }

        public GenerateEndEventArgs(string projectFile)
        {
            ProjectFile = projectFile;
        }

        public string ProjectFile { get; set; }
    }
}
