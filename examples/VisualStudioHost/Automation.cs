// Stand-in for Visual Studio's COM objects (the automation model of EnvDTE and VSLangProj, the
// shell's services, a project's hierarchy): an object of the interfaces it is made for whose
// members the package calls answer from a table of handlers, by member name ("get_Name", "Item",
// "GetEnumerator"); a handler sets the out arguments in the array it is given. Any other member
// throws NotImplementedException, as Visual Studio does for a member a project type lacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioHost
{
	public sealed class Automation : RealProxy, IRemotingTypeInfo
	{
		private readonly Type[] _types;
		private readonly Dictionary<string, Func<object[], object>> _members = new Dictionary<string, Func<object[], object>>();
		private object _proxy;

		public Automation(params Type[] types) : base(types[0])
		{
			_types = types;
		}

		public Func<object[], object> this[string member]
		{
			set { _members[member] = value; }
		}

		public T As<T>()
		{
			return (T)(_proxy ?? (_proxy = GetTransparentProxy()));
		}

		public override IMessage Invoke(IMessage message)
		{
			var call = (IMethodCallMessage)message;
			object[] args = call.Args;
			Func<object[], object> member;
			try
			{
				object result;
				if (_members.TryGetValue(call.MethodName, out member))
					result = member(args);
				else if (call.MethodName == "Equals")
					result = ReferenceEquals(args[0], _proxy);
				else if (call.MethodName == "GetHashCode")
					result = RuntimeHelpers.GetHashCode(this);
				else if (call.MethodName == "ToString")
					result = _types[0].Name;
				else
					throw new NotImplementedException(_types[0].Name + "." + call.MethodName);
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch (Exception ex)
			{
				return new ReturnMessage(ex, call);
			}
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return _types.Any(fromType.IsAssignableFrom);
		}

		public string TypeName { get; set; }
	}
}
