using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace CodeSmith.Insight.Client.Queue
{
	/// <summary>
	/// Type of manifest information.
	/// </summary>
	[DataContract(Namespace = "http://schemas.codesmithtools.com/feedback/manifest/2009/1")]
	public enum ManifestType
	{
		/// <summary>
		/// The manifest data is a case report.
		/// </summary>
		[EnumMember]CaseReport,
		/// <summary>
		/// The manifest data is a case detail report.
		/// </summary>
		[EnumMember]AddCaseDetailReport,
		/// <summary>
		/// The manifest data is an attachment.
		/// </summary>
		[EnumMember]Attachment,
		/// <summary>
		/// The manifest data is a case of the model.
		/// </summary>
		[EnumMember]Case
	}
}
