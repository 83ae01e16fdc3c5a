/*
 * Turns an exception into an ExceptionDetail: message, full text, a JSON stack trace, type name,
 * error code, the throwing method's module, and an XML dump of its other properties, then recurses
 * into inner exceptions. GetDetails wraps that fill-in, and GetSignature builds an
 * ExceptionSignature from a detail using the current InsightManager configuration.
 * HasJsonStackTrace tells JSON stack traces apart from plain text by their first character.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using CodeSmith.Core.Helpers;
using CodeSmith.Insight.Client;
using CodeSmith.Insight.Signature;

namespace CodeSmith.Insight.Model
{
	public static class ExceptionDetailExtensions
	{
		/// <summary>
		/// Properties left out of the XML dump, since the detail already stores most of them in its
		/// own fields.
		/// </summary>
		public static readonly string[] ExceptionExclusions = new[] { "HelpLink", "InnerException", "Message", "Source", "StackTrace", "TargetSite", "HResult" };


		public static void PopulateFromException(this ExceptionDetail exceptionDetail, Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			exceptionDetail.Message = ex.Message;
			exceptionDetail.Description = ex.ToString();
			SignatureStackTrace sst = SignatureStackTrace.GetFrom(ex);
			exceptionDetail.StackTrace = sst.ToJson();

			Type exType = ex.GetType();
			exceptionDetail.ExceptionTypeName = exType.FullName;

			// The error code is set only when a non-public instance property named HResult is
			// found on the exception's type.
			PropertyInfo pi = exType.GetProperty("HResult", BindingFlags.NonPublic | BindingFlags.Instance);

			if (pi != null)
				exceptionDetail.ErrorCode = pi.GetValue(ex, null).ToString();

			exceptionDetail.Source = ex.Source;

			MethodBase method = ex.TargetSite;
			if (method != null)
			{
				exceptionDetail.MethodName = method.Name;

				var assemblyName = method.Module.Assembly.GetName();
				exceptionDetail.ModuleName = assemblyName.Name;
				exceptionDetail.ModuleVersion = assemblyName.Version.ToString();
			}

			// Hash and signature start empty; a signature calculation fills them in later.
			exceptionDetail.ExceptionHash = string.Empty;
			exceptionDetail.ExceptionSignature = string.Empty;

			// Any failure while writing the XML dump is swallowed, so ExceptionXml stays unset
			// while every other field is still kept.
			try
			{
				StringBuilder stringBuilder = new StringBuilder();
				using (XmlWriter xw = XmlWriter.Create(stringBuilder))
				{
					ObjectDumper.WriteXml(ex, 1, ExceptionExclusions, xw);
				}

				exceptionDetail.ExceptionXml = stringBuilder.ToString();
			}
			catch { }

			// Each inner exception gets its own nested detail, so a chain of three exceptions
			// yields three linked details.
			if (ex.InnerException != null)
				exceptionDetail.InnerException = ex.InnerException.GetDetails();
		}

		public static ExceptionDetail GetDetails(this Exception ex)
		{
			ExceptionDetail detail = new ExceptionDetail();

			detail.PopulateFromException(ex);

			return detail;
		}

		/// <summary>
		/// Gets an <see cref="ExceptionSignature"/> instance based on the supplied <see cref="Exception"/>.
		/// </summary>
		public static ExceptionSignature GetSignature(this Exception ex)
		{
			var ed = ex.GetDetails();
			return ed.GetSignature();
		}

		/// <summary>
		/// Gets an <see cref="ExceptionSignature"/> instance based on the supplied <see cref="ExceptionDetail"/>.
		/// </summary>
		public static ExceptionSignature GetSignature(this ExceptionDetail ed)
		{
			// Both flags default to true when the configuration has no value for them.
			bool emptyNamespaceIsUserMethod = InsightManager.Current.Configuration.GetBoolean("EmptyNamespaceIsUserMethod", true);
			bool hashOnlyFirstUserMethod = InsightManager.Current.Configuration.GetBoolean("HashOnlyFirstUserMethod", true);

			return new ExceptionSignature(ed,
				InsightManager.Current.Configuration.UserNamespaces,
				InsightManager.Current.Configuration.UserCommonMethods,
				InsightManager.Current.Configuration.WrappedExceptionTypes,
				hashOnlyFirstUserMethod,
				emptyNamespaceIsUserMethod);
		}

		public static bool HasJsonStackTrace(this ExceptionDetail ed)
		{
			if (ed == null)
				return false;

			if (string.IsNullOrEmpty(ed.StackTrace))
				return false;

			// Only the first character is checked: a trace starting with "{" or "[" counts as
			// JSON, while one starting with "   at" does not.
			if (ed.StackTrace.StartsWith("{") || ed.StackTrace.StartsWith("["))
				return true;

			return false;
		}
	}
}
