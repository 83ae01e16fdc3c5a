/*
 * Contract to write an object to XML with a LicenseSaveType and read it back, each returning a
 * Boolean.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace ZaltaVex.Licensing.v5
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal interface IXmlPersistable
	{
		Boolean WriteToXml(XmlWriter writer, LicenseSaveType singing);
		Boolean ReadFromXml(XmlReader reader);
	}
}
