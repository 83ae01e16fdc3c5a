/*
 * A hosted-process singleton that adds no behaviour of its own; TemplateRunner receives and sends
 * remote messages through its Current instance.
 */
using System.Collections.Concurrent;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using CodeSmith.Core.Component;
using CodeSmith.Engine.Compilation;

namespace CodeSmith.Engine.Remoting
{
	public class TemplateHostProcess : HostedProcessBase<TemplateHostProcess>
	{
		public TemplateHostProcess()
		{
		}
	}
}
