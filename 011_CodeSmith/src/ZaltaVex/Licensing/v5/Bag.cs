/*
 * Keeps named values in a case-insensitive hashtable and raises Changed when a value is set.
 * GetValue falls back through a list of alternate keys, and SetValue treats null as removal. After
 * MakeReadOnly, SetValue and Empty throw. BeginUpdate and EndUpdate nest through a counter that
 * holds back Changed until the outermost EndUpdate, which sends a single Refresh notice for
 * "[ALL]".
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ZaltaVex.Licensing.v5
{
	[Serializable()]
	internal abstract class Bag : IChange, IXmlPersistable
	{
		private bool _isReadOnly;
		private readonly string _name;

		protected Bag(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Keys compare without case, so "base" and "Base" name one entry.
		/// </summary>
		private readonly Hashtable _items = new Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
		/// <summary>
		/// Writes through this dictionary skip the read-only check and raise no Changed event. The
		/// theme's copy and load code writes this way.
		/// </summary>
		public IDictionary Dictionary
		{
			get { return _items; }
		}

		/// <summary>
		/// Returns the first non-null value for name, then for each inherit key in order, or null
		/// if none has one. With only "C" set, GetValue("A", "B", "C") returns the value stored
		/// under C.
		/// </summary>
		protected virtual object GetValue(string name, params string[] inherit)
		{
			object value = _items[name];
			if (value != null) return value;
			if (inherit != null)
			{
				foreach (string key in inherit)
				{
					value = _items[key];
					if (value != null)
						return value;
				}
			}
			return value;
		}

		protected void SetValue(string name, object value)
		{
			this.AssertNotReadOnly();
			if (value == null)
				_items.Remove(name);
			else
				_items[name] = value;
			this.OnChanged(new ChangeEventArgs(null, this, name, System.ComponentModel.CollectionChangeAction.Add));
		}

		public void Empty()
		{
			this.AssertNotReadOnly();
			_items.Clear();
		}

		protected void AssertNotReadOnly()
		{
			if (_isReadOnly)
				throw new InvalidOperationException(SR.GetString("E_ReadOnlyObject", _name + " Bag"));
		}

		public void MakeReadOnly()
		{
			_isReadOnly = true;
		}

		internal abstract bool WriteToXml(XmlWriter writer, LicenseSaveType signing);

		bool IXmlPersistable.WriteToXml(XmlWriter writer, LicenseSaveType signing)
		{
			return this.WriteToXml(writer, signing);
		}
		bool IXmlPersistable.ReadFromXml(XmlReader reader)
		{
			return this.ReadFromXml(reader);
		}
		internal abstract bool ReadFromXml(XmlReader reader);

		internal virtual bool ShouldSerialize()
		{
			return (this.Dictionary.Count > 0);
		}

		public event ChangeEventHandler Changed;
		private int _suspendUpdates;

		private void OnChanged(ChangeEventArgs e)
		{
			if (_suspendUpdates > 0)
				return;
			if (this.Changed != null)
				this.Changed(this, e);
		}

		public void BeginUpdate()
		{
			System.Threading.Interlocked.Increment(ref _suspendUpdates);
		}

		/// <summary>
		/// For nested pairs, Begin, Begin, End leaves the count at 1 and raises nothing. The last
		/// End brings it to 0 and raises one Refresh.
		/// </summary>
		public void EndUpdate()
		{
			int count = System.Threading.Interlocked.Decrement(ref _suspendUpdates);
			if (count < 0)
				throw new InvalidOperationException(SR.GetString("E_UnbalancedUpdate"));
			if (count == 0)
				this.OnChanged(new ChangeEventArgs(null, this, "[ALL]", System.ComponentModel.CollectionChangeAction.Refresh));
		}

	}

}
