/*
 * Adds only a public parameterless constructor to its self-typed generic base class.
 */
namespace CodeSmith.Engine.Remoting
{
	public class TemplateHostProcess : HostedProcessBase<TemplateHostProcess>
	{
		public TemplateHostProcess()
		{
		}
	}
}
