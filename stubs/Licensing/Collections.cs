// Stand-in for the licensing library's collection and change-event types (WithEventsCollection,
// its event args, UriCollection, TriBool, LicenseValuesDictionary), which are in neither copy of
// the library in this code base. Only the members that the present files call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZaltaVex.Licensing.v5
{
	internal class CollectionEventArgs : EventArgs
	{
		public CollectionEventArgs(CollectionChangeAction action, object element)
		{
			Action = action;
			Element = element;
		}

		public CollectionChangeAction Action { get; private set; }
		public object Element { get; private set; }
	}

	/// <summary>A change of one named value of an object; BubbleStack collects the owners it passed.</summary>
	internal class ChangeEventArgs : EventArgs
	{
		private readonly Stack _bubbleStack = new Stack();

		public ChangeEventArgs(string name, object element) : this(name, element, null, CollectionChangeAction.Refresh)
		{
		}

		public ChangeEventArgs(string name, object element, string key, CollectionChangeAction action)
		{
			Name = name;
			Element = element;
			Key = key;
			Action = action;
		}

		public string Name { get; set; }
		public object Element { get; private set; }
		public string Key { get; private set; }
		public CollectionChangeAction Action { get; private set; }
		public Stack BubbleStack { get { return _bubbleStack; } }
	}

	/// <summary>A list that raises Changing before and Changed after each edit, and can be frozen.</summary>
	[Serializable]
	internal abstract class WithEventsCollection : CollectionBase
	{
		private bool _isReadOnly;

		public event CollectionEventHandler Changed;

		public bool IsReadOnly { get { return _isReadOnly; } }

		public void MakeReadOnly()
		{
			MakeReadOnly(true);
		}

		protected virtual void MakeReadOnly(bool isReadOnly)
		{
			_isReadOnly = isReadOnly;
		}

		protected virtual void OnChanging(CollectionEventArgs e)
		{
			if (_isReadOnly)
				throw new SecureLicenseException("E_ReadOnlyObject", GetType().Name);
		}

		protected virtual void OnChanged(CollectionEventArgs e)
		{
			if (Changed != null)
				Changed(this, e);
		}

		protected virtual void OnElementInserted(CollectionEventArgs e)
		{
		}

		protected override void OnInsert(int index, object value)
		{
			OnChanging(new CollectionEventArgs(CollectionChangeAction.Add, value));
		}

		protected override void OnInsertComplete(int index, object value)
		{
			var e = new CollectionEventArgs(CollectionChangeAction.Add, value);
			OnElementInserted(e);
			OnChanged(e);
		}

		protected override void OnRemove(int index, object value)
		{
			OnChanging(new CollectionEventArgs(CollectionChangeAction.Remove, value));
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OnChanged(new CollectionEventArgs(CollectionChangeAction.Remove, value));
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			OnChanging(new CollectionEventArgs(CollectionChangeAction.Refresh, newValue));
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			OnChanged(new CollectionEventArgs(CollectionChangeAction.Remove, oldValue));
			OnInsertComplete(index, newValue);
		}

		protected override void OnClear()
		{
			OnChanging(new CollectionEventArgs(CollectionChangeAction.Refresh, null));
		}

		protected override void OnClearComplete()
		{
			OnChanged(new CollectionEventArgs(CollectionChangeAction.Refresh, null));
		}
	}

	/// <summary>Server addresses; with VerifyValues each one must be an absolute URI.</summary>
	[Serializable]
	internal sealed class UriCollection : WithEventsCollection
	{
		public bool VerifyValues { get; set; } = true;

		public string this[int index]
		{
			get { return (string)List[index]; }
		}

		public int Add(string address)
		{
			return List.Add(address);
		}

		protected override void OnChanging(CollectionEventArgs e)
		{
			base.OnChanging(e);
			if (VerifyValues && e.Action == CollectionChangeAction.Add && !Uri.IsWellFormedUriString(e.Element as string, UriKind.Absolute))
				throw new SecureLicenseException("E_InvalidUri", e.Element);
		}
	}

	/// <summary>Yes, No, or Default (left to the caller).</summary>
	[Serializable]
	internal struct TriBool
	{
		private readonly TriBoolValue _value;

		public TriBool(TriBoolValue value)
		{
			_value = value;
		}

		public bool Resolve(bool defaultValue)
		{
			return _value == TriBoolValue.Default ? defaultValue : _value == TriBoolValue.Yes;
		}

		public static implicit operator TriBool(bool value)
		{
			return new TriBool(value ? TriBoolValue.Yes : TriBoolValue.No);
		}

		public static implicit operator TriBoolValue(TriBool value)
		{
			return value._value;
		}
	}

	/// <summary>Name/value pairs of a license or a request; names ignore case, a missing one reads as null.</summary>
	[Serializable]
	internal sealed class LicenseValuesDictionary : Dictionary<string, string>
	{
		public LicenseValuesDictionary() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public new string this[string name]
		{
			get
			{
				string value;
				return TryGetValue(name, out value) ? value : null;
			}
			set { base[name] = value; }
		}
	}
}
