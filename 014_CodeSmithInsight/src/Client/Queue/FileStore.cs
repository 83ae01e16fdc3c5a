using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using CodeSmith.Insight.Model;
using CodeSmith.Insight.Serialization;

namespace CodeSmith.Insight.Client.Queue
{
	/// <summary>
	/// The queue in the folder of Configuration.QueuePath: per case "id.case" (the case as
	/// JSON), "id.manifest" (its manifest) and one file per attachment.
	/// </summary>
	internal class FileStore : IStoreProvider
	{
		private const string JsonContentType = "application/json";

		protected virtual string GetPath(string name)
		{
			string folder = InsightManager.Current.Configuration.QueuePath;
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, name);
		}

		protected virtual Stream Open(string file, FileMode mode, FileAccess access)
		{
			return new FileStream(file, mode, access);
		}

		protected virtual void DeleteFile(string file)
		{
			File.Delete(file);
		}

		protected virtual string[] FindManifests()
		{
			return Directory.GetFiles(Path.GetDirectoryName(GetPath("x")), "*.manifest");
		}

		private static string GetManifestFile(Manifest manifest)
		{
			return Path.ChangeExtension(manifest.FileName, ".manifest");
		}

		private void Write(string file, object value)
		{
			using (var writer = new StreamWriter(Open(file, FileMode.Create, FileAccess.Write)))
				ModelSerialization.Current.Serialize(writer, value, JsonContentType, ModelFormatting.HumanReadable);
		}

		private object Read(string file, Type type)
		{
			using (var reader = new StreamReader(Open(file, FileMode.Open, FileAccess.Read)))
				return ModelSerialization.Current.Deserialize(reader, type, JsonContentType);
		}

		/// <summary>
		/// A new manifest gets its files: the case and the attachments it still carries are
		/// written once; the manifest itself on every save.
		/// </summary>
		public void Save(Manifest manifest)
		{
			if (string.IsNullOrEmpty(manifest.FileName))
			{
				manifest.FileName = GetPath(manifest.Identifier.ToString("N") + ".case");
				Write(manifest.FileName, manifest.Case);
			}

			foreach (ManifestAttachment attachment in manifest.Attachments)
			{
				if (attachment.Attachment == null || !string.IsNullOrEmpty(attachment.FileName))
					continue;

				attachment.FileName = GetPath(manifest.Identifier.ToString("N") + "." + attachment.Identifier.ToString("N") + ".attachment");
				byte[] data = attachment.Attachment.Data ?? File.ReadAllBytes(attachment.Attachment.SourcePath);
				using (Stream stream = Open(attachment.FileName, FileMode.Create, FileAccess.Write))
					stream.Write(data, 0, data.Length);
			}

			Write(GetManifestFile(manifest), manifest);
		}

		public void Delete(Manifest manifest)
		{
			foreach (ManifestAttachment attachment in manifest.Attachments)
				if (!string.IsNullOrEmpty(attachment.FileName))
					DeleteFile(attachment.FileName);

			DeleteFile(manifest.FileName);
			DeleteFile(GetManifestFile(manifest));
		}

		public T GetMessage<T>(string file) where T : class, IMessage
		{
			return Read(file, typeof(T)) as T;
		}

		/// <summary>
		/// A manifest that can't be read is logged and left out.
		/// </summary>
		public IList<Manifest> GetManifests()
		{
			var manifests = new List<Manifest>();
			foreach (string file in FindManifests())
			{
				try
				{
					manifests.Add((Manifest)Read(file, typeof(Manifest)));
				}
				catch (Exception ex)
				{
					Logger.Error(this, ex, "Unable to read the manifest '{0}'.", file);
				}
			}

			return manifests;
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// The same queue in the folder "Queue" of the isolated storage (the machine's store for a
	/// hosted web application, else the user's), where IsolatedStorageQueueStream reads it.
	/// </summary>
	internal class IsolatedStorageStore : FileStore
	{
		private readonly IsolatedStorageFile _storage = Hosting.IsHosted
			? IsolatedStorageFile.GetMachineStoreForAssembly()
			: IsolatedStorageFile.GetUserStoreForAssembly();

		protected override string GetPath(string name)
		{
			_storage.CreateDirectory("Queue");
			return "Queue/" + name;
		}

		protected override Stream Open(string file, FileMode mode, FileAccess access)
		{
			return new IsolatedStorageFileStream(file, mode, access, _storage);
		}

		protected override void DeleteFile(string file)
		{
			if (_storage.FileExists(file))
				_storage.DeleteFile(file);
		}

		protected override string[] FindManifests()
		{
			_storage.CreateDirectory("Queue");
			string[] names = _storage.GetFileNames("Queue/*.manifest");
			for (int i = 0; i < names.Length; i++)
				names[i] = "Queue/" + names[i];
			return names;
		}

		public override void Dispose()
		{
			_storage.Dispose();
		}
	}

	/// <summary>
	/// Whether this is a hosted web application. Under Mono, HostingEnvironment is not touched:
	/// its first use puts the web configuration system in place, after which the application's
	/// own config sections (the client's among them) read as null.
	/// </summary>
	internal static class Hosting
	{
		public static bool IsHosted
		{
			get
			{
				if (Type.GetType("Mono.Runtime") != null)
					return AppDomain.CurrentDomain.GetData(".appVPath") != null;

				return System.Web.Hosting.HostingEnvironment.IsHosted;
			}
		}
	}
}
