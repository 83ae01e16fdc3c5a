/*
 * Holds the outcome of rendering one template: output text, encoding, output type and validation
 * errors, with Success and DefaultFullPath derived from them.
 */
using System;
using System.IO;
using System.Text;

namespace CodeSmith.Engine
{
    [Serializable]
    public class GenerateTemplateResult
    {
        public virtual bool Success
        {
            get
            {
                // Success means an empty error list, so ValidationErrors must be assigned before
                // this is read; a null collection throws here.
                return ValidationErrors.Count == 0;
            }
        }

        public ValidationErrorCollection ValidationErrors { get; set; }

        public string TemplatePath { get; set; }

        public string TemplatePropertySet { get; set; }

        public string Language { get; set; }

        public string Output { get; set; }

        public Encoding Encoding { get; set; }

        public CodeTemplateOutputType OutputType { get; set; }

        public string DefaultFileName { get; set; }

        public string DefaultFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(TemplatePath))
                    return null;

                // Puts DefaultFileName in the template's folder; for example C:\t\a.cst with a.cs
                // gives C:\t\a.cs.
                return Path.Combine(Path.GetDirectoryName(TemplatePath), DefaultFileName);
            }
        }
    }
}
