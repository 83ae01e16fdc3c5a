/*
 * XML-serializable settings for a project's single output: whether it is enabled, its path, and
 * the header and footer text stored with it. Each setter raises a property change only when the
 * value actually differs.
 */
using System;
using System.Xml.Serialization;

using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Schema
{
	[Serializable]
	[XmlType("singleOutput", Namespace = "http://www.codesmithtools.com/schema/csp.xsd")]
	public class SingleOutput : ObservableBase
	{
		private bool _enabled;
		private string _path;
		private string _header;
		private string _footer;

		/// <summary>
		/// With DefaultValue(false), XmlSerializer leaves out the enabled attribute when it is
		/// false, and a missing attribute reads back as false.
		/// </summary>
		[XmlAttribute("enabled")]
		[System.ComponentModel.DefaultValue(false)]
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;

				_enabled = value;
				RaisePropertyChanged(nameof(Enabled));
			}
		}

		[XmlAttribute("path")]
		public string Path
		{
			get { return _path; }
			set
			{
				if (_path == value) return;

				_path = value;
				RaisePropertyChanged(nameof(Path));
			}
		}

		/// <summary>
		/// Header and footer are stored as child elements, unlike enabled and path, which are
		/// attributes.
		/// </summary>
		[XmlElement("header")]
		public string Header
		{
			get { return _header; }
			set
			{
				if (_header == value) return;

				_header = value;
				RaisePropertyChanged(nameof(Header));
			}
		}

		[XmlElement("footer")]
		public string Footer
		{
			get { return _footer; }
			set
			{
				if (_footer == value) return;

				_footer = value;
				RaisePropertyChanged(nameof(Footer));
			}
		}
	}
}
