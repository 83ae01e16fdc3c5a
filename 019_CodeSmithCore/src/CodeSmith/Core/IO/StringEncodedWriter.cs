using System.Globalization;
using System.IO;
using System.Text;

namespace CodeSmith.Core.IO
{
	/// <summary>
	/// A StringWriter that reports UTF-8, so XML written through it declares encoding="utf-8".
	/// </summary>
	public class StringEncodedWriter : StringWriter
	{
		public StringEncodedWriter()
			: base(CultureInfo.InvariantCulture)
		{
		}

		public override Encoding Encoding
		{
			get { return Encoding.UTF8; }
		}
	}
}
