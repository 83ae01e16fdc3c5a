/*
 * Holds a message in lists and properties; ShowAsync then starts a background STA thread that
 * hands it to the mail program and raises SendMailComplete with the result code on that same
 * thread. On Windows NT the message is marshalled into Simple MAPI structures, with recipient and
 * file descriptions written into unmanaged arrays that are freed once MAPISendMail returns. On
 * other systems the message becomes the command line of xdg-email, and the result is its exit
 * code, or -1 if the process could not be started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace CodeSmith.Core.Win32
{
	/// <summary>
	/// Opens the user's mail program with a new message (recipients, subject, body and attached
	/// files) for the user to check and send: through Simple MAPI on Windows, through xdg-email on
	/// other systems.
	/// </summary>
	public class MailDialog
	{
		/// <summary>
		/// MapiLogonUI | MapiDialog lets the mail program log on and show the message instead of
		/// sending it unseen; MapiTo puts every recipient on the To line.
		/// </summary>
		private const int MapiLogonUI = 0x1, MapiDialog = 0x8, MapiTo = 1;

		public MailDialog()
		{
			Recipients = new List<string>();
			Attachments = new List<string>();
		}

		/// <summary>
		/// Raised when the mail program returns; ErrorCode 0 means success.
		/// </summary>
		public event EventHandler<SendMailCompleteEventArgs> SendMailComplete;

		public List<string> Recipients { get; private set; }

		/// <summary>
		/// Full paths of the files to attach.
		/// </summary>
		public List<string> Attachments { get; private set; }

		public string Subject { get; set; }

		public string Body { get; set; }

		/// <summary>
		/// Returns at once; the mail program opens on a thread of its own.
		/// </summary>
		public void ShowAsync()
		{
			var thread = new Thread(() =>
			{
				// The platform is checked on the worker thread each time, and any nonzero code is
				// traced as a warning before the event is raised.
				int errorCode = Environment.OSVersion.Platform == PlatformID.Win32NT ? SendWithMapi() : SendWithXdgEmail();
				if (errorCode != 0)
					Trace.TraceWarning("The mail program returned error {0}.", errorCode);

				// Copying the handler to a local means a handler removed between the null check
				// and the call cannot cause a null call. It runs on the worker thread, not the
				// caller's.
				EventHandler<SendMailCompleteEventArgs> handler = SendMailComplete;
				if (handler != null)
					handler(this, new SendMailCompleteEventArgs(errorCode));
			});
			// As a background thread it does not keep the process alive if the application exits
			// while the mail program is open.
			thread.IsBackground = true;
			// The apartment state can only be set before Start.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private int SendWithXdgEmail()
		{
			var arguments = new List<string>();
			// A null subject or body is left out. Options come first, then the recipients as plain
			// arguments.
			if (Subject != null)
				arguments.Add("--subject " + Quote(Subject));
			if (Body != null)
				arguments.Add("--body " + Quote(Body));
			arguments.AddRange(Attachments.Select(file => "--attach " + Quote(file)));
			arguments.AddRange(Recipients.Select(Quote));

			try
			{
				// All arguments are joined into one command line, so each value must be quoted.
				// The worker thread blocks until xdg-email exits.
				using (Process process = Process.Start(new ProcessStartInfo("xdg-email", string.Join(" ", arguments)) { UseShellExecute = false }))
				{
					process.WaitForExit();
					return process.ExitCode;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.Message);
				return -1;
			}
		}

		private static string Quote(string value)
		{
			// Backslashes are doubled and quotes escaped, then the whole value is wrapped in
			// quotes: a"b becomes "a\"b".
			return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		private int SendWithMapi()
		{
			var message = new MapiMessage { Subject = Subject, NoteText = Body };
			message.Recips = ToBuffer(Recipients.Select(r => new MapiRecipDesc { RecipClass = MapiTo, Name = r, Address = "SMTP:" + r }).ToList(), out message.RecipCount);
			message.Files = ToBuffer(Attachments.Select(f => new MapiFileDesc { Position = -1, PathName = f, FileName = Path.GetFileName(f) }).ToList(), out message.FileCount);
			try
			{
				return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MapiLogonUI | MapiDialog, 0);
			}
			finally
			{
				// Runs even when the MAPI call throws, so the unmanaged arrays and their strings
				// are always released.
				FreeBuffer(message.Recips, message.RecipCount, typeof(MapiRecipDesc));
				FreeBuffer(message.Files, message.FileCount, typeof(MapiFileDesc));
			}
		}

		private static IntPtr ToBuffer<T>(List<T> items, out int count) where T : struct
		{
			count = items.Count;
			int size = Marshal.SizeOf(typeof(T));
			// An empty list gives a zero pointer and a count of 0 with no allocation. Three
			// recipients get one block of three times the struct size.
			IntPtr buffer = count == 0 ? IntPtr.Zero : Marshal.AllocHGlobal(size * count);
			for (int i = 0; i < count; i++)
				Marshal.StructureToPtr(items[i], buffer + i * size, false);

			return buffer;
		}

		private static void FreeBuffer(IntPtr buffer, int count, Type type)
		{
			if (buffer == IntPtr.Zero)
				return;

			for (int i = 0; i < count; i++)
				Marshal.DestroyStructure(buffer + i * Marshal.SizeOf(type), type);
			Marshal.FreeHGlobal(buffer);
		}

		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
		private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int Reserved;
			public string Subject, NoteText, MessageType, DateReceived, ConversationId;
			public int Flags;
			public IntPtr Originator;
			public int RecipCount;
			public IntPtr Recips;
			public int FileCount;
			public IntPtr Files;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiRecipDesc
		{
			public int Reserved, RecipClass;
			public string Name, Address;
			public int EntryIdSize;
			public IntPtr EntryId;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiFileDesc
		{
			public int Reserved, Flags, Position;
			public string PathName, FileName;
			public IntPtr FileType;
		}
	}

	public class SendMailCompleteEventArgs : EventArgs
	{
		public SendMailCompleteEventArgs(int errorCode)
		{
			ErrorCode = errorCode;
		}

		public int ErrorCode { get; private set; }
	}
}
