using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CodeSmith.Engine
{
    /// <summary>
    /// What a template file says about itself, read from its directives (the template's own file
    /// only; sub-templates are not followed) and from the file system. Refresh reads it again.
    /// </summary>
    public class CodeTemplateInfo : ICodeTemplateInfo
    {
        protected string _fullPath;
        protected bool _inMemory;

        private string _language = string.Empty;
        private string _targetLanguage = string.Empty;
        private string _codeBehind = string.Empty;
        private string _templateEncoding = string.Empty;
        private string _description = string.Empty;
        private CodeTemplateOutputType _outputType = CodeTemplateOutputType.Normal;
        private string[] _assemblyDependencies = new string[0];
        private string[] _fileDependencies = new string[0];
        private DateTime _dateCreated;
        private DateTime _dateModified;

        protected CodeTemplateInfo()
        {
        }

        public CodeTemplateInfo(string path)
        {
            _fullPath = Path.GetFullPath(path);

            Refresh();
        }

        /// <summary>
        /// The templates (*.cst) of a folder, and of its subfolders when asked, by name.
        /// </summary>
        public static CodeTemplateInfo[] GetCodeTemplateInfoByDirectory(string path, bool includeSubFolders)
        {
            return Directory.GetFiles(path, "*.cst", includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                            .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
                            .Select(file => new CodeTemplateInfo(file))
                            .ToArray();
        }

        public string FullPath
        {
            get { return _fullPath; }
        }

        public string FileName
        {
            get { return Path.GetFileName(_fullPath); }
        }

        public string DirectoryName
        {
            get { return Path.GetDirectoryName(_fullPath); }
        }

        public string Language
        {
            get { return _language; }
        }

        public string CodeBehind
        {
            get { return _codeBehind; }
        }

        public string TargetLanguage
        {
            get { return _targetLanguage; }
        }

        public string TemplateEncoding
        {
            get { return _templateEncoding; }
        }

        public string Description
        {
            get { return _description; }
        }

        public DateTime DateCreated
        {
            get { return _dateCreated; }
        }

        public DateTime DateModified
        {
            get { return _dateModified; }
        }

        public string CodeSmithVersion
        {
            get { return VersionCheck.GetShortVersion(); }
        }

        public CodeTemplateOutputType OutputType
        {
            get { return _outputType; }
        }

        public string[] AssemblyDependencies
        {
            get { return _assemblyDependencies; }
        }

        public string[] FileDependencies
        {
            get { return _fileDependencies; }
        }

        /// <summary>
        /// The template's text; the encoding of the file is taken from its byte order mark.
        /// </summary>
        public virtual string GetContent()
        {
            return StringUtil.GetFileContent(_fullPath);
        }

        /// <summary>
        /// Reads the directives of the template's text again. Dates come from the file, except for
        /// a template held in memory, whose dates are the time of the refresh.
        /// </summary>
        public void Refresh()
        {
            TemplateParseResult result = TemplateEngine.ParseFileInfo(_fullPath, GetContent());

            _language = result.Language;
            _targetLanguage = result.TargetLanguage;
            _codeBehind = result.CodeBehind;
            _templateEncoding = result.Encoding;
            _description = result.Description;
            _outputType = result.OutputType;
            _fileDependencies = result.GetFileDependencies().ToArray();
            _assemblyDependencies = result.AssemblyReferences.Select(reference => reference.FullPath).ToArray();

            bool onDisk = !_inMemory && File.Exists(_fullPath);
            _dateCreated = onDisk ? File.GetCreationTime(_fullPath) : DateTime.Now;
            _dateModified = onDisk ? File.GetLastWriteTime(_fullPath) : DateTime.Now;
        }

        public override string ToString()
        {
            return _fullPath;
        }
    }
}
