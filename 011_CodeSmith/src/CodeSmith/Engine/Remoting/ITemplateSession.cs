/*
 * One open template session, disposable, with async compile, generate, property-set and property
 * reset and refresh operations, plus progress and status events. Compile's forceRecompile defaults
 * to false. SavePropertySet yields text, and LoadPropertySet takes text.
 */
using System;
using System.Threading.Tasks;

namespace CodeSmith.Engine.Remoting
{
    public interface ITemplateSession : IDisposable
    {
        string TemplatePath { get; }

        /// <summary>The key the runner keeps the session under (its resolved template path).</summary>
        string Key { get; }

        string BasePath { get; }

        string FileName { get; }

        bool UsePropertySetCache { get; }

        CompileTemplateResult LastCompileResult { get; }

        Task<CompileTemplateResult> Compile(bool forceRecompile = false);

        Task<GenerateTemplateResult> Generate();

        Task<string> SavePropertySet();

        Task LoadPropertySet(string content);

        Task ResetProperties();

        Task RefreshProperties();

        event ProgressEventHandler OnProgress;

        event StatusChangedEventHandler OnStatusChanged;
    }
}
