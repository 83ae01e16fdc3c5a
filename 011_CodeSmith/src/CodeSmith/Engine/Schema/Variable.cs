/*
 * Observable key/value pair for project variables. It keeps the first non-null key and value it
 * receives as its originals, so later edits can be matched against them. The formatted forms wrap
 * a key as $(key).
 */
using System;
using System.Xml.Serialization;

using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Schema
{
	[Serializable]
	[XmlType("variablesAdd", Namespace = "http://www.codesmithtools.com/schema/csp.xsd")]
	public class Variable : ObservableBase
	{
		/// <summary>
		/// For example, a key "Root" formats as "$(Root)".
		/// </summary>
		private const string KeyFormat = "$({0})";

		public Variable() {}

		public Variable(string key, string value)
		{
			_key = key;
			_originalKey = key;
			_value = value;
			_originalValue = value;
		}

		private string _originalValue;

		private string _key;
		private string _originalKey;
		private string _value;

		[XmlAttribute("key")]
		public string Key
		{
			get { return _key; }
			set
			{
				if (_key == value)
					return;

				_key = value;
				RaisePropertyChanged("Key");

				// Only the first non-null assignment becomes the original. After the parameterless
				// constructor, that is usually the value XmlSerializer sets, and later edits leave
				// the original unchanged.
				if (_originalKey == null)
					_originalKey = value;
			}
		}

		[XmlIgnore]
		public string KeyFormated
		{
			get { return string.Format(KeyFormat, _key); }
		}

		[XmlAttribute("value")]
		public string Value
		{
			get { return _value; }
			set
			{
				if (_value == value)
					return;

				_value = value;
				RaisePropertyChanged("Value");

				if (_originalValue == null)
					_originalValue = value;
			}
		}

		[XmlIgnore]
		public string OriginalKey
		{
			get { return _originalKey; }
		}

		[XmlIgnore]
		public string OriginalKeyFormated
		{
			get { return string.Format(KeyFormat, _originalKey); }
		}

		[XmlIgnore]
		public string OriginalValue
		{
			get { return _originalValue; }
		}

		/// <summary>
		/// Returns the value, not the key.
		/// </summary>
		public override string ToString()
		{
			return _value;
		}
	}
}
