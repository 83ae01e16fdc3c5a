/*
 * Packs queued reports into one zip file for offline transfer. Each manifest's report file and its
 * attachment files are opened through the queue and added as entries, while a manifest.xml listing
 * every report and its attachments is built in memory and added last. ZipFileName supplies a
 * day-stamped name for such a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CodeSmith.Core.Extensions;
using CodeSmith.Insight.Model;
using Ionic.Zip;

namespace CodeSmith.Insight.Client.Queue
{
	public static class Offline
	{
		public static void ZipReports(ICollection<Manifest> manifests, string zipPath)
		{
			// With nothing to pack or nowhere to save, no file is written at all.
			if (manifests == null || manifests.Count == 0 || String.IsNullOrEmpty(zipPath))
				return;

			QueueManager queue = InsightManager.Current.Queue;

			// Every opened stream and writer is collected here and disposed in the finally block
			// after Save, because zip entries added from streams are read only when the archive is
			// saved.
			var disposables = new List<IDisposable>();

			try
			{
				var manifestFile = new MemoryStream();

				XmlWriter writer = XmlWriter.Create(manifestFile, ClientConstants.DefaultXmlWriterSettings);
				disposables.Add(writer);

				writer.WriteStartDocument();
				writer.WriteStartElement("manifest"); // <manifest>

				var zip = new ZipFile();
				disposables.Add(zip);

				foreach (Manifest manifest in manifests)
				{
					string manifestFileName = manifest.FileName;
					IQueueStream queueManifestStream = queue.OpenRead(manifestFileName);
					disposables.Add(queueManifestStream);

					string fileName = Path.GetFileName(queueManifestStream.FileName);
					zip.AddEntry(fileName, queueManifestStream.ReadStream);

					writer.WriteStartElement("report"); // <report>
					writer.WriteAttributeString("name", fileName);
					writer.WriteAttributeString("version", "1");
					// The project attribute carries the configured API key passed through ToSHA1,
					// not the key itself.
					writer.WriteAttributeString("project", InsightManager.Current.Configuration.ApiKey.ToSHA1());

					foreach (ManifestAttachment attachmentManifest in manifest.Attachments)
					{
						string attachmentFileName = attachmentManifest.FileName;
						IQueueStream queueAttachmentStream = queue.OpenRead(attachmentFileName);
						disposables.Add(queueAttachmentStream);

						fileName = Path.GetFileName(queueAttachmentStream.FileName);
						zip.AddEntry(fileName, queueAttachmentStream.ReadStream);

						writer.WriteStartElement("attachment"); // <attachment>
						writer.WriteAttributeString("name", fileName);
						writer.WriteEndElement(); // </attachment>
					}

					writer.WriteEndElement(); // </report>
				}

				writer.WriteEndElement(); // </manifest>
				writer.Flush();
				writer.Close();

				zip.AddEntry("manifest.xml", manifestFile.ToArray());

				zip.Save(zipPath);
			}
			finally
			{
				foreach (IDisposable disposable in disposables)
				{
					disposable.Dispose();
				}
			}
		}

		public static string ZipFileName()
		{
			// Uses the local current date in year-month-day form, so calls on the same day yield
			// the same name.
			return string.Format("Report-{0}.zip", DateTime.Now.ToString("yyyy-MM-dd"));
		}
	}
}
