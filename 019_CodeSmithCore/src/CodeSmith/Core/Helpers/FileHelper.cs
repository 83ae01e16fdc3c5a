using System;
using System.Collections.Generic;

namespace CodeSmith.Core.Helpers
{
	public static class FileHelper
	{
		private static readonly Dictionary<string, string> _contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "txt", "text/plain" }, { "log", "text/plain" }, { "csv", "text/csv" }, { "xml", "text/xml" },
			{ "htm", "text/html" }, { "html", "text/html" }, { "css", "text/css" }, { "js", "application/javascript" },
			{ "json", "application/json" }, { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" },
			{ "gif", "image/gif" }, { "bmp", "image/bmp" }, { "ico", "image/x-icon" }, { "zip", "application/zip" },
			{ "pdf", "application/pdf" }, { "rtf", "application/rtf" },
		};

		/// <summary>
		/// The MIME type for a file extension, with or without its dot and in any case;
		/// "application/octet-stream" when the extension is unknown or empty.
		/// </summary>
		public static string GetContentType(string extension)
		{
			string contentType;
			return _contentTypes.TryGetValue((extension ?? string.Empty).TrimStart('.'), out contentType)
				? contentType
				: "application/octet-stream";
		}
	}
}
