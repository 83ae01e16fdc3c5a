/*
 * LicenseSession serves as the license context for one validation. It passes saved-key and service
 * calls through to the context that was current when it was built. Its main constructor unpacks
 * key material tied to the licensed assembly and keeps that material encrypted under a random
 * per-session key; signature checks, code decoding, activation codes and server requests each
 * decrypt the key they need from that store and clear the copy afterwards. The session also owns
 * the Windows SuperForm, ASP.NET HTML injection, the collected validation records and the
 * delayed-validation worker threads. Callers set the validating license, validate, then call Close
 * or Dispose, which resets and releases attached licenses and files; the thread-static
 * ResolveContext and the static activeSession let other code find a session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Windows.Forms;
using System.Xml;
using CodeSmith.Engine.Licensing;
using Microsoft.Win32;

namespace App.Imaging
{
	/// <summary>
	/// Represents a disposable context relating to licensing.
	/// </summary>
	[ComVisible(false)]
	internal sealed class LicenseSession : System.ComponentModel.LicenseContext, IDisposable
	{
		/// <summary>
		/// Magic prefix the decoded key blob must begin with; on a mismatch the main constructor
		/// returns quietly and leaves every key field null.
		/// </summary>
		private static readonly byte[] DataHeader = new byte[] { 88, 76, 75 };
		/// <summary>
		/// The blob stores its format version as one Int32 with the major number in the high 16
		/// bits and the minor in the low 16, and it must equal RequiredVersion exactly.
		/// </summary>
		private static readonly Version CurrentVersion = new Version(3, 0);
		public static readonly Version RequiredVersion = CurrentVersion;

		/// <summary>
		/// Holds SecureLicense and LicenseFile objects registered through AttachLicense and
		/// AttachLicenseFile, each at most once; Dispose walks this list to reset and release them.
		/// </summary>
		private readonly ArrayList attachedObjects = new ArrayList();
		/// <summary>
		/// Context whose usage mode, saved license keys and services this session forwards to.
		/// </summary>
		private readonly System.ComponentModel.LicenseContext originalContext;
		/// <summary>
		/// 32 hex digits with no hyphens, new for every session.
		/// </summary>
		private string contextId = Guid.NewGuid().ToString("N");

		/// <summary>
		/// Set only by SetActiveLicense; Dispose resets but never disposes this license or its
		/// file, and an HtmlInjector writes only while this still matches the license it captured.
		/// </summary>
		private CodeSmith.Engine.Licensing.SecureLicense resolvedLicense;
		/// <summary>
		/// fileLicense and activeLicenseFile are filled by ApplyLicenseFile after a server returns
		/// a changed file, and SetValidatingLicense clears both.
		/// </summary>
		internal CodeSmith.Engine.Licensing.SecureLicense fileLicense;
		internal CodeSmith.Engine.Licensing.LicenseFile activeLicenseFile;
		internal bool isBlocking;

		private Hashtable items = new Hashtable();
		/// <summary>
		/// Top-level records; while parentRecord is set, ReportError nests new records under it
		/// instead, and latestRecord always points at the last record reported.
		/// </summary>
		private CodeSmith.Engine.Licensing.ValidationRecordCollection validationRecords = new CodeSmith.Engine.Licensing.ValidationRecordCollection();
		private CodeSmith.Engine.Licensing.ValidationRecord parentRecord;
		private CodeSmith.Engine.Licensing.ValidationRecord latestRecord;
		/// <summary>
		/// page and httpContext cache the lookups made by GetPage and GetHttpContext.
		/// </summary>
		private Page page;
		private HttpContext httpContext;
		/// <summary>
		/// Slots 0 and 1 hold module handles and slots 2 and 3 export addresses, all filled by
		/// DetectNativeHooks; the remaining slots stay zero.
		/// </summary>
		private IntPtr[] nativeAddresses = new IntPtr[10];

		/// <summary>
		/// Sixteen bytes taken from the decoded blob; every license signature must end with their
		/// Base64 text.
		/// </summary>
		private readonly byte[] licenseGuid;
		private SuperFormTheme theme;
		private SecureLicense validatingLicense;
		private SecureLicense formLicense;
		private System.Windows.Forms.Control ownerControl;
		private SecureLicenseCollection checkedLicenses = new SecureLicenseCollection();

		/// <summary>
		/// These five key copies are stored encrypted with sessionKey and an all-zero IV; each
		/// consumer decrypts its key into a local array, uses it and clears it.
		/// </summary>
		private readonly byte[] encryptedSignatureKey;
		private readonly byte[] encryptedLicenseKey;
		private readonly byte[] encryptedSerialKey;
		private readonly byte[] encryptedActivationKey;
		private readonly byte[] encryptedEmbeddedKey;
		/// <summary>
		/// 32 random bytes generated in the main constructor; it stays null when no key blob is
		/// unpacked, and DecryptLicenses then decrypts nothing.
		/// </summary>
		private readonly byte[] sessionKey;

		private string systemCookieId;
		/// <summary>
		/// Tri-state caches for the request-kind properties: 0 means not yet computed, 1 means
		/// true, 2 means false.
		/// </summary>
		private int webRequestState;
		private int serviceRequestState;
		private int consoleRequestState;
		private bool showHelpButton;
		private bool canSkipFailureReport;
		private bool hasShownFailureForm;
		private bool hasPromptedLocalAdmin;
		private bool shouldStopLooking;
		private object instance;
		private Type licensedType;
		private LicenseSettings requestInfo;
		private SupportDetails supportInfo;
		private string assemblyName;

		/// <summary>
		/// Set only by MarkDelayFailed and cleared by StartDelayedWorkers; ReportError does not set
		/// it, and the last delayed worker to finish reads it to choose between the completed and
		/// failed events.
		/// </summary>
		private bool hasDelayFailed;
		/// <summary>
		/// Last activation code produced by GenerateActivationCode for each limit.
		/// </summary>
		internal Dictionary<Limit, string> activationCodes = new Dictionary<Limit, string>();

		/// <summary>
		/// Once true it stays true: WaitForDelayed sets it, the ShouldStopDelayed setter ignores
		/// later values, and an asynchronous server request polls it to give up early.
		/// </summary>
		private bool shouldStopDelaying;
		private int retry;

		/// <summary>
		/// Each thread has its own value, so a session stored here is seen only by the thread that
		/// stored it.
		/// </summary>
		[ThreadStatic]
		private static LicenseSession resolveContext;
		private System.Diagnostics.StackTrace stackTrace;
		/// <summary>
		/// Set by ValidateTestLicense and read through Current.
		/// </summary>
		internal static LicenseSession activeSession;

		/// <summary>
		/// htmlInjectors is keyed by html id and delayedWorkers by limit id; both tables are
		/// created on first use.
		/// </summary>
		private Hashtable htmlInjectors;
		private SuperForm superForm;
		private Thread failureReportThread;
		private Hashtable delayedWorkers;
		/// <summary>
		/// Milliseconds DecodeCode sleeps before every attempt; RecordFailedAttempt raises it and a
		/// good serial or RecordSuccessfulAttempt resets it, so repeated wrong codes become slower
		/// to try.
		/// </summary>
		private int failureDelay;
		private DateTime lastFailure;
		/// <summary>
		/// Tick count taken by the first GenerateActivationCode call and reused for every later
		/// code from this session.
		/// </summary>
		private long activationTicks;
		/// <summary>
		/// Pending ExtensionRequest objects; while any are listed, Close and SendFailureReport
		/// leave the session undisposed.
		/// </summary>
		private ArrayList outstandingRequests = new ArrayList();

		/// <summary>
		/// Builds a session around an already loaded license, borrowing the licensed type and
		/// instance from the template, or from the provider's current context when no template is
		/// given; with neither, the license itself is the instance and SecureLicense the type. This
		/// path unpacks no key material, so sessionKey and the key copies stay null.
		/// </summary>
		internal LicenseSession(CodeSmith.Engine.Licensing.SecureLicense license, LicenseSession template)
		{
			// When ArgumentGuard.smethod_11 returns false the constructor stops here with no
			// fields set, including originalContext.
			if (!ArgumentGuard.smethod_11())
				return;

			// Captured first so UsageMode and the saved-key overrides forward to the context that
			// was in force when the session began.
			this.originalContext = System.ComponentModel.LicenseManager.CurrentContext;

			if (template == null)
				template = SecureLicenseProvider.CurrentContext;

			if (template == null)
			{
				this.licensedType = typeof(CodeSmith.Engine.Licensing.SecureLicense);
				this.instance = license;
			}
			else
			{
				this.licensedType = template.licensedType;
				this.instance = template.instance;
			}

			this.validatingLicense = license;
		}

		/// <summary>
		/// Records the caller's context, type and instance, then unpacks the key blob for the
		/// licensed assembly. Blob layout read below: 3-byte header, Int32 version, a 128-byte
		/// block, a 32-byte encrypted IV, an Int32 length and the encrypted payload. The 128-byte
		/// block serves twice: its first 48 bytes are the IV and key for the 32-byte block, and the
		/// whole block is the RSA signature that must verify over the still-encrypted payload
		/// before that payload is decrypted.
		/// </summary>
		internal LicenseSession(System.ComponentModel.LicenseContext original, Type licensedType, object instance, LicenseSettings requestInfo, System.Diagnostics.StackTrace stackTrace)
		{
			ArgumentGuard.smethod_11();

			this.originalContext = original;
			this.licensedType = licensedType;
			this.instance = instance;
			this.requestInfo = requestInfo;
			this.stackTrace = stackTrace;

			// A null licensedType with an instance falls back to the instance's runtime type; with
			// neither, no key material is read and sessionKey stays null.
			if (this.licensedType == null && instance != null)
				this.licensedType = instance.GetType();

			if (this.licensedType != null)
			{
				AssemblyDataAttribute dataAttribute = Attribute.GetCustomAttribute(this.licensedType.Assembly, typeof(AssemblyDataAttribute)) as AssemblyDataAttribute;

				// Key text source order: LicenseKey from the request settings, then the Data of
				// AssemblyDataAttribute on the licensed assembly, then the Feature string of the
				// second assembly attribute read below.
				string dataRef = requestInfo == null ? null : requestInfo.LicenseKey;
				if (dataRef == null)
				{
					if (dataAttribute == null)
					{
						ObfuscationAttribute obfuscationAttribute = Attribute.GetCustomAttribute(this.licensedType.Assembly, typeof(ObfuscationAttribute)) as ObfuscationAttribute;
						if (obfuscationAttribute != null)
							dataRef = obfuscationAttribute.Feature;
					}
					else
					{
						dataRef = dataAttribute.Data;
					}
				}

				if (dataRef != null)
				{
					// AddressValidator.smethod_5 and smethod_9 turn the key text into the blob
					// bytes; position then walks the blob forward, and every CopyBytes call
					// advances it by the number of bytes copied.
					byte[] bytes = AddressValidator.smethod_9(AddressValidator.smethod_5(dataRef, ""));

					int position = 0;
					// A blob shorter than the header throws IndexOutOfRangeException here instead
					// of returning.
					for (int index = 0; index < DataHeader.Length; index++)
					{
						if (bytes[position] != DataHeader[index])
							return;

						position++;
					}

					int features = BitConverter.ToInt32(bytes, position);
					position += 4;

					// Example: the Int32 196608 (0x00030000) gives features >> 16 = 3 and features
					// & 65535 = 0, so version 3.0 passes; any other value returns with no key
					// fields set.
					Version version = new Version(features >> 16, features & 65535);
					if (version != RequiredVersion)
						return;

					// Bytes 0 to 15 of this block become the IV and bytes 16 to 47 the key for
					// decrypting the next 32 blob bytes; the same 128 bytes are later passed as
					// the signature to VerifyKeyData.
					byte[] iv = new byte[0x80];
					CopyBytes(bytes, iv, ref position);

					byte[] bytes2;

					using (SymmetricAlgorithm baseKey = CodeSmith.Engine.Licensing.Toolbox.smethod_36(false))
					{
						byte[] encryptedKey = new byte[0x10];
						Buffer.BlockCopy(iv, 0, encryptedKey, 0, encryptedKey.Length);
						baseKey.IV = encryptedKey;

						encryptedKey = new byte[0x20];
						Buffer.BlockCopy(iv, baseKey.IV.Length, encryptedKey, 0, encryptedKey.Length);
						baseKey.Key = encryptedKey;

						encryptedKey = new byte[0x20];
						CopyBytes(bytes, encryptedKey, ref position);
						// bytes2 becomes the IV for decrypting the payload further down.
						bytes2 = baseKey.CreateDecryptor().TransformFinalBlock(encryptedKey, 0, encryptedKey.Length);
					}

					byte[] key = new byte[32];
					// The payload key comes from 32 bytes at offset 128 of an embedded resource,
					// not from the blob.
					Buffer.BlockCopy(ImageResources.ProtectedSmallBytes, 128, key, 0, key.Length);

					byte[] array = new byte[BitConverter.ToInt32(bytes, position)];
					position += 4;

					CopyBytes(bytes, array, ref position);

					byte[] buffer2 = null;
					// The RSA public key is hidden in the least significant bits of an embedded
					// bitmap: a 2-byte length followed by that many key bytes, read with
					// ReadHiddenBytes from the locked 32-bit ARGB pixel data.
					using (MemoryStream stream = new MemoryStream(ImageResources.BigErrorBytes))
					{
						using (System.Drawing.Bitmap image = System.Drawing.Image.FromStream(stream) as System.Drawing.Bitmap)
						{
							System.Drawing.Imaging.BitmapData bitmapdata = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

							byte[] buffer = new byte[bitmapdata.Stride * bitmapdata.Height];
							Marshal.Copy(bitmapdata.Scan0, buffer, 0, buffer.Length);

							byte[] buffer4 = new byte[2];
							int index = ReadHiddenBytes(buffer4, buffer, 0);

							// The Int16 length read from the first 16 hidden bits sizes the key
							// buffer, and the second read continues from the pixel position the
							// first one returned.
							buffer2 = new byte[BitConverter.ToInt16(buffer4, 0)];
							ReadHiddenBytes(buffer2, buffer, index);
							image.UnlockBits(bitmapdata);
						}
					}

					// The key comes straight from the image, so it is passed as not
					// session-encrypted.
					RSACryptoServiceProvider provider = GetProvider(buffer2, false);
					try
					{
						// Verification runs over the encrypted payload with the 128-byte block as
						// signature; on failure the payload and public key buffers are cleared
						// before E_InvalidPublicKey is thrown.
						if (!VerifyKeyData(provider, array, iv))
						{
							Array.Clear(array, 0, array.Length);
							Array.Clear(buffer2, 0, buffer2.Length);

							throw new SecureLicenseException("E_InvalidPublicKey");
						}
					}
					finally
					{
						// Errors from disposing the provider are reported only in developer mode
						// and never replace the verification outcome.
						try { provider.Dispose(); }
						catch (Exception ex)
						{
							if (this.requestInfo != null && this.requestInfo.DeveloperMode)
								ReportError("E_UnexpectedValidate", this, ex, ErrorSeverity.High);
						}
					}

					// Decrypts the verified payload with the IV from the blob and the resource
					// key; the two local arrays are cleared as soon as they have been assigned to
					// the algorithm.
					using (SymmetricAlgorithm algorithm3 = Toolbox.smethod_36(false))
					{
						algorithm3.IV = bytes2;
						algorithm3.Key = key;

						Array.Clear(bytes2, 0, bytes2.Length);
						Array.Clear(key, 0, key.Length);

						array = algorithm3.CreateDecryptor().TransformFinalBlock(array, 0, array.Length);
					}

					// The decrypted payload starts with an Int16 length L, then L bytes of DES
					// ciphertext from offset 2, then an 8-byte DES key at offset L + 2 and an
					// 8-byte DES IV at offset L + 10; position is set to L + 2 to read those two.
					byte[] buffer8 = new byte[BitConverter.ToInt16(array, 0)];
					position = buffer8.Length + 2;

					DESCryptoServiceProvider provider2 = new DESCryptoServiceProvider();
					try
					{
						byte[] buffer11 = new byte[8];
						CopyBytes(array, buffer11, ref position);
						provider2.Key = buffer11;

						buffer11 = new byte[8];
						CopyBytes(array, buffer11, ref position);
						provider2.IV = buffer11;

						// The DES output replaces buffer8, so its length is whatever the decryptor
						// returns rather than L.
						buffer8 = provider2.CreateDecryptor().TransformFinalBlock(array, 2, buffer8.Length);

						Array.Clear(bytes, 0, bytes.Length);
						Array.Clear(array, 0, array.Length);

						// After reversal the inner record reads: 32 skipped bytes, the 16-byte
						// license guid at offset 32, three 32-byte keys (license at 48, serial at
						// 80, activation at 112), one skipped byte at 144, a length byte at 145
						// and the signature key from offset 146.
						Array.Reverse(buffer8, 0, buffer8.Length);
						position = 32;

						licenseGuid = new byte[16];
						CopyBytes(buffer8, licenseGuid, ref position);

						encryptedLicenseKey = new byte[32];
						CopyBytes(buffer8, encryptedLicenseKey, ref position);

						encryptedSerialKey = new byte[32];
						CopyBytes(buffer8, encryptedSerialKey, ref position);

						encryptedActivationKey = new byte[32];
						CopyBytes(buffer8, encryptedActivationKey, ref position);

						position++;
						// The length byte counts 8-byte units, so a value of 20 gives a 160-byte
						// signature key.
						int num2 = buffer8[position++] << 3;
						encryptedSignatureKey = new byte[num2];
						CopyBytes(buffer8, encryptedSignatureKey, ref position);

						Array.Clear(buffer8, 0, buffer8.Length);

						RNGCryptoServiceProvider provider3 = new RNGCryptoServiceProvider();

						// A new random key per session; each plaintext key below is replaced by
						// its encryption under this key with a zero IV and the plaintext array is
						// cleared, so plaintext keys exist only briefly inside the methods that
						// decrypt them.
						sessionKey = new byte[32];

						provider3.GetBytes(sessionKey);

						using (SymmetricAlgorithm algorithm4 = Toolbox.smethod_36(false))
						{
							algorithm4.IV = new byte[16];
							algorithm4.Key = sessionKey;

							byte[] data = encryptedLicenseKey;
							encryptedLicenseKey = algorithm4.CreateEncryptor().TransformFinalBlock(encryptedLicenseKey, 0, encryptedLicenseKey.Length);
							Array.Clear(data, 0, data.Length);

							data = encryptedSerialKey;
							encryptedSerialKey = algorithm4.CreateEncryptor().TransformFinalBlock(encryptedSerialKey, 0, encryptedSerialKey.Length);
							Array.Clear(data, 0, data.Length);

							data = encryptedActivationKey;
							encryptedActivationKey = algorithm4.CreateEncryptor().TransformFinalBlock(encryptedActivationKey, 0, encryptedActivationKey.Length);
							Array.Clear(data, 0, data.Length);

							data = encryptedSignatureKey;
							encryptedSignatureKey = algorithm4.CreateEncryptor().TransformFinalBlock(encryptedSignatureKey, 0, encryptedSignatureKey.Length);
							Array.Clear(data, 0, data.Length);

							// Because sessionKey is random, this Base64 text with '+', '/' and '='
							// removed differs for every session.
							this.systemCookieId = Convert.ToBase64String(encryptedSignatureKey).Replace("+", "").Replace("/", "").Replace("=", "");

							// The public key read from the image is kept as well, encrypted the
							// same way, and its plaintext buffer is cleared.
							encryptedEmbeddedKey = algorithm4.CreateEncryptor().TransformFinalBlock(buffer2, 0, buffer2.Length);
							Array.Clear(buffer2, 0, buffer2.Length);
						}
					}
					finally
					{
						provider2.Clear();
					}
				}
				else
				{
					// Reached when the licensed type is known but no key text was found in any
					// source; severity is High and the assembly is attached to the exception.
					throw new SecureLicenseException("E_MissingPublicKey", (Exception)null, ErrorSeverity.High, this.licensedType.Assembly);
				}
			}

			// Reading CanShowWindowsForm creates locked default settings if none were given. The
			// hidden control is created on the constructing thread so CreateForm and LaunchForm
			// can marshal form work back to it through InvokeRequired and Invoke; failures are
			// ignored.
			if (CanShowWindowsForm)
			{
				try
				{
					this.ownerControl = new System.Windows.Forms.Control();
					this.ownerControl.CreateControl();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Copies exactly bytes.Length bytes from data at position into bytes and advances position
		/// by that count; a source that is too short makes Buffer.BlockCopy throw.
		/// </summary>
		private static void CopyBytes(byte[] data, byte[] bytes, ref int position)
		{
			Buffer.BlockCopy(data, position, bytes, 0, bytes.Length);
			position += bytes.Length;
		}

		/// <summary>
		/// Rebuilds one byte from the low bit of eight pixel bytes, least significant bit first,
		/// skipping every byte whose index mod 4 is 3, which in 32bpp ARGB memory order is the
		/// alpha channel. Example: from position 0 it reads bytes 0, 1, 2, 4, 5, 6, 8 and 9 and
		/// leaves position at 10.
		/// </summary>
		private static byte ReadHiddenByte(byte[] pixels, ref int position)
		{
			byte num = 0;
			for (int i = 0; i < 8; i++)
			{
				if ((position % 4) == 3)
					position++;

				num = (byte)(num | (byte)((byte)(pixels[position] & 1) << i));
				position++;
			}
			return num;
		}

		/// <summary>
		/// Fills target one byte at a time and returns the pixel position after the last bit read,
		/// so a second call can continue the same stream.
		/// </summary>
		private static int ReadHiddenBytes(byte[] target, byte[] pixels, int position)
		{
			for (int i = 0; i < target.Length; i++)
			{
				target[i] = ReadHiddenByte(pixels, ref position);
			}
			return position;
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes this object and all of it's sub objects.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes any managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing">True if managed objects should be disposed, otherwise False.</param>
		private void Dispose(bool disposing)
		{
			// Only explicit disposal does work; the finalizer passes false and returns here, so
			// attached licenses are released only through Dispose or Close.
			if (!disposing)
				return;

			this.checkedLicenses.Clear();

			if (this.superForm != null && !this.superForm.IsDisposed)
				this.superForm.Dispose();

			// Licenses are reset and disposed except the resolved license, which is reset but
			// kept; files have all their licenses reset and are disposed, except the file holding
			// the resolved license, which is left untouched.
			foreach (object obj in this.attachedObjects)
			{
				if (obj is CodeSmith.Engine.Licensing.SecureLicense)
				{
					CodeSmith.Engine.Licensing.SecureLicense license = (CodeSmith.Engine.Licensing.SecureLicense)obj;
					license.ResetRuntimeState();
					if (license != this.resolvedLicense)
						license.Dispose();

					continue;
				}

				if (obj is CodeSmith.Engine.Licensing.LicenseFile)
				{
					CodeSmith.Engine.Licensing.LicenseFile file = (CodeSmith.Engine.Licensing.LicenseFile)obj;
					if (this.resolvedLicense != null && this.resolvedLicense.LicenseFile == file)
						continue;

					foreach (CodeSmith.Engine.Licensing.SecureLicense license in file.Licenses)
						license.ResetRuntimeState();

					file.Dispose();
				}
			}
		}

		~LicenseSession()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Gets an environtment specific id.
		/// </summary>
		public string ContextId
		{
			get { return this.contextId; }
		}

		internal string SystemCookieId
		{
			get { return this.systemCookieId; }
		}

		/// <summary>
		/// Gets the <see cref="LicenseUsageMode"/>.
		/// </summary>
		public override System.ComponentModel.LicenseUsageMode UsageMode
		{
			get { return this.originalContext.UsageMode; }
		}

		/// <summary>
		/// Gets a value indicating if the current request is a web request.
		/// </summary>
		public bool IsWebRequest
		{
			get
			{
				// Toolbox.IsWebRequest is read once per session; later calls return the cached
				// answer.
				if (this.webRequestState == 0)
					this.webRequestState = CodeSmith.Engine.Licensing.Toolbox.IsWebRequest ? 1 : 2;

				return this.webRequestState == 1;
			}
		}

		/// <summary>
		/// Gets a value indicating if the licensed instance is a web service.
		/// </summary>
		public bool IsWebServiceRequest
		{
			get
			{
				// Not cached, unlike the other request checks; true only when the licensed
				// instance derives from WebService.
				return this.instance is System.Web.Services.WebService;
			}
		}

		/// <summary>
		/// Gets a value indicating if the current request is a service request.
		/// </summary>
		public bool IsServiceRequest
		{
			get
			{
				if (this.serviceRequestState == 0)
					this.serviceRequestState = CodeSmith.Engine.Licensing.Toolbox.IsServiceRequest ? 1 : 2;

				return this.serviceRequestState == 1;
			}
		}

		/// <summary>
		/// Gets a value indicating if the current request is a console request.
		/// </summary>
		public bool IsConsoleRequest
		{
			get
			{
				if (this.consoleRequestState == 0)
					this.consoleRequestState = CodeSmith.Engine.Licensing.Toolbox.IsConsoleRequest ? 1 : 2;

				return this.consoleRequestState == 1;
			}
		}

		/// <summary>
		/// Gets a value indicating if form is supported in the current context.
		/// </summary>
		public bool CanShowWindowsForm
		{
			// Forms are allowed only outside services and web requests and when the settings do
			// not forbid them.
			get { return !this.IsServiceRequest && !this.IsWebRequest && !this.RequestInfo.DontShowForms; }
		}

		/// <summary>
		/// Gets a table of user defined items.
		/// </summary>
		public Hashtable Items
		{
			get { return this.items; }
		}

		/// <summary>
		/// Gets or sets a value indicating if the <see cref="SuperForm"/> should display the Help button and related controls.
		/// </summary>
		internal bool ShowHelpButton
		{
			get { return this.showHelpButton; }
			set { this.showHelpButton = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating if the user can skip submitting this failure report.
		/// </summary>
		public bool CanSkipFailureReport
		{
			get { return this.canSkipFailureReport; }
			set { this.canSkipFailureReport = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating if a form has been shown in this context.
		/// </summary>
		public bool HasFormBeenShown
		{
			get { return this.hasShownFailureForm; }
			// The setter ORs the value in, so once true the flag cannot be set back to false.
			set { this.hasShownFailureForm |= value; }
		}

		/// <summary>
		/// Gets or sets a value indicating if the local administrator has been prompted.
		/// </summary>
		public bool HasAdminBeenPrompted
		{
			get { return this.hasPromptedLocalAdmin; }
			// Same one-way rule as HasFormBeenShown.
			set { this.hasPromptedLocalAdmin |= value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to stop looking for more licenses if one finds validates
		/// </summary>
		public bool StopLooking
		{
			get { return this.shouldStopLooking; }
			set { this.shouldStopLooking = value; }
		}

		/// <summary>
		/// Gets the instance of the object being licensed, which may be a <see cref="Type"/> or an object instance.
		/// </summary>
		public object Instance
		{
			get { return this.instance; }
		}

		/// <summary>
		/// Gets the type being licensed.
		/// </summary>
		public Type LicensedType
		{
			get { return this.licensedType; }
		}

		/// <summary>
		/// Gets the <see cref="RequestInfo"/> for the context.
		/// </summary>
		public LicenseSettings RequestInfo
		{
			get
			{
				// With no settings supplied, a default LicenseSettings is created and locked, and
				// every later read returns that same object.
				if (this.requestInfo == null)
				{
					this.requestInfo = new LicenseSettings();
					this.requestInfo.LockSettings();
				}

				return this.requestInfo;
			}
		}

		/// <summary>
		/// Gets the <see cref="SupportInfo"/> for the context.
		/// </summary>
		public SupportDetails SupportInfo
		{
			get
			{
				if (this.supportInfo == null)
				{
					// Support details from the settings win and any gaps are filled from the
					// SupportInfoAttribute of the licensed type; with none in the settings, the
					// attribute's details are used and stored back into the settings. The result
					// is computed once and cached.
					this.supportInfo = RequestInfo.SupportInfo;
					if (this.supportInfo == null)
					{
						this.supportInfo = SupportInfoAttribute.ForType(this.licensedType);
						RequestInfo.SupportInfo = supportInfo;
					}
					else
					{
						SupportDetails designtimeSupportInfo = SupportInfoAttribute.ForType(this.licensedType);
						this.supportInfo.FillMissingFrom(designtimeSupportInfo);
					}
				}

				return this.supportInfo;
			}
		}

		internal string AssemblyName
		{
			get
			{
				// Cached after the first read; stays null while there is no licensed type.
				if (this.assemblyName == null && this.licensedType != null)
					this.assemblyName = this.licensedType.Assembly.GetName().Name;

				return this.assemblyName;
			}
		}

		/// <summary>
		/// Gets the <see cref="CodeSmith.Engine.Licensing.ValidationRecordCollection"/>.
		/// </summary>
		public CodeSmith.Engine.Licensing.ValidationRecordCollection ValidationRecords
		{
			get { return this.validationRecords; }
		}

		/// <summary>
		/// Gets the latest <see cref="CodeSmith.Engine.Licensing.ValidationRecord"/>.
		/// </summary>
		public CodeSmith.Engine.Licensing.ValidationRecord LatestValidationRecord
		{
			get { return this.latestRecord; }
		}

		/// <summary>
		/// Gets the license being validated.
		/// </summary>
		public CodeSmith.Engine.Licensing.SecureLicense ValidatingLicense
		{
			get { return this.validatingLicense; }
		}

		/// <summary>
		/// Gets the license that the current form resource is being shown for.
		/// </summary>
		public CodeSmith.Engine.Licensing.SecureLicense FormResourceLicense
		{
			// The license under validation takes precedence; formLicense is used only while
			// nothing is being validated.
			get { return this.validatingLicense ?? this.formLicense; }
		}

		/// <summary>
		/// Gets a flag indicating if one or more limits are performing a delayed validation.
		/// </summary>
		public bool IsDelayValidating
		{
			get
			{
				return this.delayedWorkers != null && this.delayedWorkers.Count > 0;
			}
		}

		/// <summary>
		/// Gets a flag indicating if a delayed validation has failed.
		/// </summary>
		public bool HasDelayFailed
		{
			get { return this.hasDelayFailed; }
		}

		internal bool HasOutstandingAsyncRequests
		{
			get { return this.outstandingRequests != null && this.outstandingRequests.Count > 0; }
		}

		internal bool IsReportingFailure
		{
			get { return this.failureReportThread != null && this.failureReportThread.IsAlive; }
		}

		/// <summary>
		/// Gets or sets a flag determining if the current validation should be stopped.
		/// </summary>
		public bool ShouldStopDelayed
		{
			get { return this.shouldStopDelaying; }
			// One-way: once true, assigning false has no effect.
			set { if (!this.shouldStopDelaying) this.shouldStopDelaying = value; }
		}

		/// <summary>
		/// Gets or sets the retry count for service requests.
		/// </summary>
		public int Retry
		{
			get { return this.retry; }
			set { this.retry = value; }
		}

		/// <summary>
		/// Gets the <see cref="LicenseSession"/> relating to the current thread.
		/// </summary>
		public static LicenseSession ResolveContext
		{
			get { return resolveContext; }
			// The field is per thread, yet writes still take the provider's CacheLock.
			set { lock (SecureLicenseProvider.CacheLock) resolveContext = value; }
		}

		/// <summary>
		/// Gets the current date and time.
		/// </summary>
		public DateTime CurrentDateAndTime
		{
			get
			{
				// A TestDate left at DateTime.MinValue means real UTC time. A test date may only
				// move the clock forward: an earlier one throws, so a test date one day ahead is
				// returned as is while one a day behind fails.
				DateTime dateTime = this.RequestInfo.TestDate;
				if (DateTime.MinValue == dateTime)
					return DateTime.UtcNow;

				if (dateTime < DateTime.UtcNow)
					throw new SecureLicenseException("E_TestDateEarlierThanSystem");

				return dateTime;
			}
		}

		/// <summary>
		/// Gets a value indicating if the SuperForm is currently visible
		/// </summary>
		public bool IsSuperFormVisible
		{
			get { return this.superForm != null && !this.superForm.IsDisposed; }
		}

		/// <summary>
		/// Gets the <see cref="System.Diagnostics.StackTrace"/> from which the current context was created.
		/// </summary>
		public System.Diagnostics.StackTrace StackTrace
		{
			get { return this.stackTrace; }
		}

		/// <summary>
		/// Gets the instance of the static context.
		/// </summary>
		internal static LicenseSession Current
		{
			get { return activeSession; }
		}
		#endregion

		#region LicenseContext overrides

		/// <summary>
		/// Gets the license key associated with the specified type and resource assembly.
		/// </summary>
		public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly)
		{
			return this.originalContext.GetSavedLicenseKey(type, resourceAssembly);
		}

		/// <summary>
		/// Saves a license key associated with the specified type in storage.
		/// </summary>
		public override void SetSavedLicenseKey(Type type, string key)
		{
			this.originalContext.SetSavedLicenseKey(type, key);
		}

		/// <summary>
		/// Gets the requested service, if it is available.
		/// </summary>
		public override object GetService(Type type)
		{
			return this.originalContext.GetService(type);
		}

		#endregion

		internal void Close()
		{
			// Disposal is deferred while delayed workers, a failure report thread or async
			// requests may still use this session; then only the form is closed, and
			// SendFailureReport or the last delayed worker disposes the session later.
			if (!this.IsDelayValidating && !this.IsReportingFailure && !this.HasOutstandingAsyncRequests)
			{
				this.Dispose();
				return;
			}

			this.DisposeSuperForm();
		}

		/// <summary>
		/// Creates a new <see cref="LicenseSession"/> instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static LicenseSession CreateFromLicense(CodeSmith.Engine.Licensing.SecureLicense license, LicenseSession template)
		{
			// Sessions made from a license show the Help button on the form.
			LicenseSession context = new LicenseSession(license, template);
			context.ShowHelpButton = true;
			return context;
		}

		/// <summary>
		/// Creates a new <see cref="LicenseSession"/> instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static LicenseSession CreateFromLicense(CodeSmith.Engine.Licensing.SecureLicense license)
		{
			return CreateFromLicense(license, null);
		}

		/// <summary>
		/// Creates a new <see cref="LicenseSession"/> instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static LicenseSession CreateForObject(object instance)
		{
			return CreateForObject(instance, null);
		}

		/// <summary>
		/// Creates a new <see cref="LicenseSession"/> instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static LicenseSession CreateForObject(object instance, string licenseKey)
		{
			ArgumentGuard.smethod_1(instance, "instance");

			Type licensedType;
			// A Type argument is licensed as that type with no instance; any other object is the
			// instance and its runtime type is licensed.
			if (instance is Type)
				licensedType = (Type)instance;
			else
				licensedType = instance.GetType();

			// Sessions made here always run in developer mode with its warning suppressed.
			LicenseSettings requestInfo = new LicenseSettings() { DeveloperMode = true, DontShowDeveloperModeWarning = true, LicenseKey = licenseKey };

			// StackTrace(1, false) skips this method's frame so the recorded trace starts at the
			// caller.
			return new LicenseSession(System.ComponentModel.LicenseManager.CurrentContext, licensedType, instance is Type ? null : instance, requestInfo, new System.Diagnostics.StackTrace(1, false));
		}

		#region Methods
		/// <summary>
		/// Gets the <see cref="Page"/> of the licensed control or page instance.
		/// </summary>
		/// <returns>The <see cref="Page"/> for the licensed instance.</returns>
		public Page GetPage()
		{
			// Only a non-null cached page short-circuits, so a lookup that found nothing is
			// retried on the next call.
			if (this.page != null)
				return this.page;

			if (CodeSmith.Engine.Licensing.Toolbox.IisIsAvailable == false)
				return null;

			HttpContext currentContext = null;
			Page page = null;

			try
			{
				// Lookup order: the instance itself as a Page, the Page of the instance control,
				// then the handler of the current HttpContext.
				if (this.instance is System.Web.UI.Control)
				{
					page = this.instance as Page;
					if (page != null)
						return page;

					page = ((System.Web.UI.Control)this.instance).Page;
					if (page != null)
						return page;
				}
				currentContext = HttpContext.Current;
				if (currentContext != null)
					page = currentContext.Handler as Page;

				return page;
			}
			finally
			{
				// Runs on every return path, so whichever page was found, or null, is cached.
				this.page = page;
			}
		}

		/// <summary>
		/// Inserts HTML at on the licensed form or control instance.
		/// </summary>
		/// <param name="html">The HTML to insert.</param>
		/// <param name="htmlId">The ID of the inserted html.</param>
		/// <param name="control">The <see cref="System.Web.UI.Control"/> that relates to the html.</param>
		/// <param name="htmlLocation">The <see cref="HtmlLocation"/> of the inserted html.</param>
		/// <param name="usePageBuffer">True to replace the whole response with the html.</param>
		/// <returns>A value indicating if the html was inserted.</returns>
		public bool InjectHtml(string html, string htmlId, System.Web.UI.Control control, CodeSmith.Engine.Licensing.HtmlLocation htmlLocation, bool usePageBuffer)
		{
			// Each html id has one injector; calling again with the same id updates that
			// injector's html, target and options in place.
			if (this.htmlInjectors == null)
				this.htmlInjectors = new Hashtable();

			ArgumentGuard.smethod_1(html, "html");
			ArgumentGuard.smethod_1(htmlId, "htmlId");

			// With no control given, the host control of the licensed instance is used.
			if (control == null)
				control = GetHostControl();

			LicenseSession.HtmlInjector registrant = this.htmlInjectors[htmlId] as LicenseSession.HtmlInjector;
			if (registrant == null)
			{
				registrant = new LicenseSession.HtmlInjector();
				this.htmlInjectors[htmlId] = registrant;
			}

			registrant.TargetControl = control;
			registrant.Html = html;
			registrant.HtmlId = htmlId;
			registrant.Location = htmlLocation;
			registrant.Owner = this;
			// The injector captures the license under validation now; OnPageReady later writes
			// only while the session's resolved license is still that one.
			registrant.License = validatingLicense;
			registrant.EndsResponse = usePageBuffer;

			Page page = control as Page;
			if (page == null)
				page = GetPage();

			// Without a page the HTML cannot be placed, so a Low record is reported and false
			// returned.
			if (page == null)
			{
				ReportError("E_CouldNotGetPage", this, (Exception)null, ErrorSeverity.Low);
				return false;
			}

			registrant.TargetPage = page;
			// Init and Load both run OnPageReady, which writes once; PreRender writes the raw HTML
			// to the response if nothing was written earlier. Each call adds these handlers again.
			page.Init += new EventHandler(registrant.OnPageReady);
			page.Load += new EventHandler(registrant.OnPageReady);
			page.PreRender += new EventHandler(registrant.WriteHtmlResponse);

			return true;
		}

		/// <summary>
		/// Gets the <see cref="System.Web.UI.Control"/> related to the licensed instance, which may be a <see cref="Page"/> or web service.
		/// </summary>
		/// <returns>The <see cref="System.Web.UI.Control"/> related to the license instance, or null if not applicable.</returns>
		public System.Web.UI.Control GetHostControl()
		{
			// A non-control instance, such as a web service, maps to the current page when one
			// exists; otherwise the result is null.
			System.Web.UI.Control control = this.instance as System.Web.UI.Control;
			if (control == null)
			{
				Page page = this.GetPage();
				if (page != null)
					return page;
			}
			return control;
		}

		/// <summary>
		/// Gets the <see cref="System.Web.HttpContext"/> for the current HTTP request, or null if not applicable.
		/// </summary>
		public HttpContext GetHttpContext()
		{
			// Only a non-null cached context short-circuits; the finally block caches the result
			// of every lookup.
			if (this.httpContext != null)
				return this.httpContext;

			if (CodeSmith.Engine.Licensing.Toolbox.IisIsAvailable == false)
				return null;

			HttpContext httpContext = null;
			try
			{
				if (this.instance is System.Web.UI.Control)
				{
					Page page = this.instance as Page;
					// Two passes: the first tries the instance as a Page, the second its
					// containing Page, reading the non-public Page.Context by reflection;
					// reflection errors are ignored and the next source is tried.
					for (int index = 0; index < 2; index++)
					{
						if (page != null)
						{
							try
							{
								httpContext = typeof(Page).GetProperty("Context", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty).GetValue(page, null) as HttpContext;
							}
							catch
							{
							}
							if (httpContext != null)
								return httpContext;
						}
						page = ((System.Web.UI.Control)this.instance).Page;
					}
				}
				else if (this.instance is System.Web.Services.WebService)
				{
					// Web services expose Context publicly; a failure here falls through to
					// HttpContext.Current.
					try { httpContext = typeof(System.Web.Services.WebService).GetProperty("Context", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty).GetValue(this.instance, null) as HttpContext; }
					catch { }
					if (httpContext != null)
						return httpContext;
				}
				httpContext = HttpContext.Current;

				return httpContext;
			}
			finally
			{
				this.httpContext = httpContext;
			}
		}

		internal void AttachLicense(CodeSmith.Engine.Licensing.SecureLicense license)
		{
			// Contains keeps each object in the list once, so Dispose handles it only once.
			if (!this.attachedObjects.Contains(license))
				this.attachedObjects.Add(license);
		}

		internal void AttachLicenseFile(CodeSmith.Engine.Licensing.LicenseFile licenseFile)
		{
			if (!this.attachedObjects.Contains(licenseFile))
				this.attachedObjects.Add(licenseFile);
		}

		internal void SetActiveLicense(CodeSmith.Engine.Licensing.SecureLicense license)
		{
			// A template license, or a false result from ArgumentGuard.smethod_11, clears both the
			// resolved and the validating license.
			if (ArgumentGuard.smethod_11())
			{
				if (license == null || !license.IsTemplate)
				{
					this.resolvedLicense = license;
					this.SetValidatingLicense(license);
					return;
				}
			}

			this.resolvedLicense = null;
			this.validatingLicense = null;
		}

		internal void SetValidatingLicense(CodeSmith.Engine.Licensing.SecureLicense license)
		{
			if (ArgumentGuard.smethod_11())
			{
				// Switching licenses drops the server-supplied file state and the parent record,
				// so records reported next are grouped under a new parent for this license. The
				// license is marked as checked, decrypted and frozen through IFreezable.imethod_0,
				// and the first license seen fixes the form theme.
				if (license == null || !license.IsTemplate)
				{
					this.activeLicenseFile = null;
					this.fileLicense = null;
					this.parentRecord = null;
					this.validatingLicense = license;

					if (license != null)
					{
						this.checkedLicenses.Add(license);
						this.DecryptLicenses(license);
						((IFreezable)license).imethod_0();

						if (this.theme == null)
							this.theme = license.LicenseFile.SuperFormTheme;
					}

					return;
				}
			}

			this.validatingLicense = null;
		}
		#endregion

		internal bool DetectNativeHooks()
		{
			// Handles are resolved once; if kernel32 is not found nothing is cached, false is
			// returned and the next call tries again.
			if (this.nativeAddresses[0] == IntPtr.Zero)
			{
				this.nativeAddresses[0] = MouseMessageFilter.GetModuleHandle("kernel32");
				this.nativeAddresses[1] = MouseMessageFilter.GetModuleHandle("ntdll");
				if (this.nativeAddresses[0] == IntPtr.Zero)
					return false;

				IntPtr intPtr = this.nativeAddresses[0];
				this.nativeAddresses[2] = MouseMessageFilter.GetProcAddress(intPtr, "CreateFileW");
				this.nativeAddresses[3] = MouseMessageFilter.GetProcAddress(intPtr, "IsDebuggerAttached");
			}
			// Reads the first byte at each resolved address from slot 2 on; addresses that did not
			// resolve stay zero and are skipped. Any first byte equal to 0xcc makes the method
			// return false.
			for (int index = 2; index < this.nativeAddresses.Length; index++)
			{
				if (this.nativeAddresses[index] != IntPtr.Zero)
				{
					byte num = Marshal.ReadByte(this.nativeAddresses[index]);
					if (num == 0xcc)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Creates a new instance of the custom form for the specified panel id.
		/// </summary>
		/// <param name="limit">The limit to create the form for.</param>
		/// <param name="pageId">The id of the page to create.</param>
		/// <returns>The new form instance.</returns>
		public object CreateFormInstance(ILicenseHolder limit, string pageId)
		{
			// Limits implementing ICustomFormHost look up a form per page id; other limits have a
			// single CustomForm. A missing name or a type that does not resolve gives null.
			ICustomFormHost potentialLimit = limit as ICustomFormHost;
			string text = null;
			if (potentialLimit == null)
				text = limit.CustomForm;
			else
				text = potentialLimit.CustomForms[pageId];

			if (text == null)
				return null;

			Type type = AssemblyHelper.ResolveType(text, true);
			if (type == null)
				return null;
			// Factory types are built with no arguments; any other type receives the limit as its
			// only constructor argument, or null when the holder is not a Limit.
			if (typeof(IFormPanelFactory).IsAssignableFrom(type))
				return Activator.CreateInstance(type, null);
			return Activator.CreateInstance(type, new object[] { limit as Limit });
		}

		/// <summary>
		/// Shows the SuperForm for the specified panel id.
		/// </summary>
		/// <param name="limit">The limit to display the form for.</param>
		/// <param name="pageId">The id of the page to show.</param>
		/// <param name="handler">The delegate to handle the results.</param>
		/// <param name="pending">The value passed to the active panel.</param>
		public void LaunchForm(ILicenseHolder limit, string pageId, PanelCallback handler, bool pending)
		{
			LicenseSession.FormDialogRunner sfCls = new LicenseSession.FormDialogRunner();

			// When forms are not allowed the handler still receives ShowFormsNotAllowed, so
			// callers waiting on it get an answer.
			if (!this.CanShowWindowsForm)
			{
				if (handler != null)
					handler(DialogOutcome.ShowFormsNotAllowed);
				return;
			}

			if (pageId == null)
				pageId = "DEFAULT";

			DialogOutcome result = DialogOutcome.ShowFormsNotAllowed;
			SuperFormPanel panel = null;
			IFormPanelFactory page = null;

			Limit newLimit = limit as Limit;

			// Runs vmethod_2 with this session on the limit and on every nested limit before any
			// form is built.
			InitializeLimits(newLimit);

			ICustomFormHost fileLimit = newLimit as ICustomFormHost;
			if (fileLimit != null)
			{
				object obj1 = CreateFormInstance(fileLimit, pageId);
				panel = obj1 as SuperFormPanel;
				if (panel == null)
					page = obj1 as IFormPanelFactory;
			}

			// Panel sources in order: the per-page custom form, the single CustomForm for the
			// DEFAULT page, then the panel the limit builds itself for the page id.
			if (panel == null && page == null)
			{
				if (limit.CustomForm != null && pageId == "DEFAULT")
				{
					Type type = AssemblyHelper.ResolveType(limit.CustomForm, true);
					if (typeof(SuperFormPanel).IsAssignableFrom(type))
						panel = Activator.CreateInstance(type) as SuperFormPanel;
					else
						page = Activator.CreateInstance(type) as IFormPanelFactory;
				}
				else
				{
					panel = limit.imethod_0(pageId, this.superForm.Context);
				}
			}

			if (panel == null)
			{
				// A factory shows its own UI: its result goes to the handler directly and no
				// SuperForm is shown. With neither a panel nor a factory the page id is rejected.
				if (page != null)
				{
					this.formLicense = newLimit.License;
					result = page.imethod_0(this.superForm.Context, newLimit, pageId);
					if (handler != null)
						handler(result);
					return;
				}
				throw new SecureLicenseException("E_InvalidPageId", newLimit.Name, pageId);
			}

			sfCls.Form = GetForm();
			// The handler is wrapped so FormShown is updated before the caller's callback runs.
			this.ShowFormPanel(panel, pending, new PanelCallback(new LicenseSession.FormResultHandler(limit, handler).OnFormClosed));

			// If the form is already open the new panel was swapped into it and this returns at
			// once; otherwise the form is shown modally, on the owner control's thread when called
			// from another thread.
			if (!sfCls.Form.Visible)
			{
				if (this.ownerControl != null && this.ownerControl.InvokeRequired)
				{
					this.ownerControl.Invoke(new MethodInvoker(sfCls.RunDialog));
				}
				else
				{
					sfCls.Form.ShowDialog();
				}
			}
		}

		private void InitializeLimits(Limit limit)
		{
			limit.vmethod_2(this);
			foreach (Limit child in limit.Limits)
			{
				this.InitializeLimits(child);
			}
		}

		internal void ShowFormPanel(SuperFormPanel panel, bool pending, PanelCallback callback)
		{
			SuperForm form = this.GetForm();

			// Keeps FormResourceLicense pointing at the panel's own license when nothing is being
			// validated.
			if (panel.Limit != null)
				this.formLicense = panel.Limit.License;

			lock (this)
			{
				if (this.ValidatingLicense != null)
				{
					form.Theme = this.FormResourceLicense.LicenseFile.SuperFormTheme;
					this.theme = form.Theme;
				}

				// The callback and pending flag are set on the panel that is active before the
				// swap.
				if (form.ActivePanel != null)
				{
					form.ActivePanel.delegate21_0 = callback;
					form.ActivePanel.PendingFlag = pending;
				}
				form.SwapPanel(panel, true);
			}
		}

		/// <summary>
		/// Shows the display form for a licensable object.
		/// </summary>
		public DialogOutcome ShowForm(ILicenseHolder formLimit, string pageId)
		{
			if (formLimit == null)
				throw new ArgumentNullException("formLimit");

			if (!CanShowWindowsForm)
				return DialogOutcome.ShowFormsNotAllowed;

			DialogOutcome result = DialogOutcome.ShowFormsNotAllowed;
			Limit limit = formLimit as Limit;
			try
			{
				LicenseSession.FormResultCapture callback = new LicenseSession.FormResultCapture();
				SuperForm form = this.GetForm();
				// The form's visibility before launch decides how the result arrives: an open form
				// returns at once from LaunchForm, so this waits on the panel, while a form that
				// was closed ran modally inside LaunchForm, so its FormResult is ready. A result
				// delivered through the callback overrides both.
				bool wasVisible = form.Visible;

				callback.Result = DialogOutcome.None;
				this.LaunchForm(formLimit, pageId, new PanelCallback(callback.CaptureResult), false);
				if (wasVisible)
					result = form.WaitForPanelResult();
				else
					result = form.FormResult;

				if (callback.Result != DialogOutcome.None)
					result = callback.Result;

				return result;
			}
			finally
			{
				// Runs even when an exception escapes: FormShown is set for Continue2 or when the
				// license treats a shown form as a hard failure, and canceled, closed or
				// disallowed outcomes add a record; since result starts as ShowFormsNotAllowed, an
				// exception also adds E_FormClosed.
				if (result == DialogOutcome.Continue2 || limit.License.HardFailureIfFormShown)
					formLimit.FormShown = true;
				switch (result)
				{
					case DialogOutcome.UserCanceled:
						this.ReportError("E_AbortedByUser", limit, pageId);
						break;
					case DialogOutcome.ShowFormsNotAllowed:
					case DialogOutcome.FormsClosed:
						this.ReportError("E_FormClosed", limit, pageId);
						break;
				}
			}
		}

		[Obsolete("Use ShowForm instead.", true)]
		public DialogOutcome ShowFormLegacy(ILicenseHolder formLimit, string pageId)
		{
			return this.ShowForm(formLimit, pageId);
		}

		private SuperForm GetForm()
		{
			lock (this)
			{
				// Creates the form on first use and again after it has been disposed, under the
				// session lock so two threads do not build two forms.
				if (superForm == null)
				{
					CreateForm();
					return superForm;
				}

				if (superForm.IsDisposed)
				{
					CreateForm();
					return superForm;
				}

				return superForm;
			}
		}

		private void CreateForm()
		{
			// The form is created on the owner control's thread so its handle belongs to that
			// thread; calls from other threads re-enter this method through Invoke.
			if (this.ownerControl != null && this.ownerControl.InvokeRequired)
				this.ownerControl.Invoke(new MethodInvoker(CreateForm));
			else
			{
				superForm = new SuperForm(this);
				superForm.CreateControl();
			}
		}

		/// <summary>
		/// Shows the <see cref="ErrorReportPanel"/> populated with the specified parameters.
		/// </summary>
		/// <param name="html">The failure report.</param>
		/// <param name="title">The message.</param>
		/// <param name="text">The additional details.</param>
		/// <param name="records">The <see cref="ValidationRecordCollection"/> containing the individual validation records that caused failure.</param>
		public void ShowErrorReport(string html, string title, string text, CodeSmith.Engine.Licensing.ValidationRecordCollection records)
		{
			// Does nothing where forms are not allowed; display errors are reported only in
			// developer mode.
			if (!CanShowWindowsForm)
				return;

			SuperForm form = this.GetForm();
			try
			{
				form.Theme = this.theme;
				form.SwapPanel(new ErrorReportPanel(html, title, text, records), false);
				form.ShowDialog();
			}
			catch (Exception exception)
			{
				if (requestInfo.DeveloperMode)
					ReportError("E_UnexpectedValidate", this, exception, ErrorSeverity.High);
			}
		}

		internal void DisposeSuperForm()
		{
			// Must always lock 'Licensing' then 'this'
			lock (SecureLicenseProvider.CacheLock)
				lock (this)
				{
					// Clearing the field makes the next GetForm build a new form.
					if (this.superForm != null && !this.superForm.IsDisposed)
					{
						this.superForm.Dispose();
						this.superForm = null;
					}
				}
		}

		internal DialogOutcome ShowFormPanelResult(SuperFormPanel panel)
		{
			if (!CanShowWindowsForm)
				return DialogOutcome.ShowFormsNotAllowed;

			SuperForm form = this.GetForm();
			form.Theme = this.theme;
			form.SwapPanel(panel, true);
			// A hidden form is shown modally first; in both cases the call then waits for the
			// panel's result.
			if (!form.Visible)
			{
				form.ShowDialog();
			}
			return form.WaitForPanelResult();
		}

		public DialogResult ShowDialogOnForm(Form form)
		{
			if (!CanShowWindowsForm)
				return DialogResult.None;

			lock (this)
			{
				// A visible SuperForm becomes the owner of the child dialog; otherwise the dialog
				// shows on its own. Returns None without showing anything where forms are not
				// allowed.
				if (this.superForm != null && !this.superForm.IsDisposed && this.superForm.Visible)
					return this.superForm.ShowChildDialog(form);

				return form.ShowDialog();
			}
		}

		/// <summary>
		/// Reports a validation error.
		/// </summary>
		public ValidationResult ReportError(string errorCode, object relatedObject, Exception exception, ErrorSeverity severity, params object[] args)
		{
			// Every overload returns ValidationResult.Failure so callers can write return
			// ReportError(...).
			return ReportError(new CodeSmith.Engine.Licensing.ValidationRecord(errorCode, relatedObject, exception, severity, args));
		}

		/// <summary>
		/// Reports a validation error.
		/// </summary>
		public ValidationResult ReportError(string errorCode, object relatedObject, params object[] args)
		{
			return ReportError(errorCode, relatedObject, null, ErrorSeverity.Normal, args);
		}

		/// <summary>
		/// Reports a validation error.
		/// </summary>
		public ValidationResult ReportError(CodeSmith.Engine.Licensing.ValidationRecord record)
		{
			AddLicenseRecord(record);

			// The first record for a license creates the parent record through AddLicenseRecord;
			// from then on records nest under it until SetValidatingLicense clears it.
			if (this.parentRecord == null)
				this.validationRecords.Add(record);
			else
				this.parentRecord.SubRecords.Add(record);

			this.latestRecord = record;

			return ValidationResult.Failure;
		}

		private void AddLicenseRecord(CodeSmith.Engine.Licensing.ValidationRecord record)
		{
			if (this.parentRecord == null)
			{
				// The license is the one being validated, else the record's related object if it
				// is a license, else the license of a related limit; without one, no parent is
				// made and the record stays top level.
				CodeSmith.Engine.Licensing.SecureLicense license = this.validatingLicense == null ? record.RelatedObject as CodeSmith.Engine.Licensing.SecureLicense : this.validatingLicense;
				if (license == null && record.RelatedObject is CodeSmith.Engine.Licensing.Limit)
					license = ((Limit)record.RelatedObject).License;

				if (license != null)
				{
					string source = license.LicenseFile.Location;
					// Embedded licenses are described by the licensed assembly's name instead of a
					// file location.
					if (license.IsEmbedded)
						source = this.licensedType.Assembly.GetName().Name;

					// The parent record uses the cached-validation code with Low severity when
					// bool_4 is set and no delayed validation is running, else the general code
					// with Derived severity.
					if (license.bool_4 && !IsDelayValidating)
						this.parentRecord = new CodeSmith.Engine.Licensing.ValidationRecord("E_CouldNotValidateCached", license, null, ErrorSeverity.Low, license, source);
					else
						this.parentRecord = new CodeSmith.Engine.Licensing.ValidationRecord("E_CouldNotValidate", license, null, ErrorSeverity.Derived, license, source);

					this.validationRecords.Add(this.parentRecord);
				}
			}
		}

		/// <summary>
		/// Reports a validation error.
		/// </summary>
		public static ValidationResult ReportErrorWhenAvailable(string errorCode, object relatedObject, Exception exception, ErrorSeverity severity, bool developerOnly, params object[] args)
		{
			LicenseSession context = SecureLicenseProvider.CurrentContext;

			// Waits up to about one second for a current context, ten reads with a 100 ms sleep
			// after each; with none the error is dropped and Failure is still returned.
			int cnt = 0;
			while (context == null && cnt < 10)
			{
				context = SecureLicenseProvider.CurrentContext;
				System.Threading.Thread.Sleep(100);
				cnt++;
			}

			if (context != null)
			{
				// Developer-only errors are dropped unless the found context is in developer mode.
				if (!developerOnly || context.RequestInfo.DeveloperMode)
					context.ReportError(errorCode, relatedObject, exception, severity, args);
			}

			return ValidationResult.Failure;
		}

		/// <summary>
		/// Reports a validation error.
		/// </summary>
		public static ValidationResult ReportErrorSimple(string errorCode, object relatedObject, bool developerOnly, params object[] args)
		{
			return ReportErrorWhenAvailable(errorCode, relatedObject, null, ErrorSeverity.Normal, developerOnly, args);
		}

		/// <summary>
		/// Reports a validation error.
		/// </summary>
		public static ValidationResult ReportRecord(CodeSmith.Engine.Licensing.ValidationRecord record, bool developerOnly)
		{
			// Unlike ReportErrorWhenAvailable this does not wait; it reads the current context
			// once, under CacheLock.
			lock (SecureLicenseProvider.CacheLock)
			{
				if (SecureLicenseProvider.CurrentContext != null)
				{
					if (!developerOnly || SecureLicenseProvider.CurrentContext.RequestInfo.DeveloperMode)
						SecureLicenseProvider.CurrentContext.ReportError(record);
				}
			}

			return ValidationResult.Failure;
		}

		/// <summary>
		/// Marks the delayed validation as failed.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void MarkDelayFailed()
		{
			hasDelayFailed = true;
		}

		/// <summary>
		/// Submits a failure report to the vendor's failure report address.
		/// </summary>
		internal void StartFailureReport()
		{
			// Nothing is sent without a failure report URL. The new thread is a foreground thread,
			// so the process keeps running until the report has been sent.
			if (this.SupportInfo.FailureReportUrl != null)
			{
				this.failureReportThread = new Thread(new ThreadStart(this.SendFailureReport));
				this.failureReportThread.Start();
			}
		}

		private void SendFailureReport()
		{
			try
			{
				// Builds the report HTML from the resource template and all records, then posts it
				// with reportOnUserRequest set, which stops TryConfigureProxy from offering the
				// proxy dialog.
				string html = Toolbox.smethod_33(ResourceStrings.GetString("M_FailureReport"), validationRecords, this);
				LicenseValuesDictionary dictionary = new LicenseValuesDictionary();

				dictionary["FAILUREREPORT"] = html;
				dictionary["Version"] = "1.0";
				this.SendServerRequest("FAILUREREPORT", this.SupportInfo.FailureReportUrl, null, null, dictionary, true);
			}
			catch { }

			// Send errors are ignored. The session is disposed here only when no delayed
			// validation or async request still needs it and the form is not showing.
			if (!this.IsDelayValidating && !this.HasOutstandingAsyncRequests)
			{
				if (this.superForm == null || !this.superForm.Visible)
					this.Dispose();
			}
		}

		/// <summary>
		/// Gets a flag indicating if the delayed limit has been registered to delay.
		/// </summary>
		/// <param name="delayedLimit">The limit to check if it has been registered to delay.</param>
		/// <returns>A flag indicating if the delayed limit has been registered to delay.</returns>
		public bool IsDelayRegistered(CodeSmith.Engine.Licensing.DelayedLimit delayedLimit)
		{
			if (delayedLimit == null)
				throw new ArgumentNullException("limit");

			if (this.delayedWorkers == null)
				return false;

			// Registration is keyed by LimitId, so two limits with the same id count as one.
			LicenseSession.DelayedValidationWorker registrant = this.delayedWorkers[delayedLimit.LimitId] as LicenseSession.DelayedValidationWorker;

			return registrant != null;
		}

		/// <summary>
		/// Registers a <see cref="DelayedLimit"/> to perform delayed license validation.
		/// </summary>
		/// <param name="delayedLimit">The limit to register to delay.</param>
		internal void RegisterDelay(CodeSmith.Engine.Licensing.DelayedLimit delayedLimit)
		{
			ArgumentGuard.smethod_1(delayedLimit, "limit");

			if (this.delayedWorkers == null)
				this.delayedWorkers = new Hashtable();

			// One worker per limit id; a second registration throws E_DelayAlreadyRegistered. The
			// worker is a background STA thread that does not start until StartDelayedWorkers, and
			// the session is added to the license's list of sessions under CacheLock.
			LicenseSession.DelayedValidationWorker registrant = this.delayedWorkers[delayedLimit.LimitId] as LicenseSession.DelayedValidationWorker;
			if (registrant == null)
			{
				registrant = new LicenseSession.DelayedValidationWorker();
				registrant.Limit = delayedLimit;
				registrant.Session = this;
				registrant.Worker = new Thread(new ThreadStart(registrant.RunDelayedValidation));
				registrant.Worker.IsBackground = true;
				registrant.Worker.SetApartmentState(ApartmentState.STA);

				delayedWorkers.Add(delayedLimit.LimitId, registrant);

				if (delayedLimit.License.arrayList_0 == null)
					delayedLimit.License.arrayList_0 = new ArrayList();

				// Must always lock 'Licensing' then 'this'
				lock (SecureLicenseProvider.CacheLock)
					if (!delayedLimit.License.arrayList_0.Contains(this))
						delayedLimit.License.arrayList_0.Add(this);
			}
			else
			{
				throw new SecureLicenseException("E_DelayAlreadyRegistered");
			}
		}

		/// <summary>
		/// Starts all registered delayed limits.
		/// </summary>
		internal void StartDelayedWorkers()
		{
			// The failure flag is reset even when nothing is registered. Each registered thread is
			// started here, and starting the same Thread twice throws ThreadStateException, so
			// this runs once per set of registrations.
			this.hasDelayFailed = false;

			if (this.delayedWorkers == null)
				return;

			lock (this)
			{
				foreach (LicenseSession.DelayedValidationWorker registrant in this.delayedWorkers.Values)
				{
					registrant.Worker.Start();
				}
			}
		}

		internal void WaitForDelayed(int timeout, CodeSmith.Engine.Licensing.ValidationRecord record, CodeSmith.Engine.Licensing.DelayedLimit delayedLimit)
		{
			if (!ArgumentGuard.smethod_11())
				return;

			ArgumentGuard.smethod_1(record, "record");

			// -1 waits without limit; any other value is in milliseconds.
			if (timeout < -1)
				throw new ArgumentOutOfRangeException("timeout", timeout, "Must be >= -1.");

			if (this.delayedWorkers != null && this.delayedWorkers.Count > 0)
			{
				lock (this)
				{
					// Sets the stop flag first so a running asynchronous server request gives up
					// at its next 100 ms poll.
					this.shouldStopDelaying = true;
				}

				// Every 10 ms it pulses CacheLock, when it can take it without blocking, to wake
				// threads waiting on that lock, and counts the timeout down. Example: a timeout of
				// 10000 allows about 1000 rounds while workers remain.
				while (timeout == -1 || (timeout > 0 && this.delayedWorkers.Count > 0))
				{
					if (System.Threading.Monitor.TryEnter(SecureLicenseProvider.CacheLock))
					{
						try
						{
							Monitor.PulseAll(SecureLicenseProvider.CacheLock);
						}
						finally
						{
							Monitor.Exit(SecureLicenseProvider.CacheLock);
						}
					}
					Thread.Sleep(10);
					if (timeout == -1)
						continue;

					timeout -= 10;
				}
				// Cannot condition the lock with objects that will also lock but in the opposite order
				// or the application will deadlock
				lock (this)
				{
					// Workers still registered after the wait are aborted, except the one for
					// delayedLimit, which is the caller's own thread when called from a worker.
					foreach (LicenseSession.DelayedValidationWorker registrant in this.delayedWorkers.Values)
					{
						if (registrant.Limit != delayedLimit)
							registrant.Worker.Abort();
					}
				}

				lock (this)
					this.delayedWorkers.Clear();
			}
		}

		internal void AddOutstandingRequest(ExtensionRequest request)
		{
			this.outstandingRequests.Add(request);
		}

		internal void RemoveOutstandingRequest(ExtensionRequest request)
		{
			this.outstandingRequests.Remove(request);
		}

		internal bool ContainsCheckedLicense(CodeSmith.Engine.Licensing.SecureLicense license)
		{
			return this.checkedLicenses.Contains(license);
		}

		internal void AddCheckedLicenses(CodeSmith.Engine.Licensing.NoLicenseException exception)
		{
			// Copies every license checked during this session into the exception, then calls
			// imethod_0 on that collection.
			exception.CheckedLicenses.AddRange(this.checkedLicenses);
			exception.CheckedLicenses.imethod_0();
		}

		/// <summary>
		/// Validates the signature of a license.
		/// </summary>
		/// <param name="license">The license to validate.</param>
		/// <returns>A <see cref="SignatureResult"/> indicating the result.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SignatureResult ValidateSignature(CodeSmith.Engine.Licensing.SecureLicense license)
		{
			return VerifySignature(license);
		}

		internal SignatureResult VerifySignature(object licenseObject)
		{
			try
			{
				CodeSmith.Engine.Licensing.SecureLicense license = licenseObject as CodeSmith.Engine.Licensing.SecureLicense;
				if (license != null)
				{
					// The signature text is the Base64 RSA signature followed by the Base64 of
					// licenseGuid; 16 guid bytes encode to 24 characters, which is why 0x18
					// characters are cut off before decoding. A signature that does not end with
					// this session's guid text is rejected without any RSA work.
					if (license.Signature != null && license.Signature.Length > 0)
					{
						Guid guid = new Guid(licenseGuid);
						if (!license.Signature.EndsWith(Convert.ToBase64String(licenseGuid)))
							return SignatureResult.InvalidSignature;

						// The signed data is the license serialized to XML in signature mode by
						// BuildLicenseXml.
						byte[] signedData = this.BuildLicenseXml(license);

						byte[] signature = Convert.FromBase64String(license.Signature.Substring(0, license.Signature.Length - 0x18));

						RSACryptoServiceProvider provider = this.GetProvider(encryptedSignatureKey, true);
						try
						{
							if (!VerifyKeyData(provider, signedData, signature))
								return SignatureResult.Failure;

							return SignatureResult.Success;
						}
						finally
						{
							try { provider.Dispose(); }
							catch (Exception ex)
							{
								if (this.requestInfo != null && this.requestInfo.DeveloperMode)
									ReportError("E_UnexpectedValidate", this, ex, ErrorSeverity.High);
							}
						}
					}
				}
				// A non-license object or an empty signature gives Failure, not InvalidSignature.
				return SignatureResult.Failure;
			}
			catch (Exception exception)
			{
				// Any exception becomes Failure with a High record; developer mode uses the
				// unexpected-error code.
				if (requestInfo.DeveloperMode)
					ReportError("E_UnexpectedValidate", this, exception, ErrorSeverity.High);
				else
					ReportError("E_CannotValidateSignature", this, exception, ErrorSeverity.High);

				return SignatureResult.Failure;
			}
		}

		private RSACryptoServiceProvider GetProvider(byte[] key, bool encrypted)
		{
			try
			{
				// With encrypted set, the key is decrypted with the session key first and that
				// decrypted copy is cleared in finally; with false the caller's array is passed
				// through and left as it is.
				if (encrypted)
				{
					using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
					{
						algorithm.IV = new byte[16];
						algorithm.Key = sessionKey;
						key = algorithm.CreateDecryptor().TransformFinalBlock(key, 0, key.Length);
					}
				}
				return AddressValidator.smethod_20(key, this) as RSACryptoServiceProvider;
			}
			finally
			{
				if (encrypted)
					Array.Clear(key, 0, key.Length);
			}
		}

		private static bool VerifyKeyData(RSACryptoServiceProvider provider2, byte[] signedData, byte[] signature)
		{
			using (SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider())
			{
				// SHA-1 hash of the data; on OS major versions below 5 the hash algorithm is named
				// by a different identifier string instead of "SHA1".
				byte[] rgbHash = provider.ComputeHash(signedData);
				return provider2.VerifyHash(rgbHash, Environment.OSVersion.Version.Major < 5 ? "1.3.14.3.2.26" : "SHA1", signature);
			}
		}

		/// <summary>
		/// Validates a response from a vendor's server.
		/// </summary>
		/// <param name="command">The command used in validation.</param>
		/// <param name="response">The array of bytes to validate.</param>
		public void VerifyServerResponse(string command, byte[] response)
		{
			// The first response byte is a marker checked by the caller and is dropped; the rest
			// must be a signature over the UTF-8 bytes of command, which the caller sets to the
			// per-request nonce.
			byte[] message = new byte[response.Length - 1];
			Buffer.BlockCopy(response, 1, message, 0, message.Length);

			RSACryptoServiceProvider provider = this.GetProvider(encryptedSignatureKey, true);
			try
			{
				if (!VerifyKeyData(provider, Encoding.UTF8.GetBytes(command), message))
					throw new SecureLicenseException("E_InvalidResponseFromServer");
			}
			finally
			{
				try { provider.Dispose(); }
				catch (Exception ex)
				{
					if (this.requestInfo != null && this.requestInfo.DeveloperMode)
						this.ReportError("E_UnexpectedValidate", this, ex, ErrorSeverity.High);
				}
			}
		}

		internal byte[] BuildLicenseXml(object licenseObject)
		{
			CodeSmith.Engine.Licensing.SecureLicense secureLicense = licenseObject as CodeSmith.Engine.Licensing.SecureLicense;
			if (secureLicense == null)
				return null;

			// Licenses must be decrypted before they can be serialized.
			this.DecryptLicenses(licenseObject);

			using (MemoryStream w2 = new MemoryStream(0x400))
			{
				XmlTextWriter writer2 = new XmlTextWriter(w2, new UTF8Encoding(false));
				writer2.WriteStartDocument();
				byte[] privateKeyProfile = null;
				try
				{
					using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
					{
						algorithm.IV = new byte[16];
						algorithm.Key = sessionKey;

						// The decrypted license key is handed to method_26 for serialization and
						// cleared in finally.
						privateKeyProfile = algorithm.CreateDecryptor().TransformFinalBlock(encryptedLicenseKey, 0, encryptedLicenseKey.Length);
					}

					secureLicense.method_26(writer2, SerializationMode.Signature, privateKeyProfile);
				}
				finally
				{
					Array.Clear(privateKeyProfile, 0, privateKeyProfile.Length);
				}

				writer2.Close();
				w2.Flush();

				byte[] array = w2.ToArray();

				return array;
			}
		}

		internal bool DecryptLicenses(object obj)
		{
			// For a file the result is true only if every license in it ends up decrypted; a file
			// with no licenses gives true.
			CodeSmith.Engine.Licensing.LicenseFile licenseFile = obj as CodeSmith.Engine.Licensing.LicenseFile;
			if (licenseFile != null)
			{
				bool flag = true;
				foreach (object licenseObj in licenseFile.Licenses)
				{
					flag &= this.DecryptLicenses(licenseObj);
				}
				return flag;
			}

			CodeSmith.Engine.Licensing.SecureLicense secureLicense = obj as CodeSmith.Engine.Licensing.SecureLicense;
			// Without a session key nothing can be decrypted, so the result is false; the same
			// holds for objects that are neither a file nor a license.
			if (secureLicense != null && sessionKey != null)
			{
				bool flag;
				try
				{
					if (ArgumentGuard.smethod_11())
					{
						if (secureLicense.IsStillEncrypted)
						{
							byte[] data = null;
							try
							{
								using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
								{
									algorithm.IV = new byte[16];
									algorithm.Key = sessionKey;
									data = algorithm.CreateDecryptor().TransformFinalBlock(encryptedLicenseKey, 0, encryptedLicenseKey.Length);
								}
								secureLicense.method_24(data);
							}
							finally
							{
								if (data != null)
									Array.Clear(data, 0, data.Length);
							}
						}
					}
					// True when the license is no longer encrypted, whether it was decrypted now
					// or earlier; exceptions give false and are reported only in developer mode.
					flag = !secureLicense.IsStillEncrypted;

					return flag;
				}
				catch (Exception exception)
				{
					if (requestInfo != null && requestInfo.DeveloperMode)
						ReportError("E_UnexpectedValidate", this, exception, ErrorSeverity.High);
				}
				return false;
			}
			return false;
		}

		internal void DecryptLicenseSecrets(object obj)
		{
			CodeSmith.Engine.Licensing.SecureLicense secureLicense = obj as CodeSmith.Engine.Licensing.SecureLicense;
			if (secureLicense == null)
				return;

			if (ArgumentGuard.smethod_11())
			{
				// Only licenses already decrypted get their secrets decrypted through method_28;
				// DispatchServerRequest does this for every license before saving the file for the
				// server.
				if (secureLicense.IsStillEncrypted == false)
				{
					byte[] buffer = null;
					try
					{
						using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
						{
							algorithm.IV = new byte[16];
							algorithm.Key = sessionKey;
							buffer = algorithm.CreateDecryptor().TransformFinalBlock(encryptedLicenseKey, 0, encryptedLicenseKey.Length);
						}
						secureLicense.method_28(buffer);
					}
					finally
					{
						if (buffer != null)
							Array.Clear(buffer, 0, buffer.Length);
					}
				}
			}
		}

		/// <summary>
		/// Validates a formatted code for the specified serial number and serial number info.
		/// </summary>
		/// <param name="code">The code to decode.</param>
		/// <param name="serialNumber">The serial number the code was encoded with, or null.</param>
		/// <param name="sni">The serial number info describing the code format.</param>
		/// <param name="algorithms">The algorithms to try.</param>
		/// <returns>The decoded data, or null if the code is not valid.</returns>
		private byte[] DecodeCode(string code, string serialNumber, CodeSmith.Engine.Licensing.SerialNumberInfo sni, params CodeSmith.Engine.Licensing.CodeAlgorithm[] algorithms)
		{
			ArgumentGuard.smethod_1(code, "code");
			ArgumentGuard.smethod_1(sni, "sni");

			// The throttle delay runs before any checks, so even codes rejected at once cost the
			// current failureDelay.
			Thread.Sleep(this.failureDelay);
			code = code.Trim();
			if (code.Length < 4)
				return null;

			if (serialNumber != null)
			{
				serialNumber = serialNumber.Trim();
				if (serialNumber.Length == 0)
					serialNumber = null;
				else
					serialNumber = serialNumber.ToUpper();
			}

			StringBuilder builder = new StringBuilder(code);

			// Remove the prefix
			string prefix = sni.Prefix;
			// Hyphens are stripped before the prefix comparison unless the prefix itself contains
			// one; then the prefix is compared with hyphens in place and they are stripped after
			// it is removed. The comparison ignores case.
			if (prefix == null || prefix.IndexOf('-') == -1)
				builder.Replace("-", "");

			if (prefix != null && string.Compare(prefix, 0, builder.ToString(), 0, prefix.Length, true) != 0)
				return null;

			if (prefix != null)
			{
				builder.Remove(0, prefix.Length);
				if (prefix.IndexOf('-') > -1)
					builder.Replace("-", "");
			}

			if (builder.Length < 3)
				return null;

			// Reverse the string
			char[] buffer = builder.ToString().ToCharArray();
			// Reverses the first n characters, where n is the lower-case character code of the
			// last character mod (length - 2). Example: "ABCDEFGH" ends in 'h' = 104, and 104 % 6
			// = 2, giving "BACDEFGH".
			Array.Reverse(buffer, 0, char.ToLower(buffer[buffer.Length - 1]) % (buffer.Length - 2));

			builder.Length = 0;
			builder.Append(buffer);

			// An empty list, or one holding only NotSet, means every algorithm is tried.
			if (algorithms != null && algorithms.Length == 1 && algorithms[0] == CodeSmith.Engine.Licensing.CodeAlgorithm.NotSet || algorithms != null && algorithms.Length == 0)
				algorithms = null;

			CodeSmith.Engine.Licensing.CodeAlgorithm algorithm = CodeSmith.Engine.Licensing.CodeAlgorithm.NotSet;
			string characterScheme = null;

			if (algorithms == null || algorithms.Length == 0)
				algorithms = Enum.GetValues(typeof(CodeSmith.Engine.Licensing.CodeAlgorithm)) as CodeSmith.Engine.Licensing.CodeAlgorithm[];

			// Determine algorithm
			foreach (CodeSmith.Engine.Licensing.CodeAlgorithm algo in algorithms)
			{
				// Each candidate picks its character set: digits for Simple, the serial-number
				// character set otherwise, falling back to a built-in 32-character set when that
				// is null. The first code character must equal the set's character at the
				// algorithm's enum value, and the first match wins.
				switch (algo)
				{
					case CodeSmith.Engine.Licensing.CodeAlgorithm.Simple:
						characterScheme = "0123456789";
						break;
					case CodeSmith.Engine.Licensing.CodeAlgorithm.SerialNumber:
					case CodeSmith.Engine.Licensing.CodeAlgorithm.ActivationCode:
					case CodeSmith.Engine.Licensing.CodeAlgorithm.Basic:
					case CodeSmith.Engine.Licensing.CodeAlgorithm.Advanced:
						characterScheme = sni.CharacterSet;
						break;
					default:
						continue;
				}

				if (characterScheme == null)
					characterScheme = "U9VWT2FG3Q7RS0AC1DEYMNX6P8HJ4KL5";

				if ((characterScheme.Length >= (int)algo) && builder[0] == characterScheme[(int)algo])
				{
					algorithm = algo;
					break;
				}
			}

			// Null only when no candidate had a known algorithm. If none matched, algorithm stays
			// NotSet, the switch below decodes nothing, and the set of the last candidate tried is
			// used for the rest.
			if (characterScheme == null)
				return null;

			// Drops the algorithm character, then takes the last character off as the check
			// character.
			builder.Remove(0, 1);

			if (builder.Length == 0)
				return null;

			char ch2 = builder[builder.Length - 1];
			builder.Length--;

			if (builder.Length == 0)
				return null;

			byte[] value = AddressValidator.smethod_5(builder.ToString(), characterScheme);

			// The check character is picked from the set by AddressValidator.smethod_12 of the
			// bytes mod (set length - 1), so the set's last character is never a check character.
			if (characterScheme[AddressValidator.smethod_12(value) % (characterScheme.Length - 1)] != ch2)
				return null;

			// Every byte after the first is XORed with the first, which is then dropped. Example:
			// {5, 7, 1} becomes {2, 4}.
			byte num3 = value[0];
			for (int i = 1; i < value.Length; i++)
			{
				value[i] ^= num3;
			}

			byte[] dst = new byte[value.Length - 1];
			Array.Copy(value, 1, dst, 0, dst.Length);
			value = dst;

			// The prefix and then the normalized serial number are XORed over the data as
			// repeating keys, so a code only decodes with the same prefix and serial it was made
			// with.
			if (prefix != null)
			{
				byte[] buffer6 = Encoding.UTF8.GetBytes(prefix);
				int num4 = 0;
				for (int j = 0; j < value.Length; j++)
				{
					value[j] ^= buffer6[num4++];
					if (num4 == buffer6.Length)
						num4 = 0;
				}
			}

			if (serialNumber != null)
			{
				byte[] buffer7 = Encoding.UTF8.GetBytes(serialNumber);
				int num6 = 0;
				for (int k = 0; k < value.Length; k++)
				{
					value[k] ^= buffer7[num6++];
					if (num6 == buffer7.Length)
						num6 = 0;
				}
			}

			byte[] buffer8;
			try
			{
				// Exceptions from the algorithm-specific step give null, reported only in
				// developer mode.
				switch (algorithm)
				{
					case CodeSmith.Engine.Licensing.CodeAlgorithm.SerialNumber:
						value = DecodeSerialNumber(value, this);
						break;
					case CodeSmith.Engine.Licensing.CodeAlgorithm.ActivationCode:
						value = DecodeActivationCode(value, this);
						break;
					case CodeSmith.Engine.Licensing.CodeAlgorithm.Simple:
						value = DecodeSimple(value, this);
						break;
					case CodeSmith.Engine.Licensing.CodeAlgorithm.Basic:
						value = DecodeBasic(value, this);
						break;
					case CodeSmith.Engine.Licensing.CodeAlgorithm.Advanced:
						value = DecodeAdvanced(value, this);
						break;
				}
			}
			catch (Exception exception)
			{
				if (requestInfo.DeveloperMode)
				{
					ReportError("E_UnexpectedValidate", this, exception, ErrorSeverity.High);
				}
				return null;
			}

			// The last decoded byte must equal the low byte of smethod_11 over the bytes before
			// it; it is removed from the result.
			byte num8 = (byte)AddressValidator.smethod_11(value, 0, value.Length - 1);
			if (value[value.Length - 1] != num8)
				return null;

			buffer8 = new byte[value.Length - 1];
			Array.Copy(value, 0, buffer8, 0, buffer8.Length);
			return buffer8;
		}

		private bool RecordFailedAttempt()
		{
			// The delay in ms grows by 1 per failure up to 60, then by 100 per failure until it
			// reaches at least 0xffff. Example: the 61st failure in a row moves it from 60 to 160.
			// Always returns false so callers can return it directly.
			if (this.failureDelay == 0)
				this.failureDelay = 1;
			else if (this.failureDelay < 60)
				this.failureDelay++;
			else if (this.failureDelay < 0xffff)
				this.failureDelay += 100;

			this.lastFailure = DateTime.Now;

			return false;
		}

		private bool RecordSuccessfulAttempt()
		{
			// Resets the delay only when the last failure is more than two minutes old; always
			// returns true.
			if ((DateTime.Now - this.lastFailure).TotalMinutes > 2.0)
				this.failureDelay = 0;

			return true;
		}

		public bool TryDecodeSerial(string code, CodeSmith.Engine.Licensing.SerialNumberInfo sni, out int seed, out byte[] data)
		{
			data = null;
			seed = -1;

			if (code == null)
				return false;

			// Serial codes are decoded without a serial number, since they are the serial number.
			byte[] value = this.DecodeCode(code, null, sni, new CodeSmith.Engine.Licensing.CodeAlgorithm[]
			{
				sni.Algorithm
			});
			if (value == null)
				return this.RecordFailedAttempt();

			if (value.Length < 4)
				return this.RecordFailedAttempt();

			// Byte 3 must match smethod_11 over the first three bytes, and it is zeroed before the
			// seed is read, so the seed is the little-endian value of bytes 0 to 2. Bytes after
			// the fourth are returned as data.
			int checkSum = value[3];

			value[3] = 0;
			if (checkSum != (AddressValidator.smethod_11(value, 0, 3) & 255))
				return this.RecordFailedAttempt();

			if (value.Length > 4)
			{
				data = new byte[value.Length - 4];
				Array.Copy(value, 4, data, 0, data.Length);
			}

			seed = BitConverter.ToInt32(value, 0);
			if (seed > 16777215)
				return this.RecordFailedAttempt();

			// The seed must lie in the inclusive range and on the Step grid from MinSeed. Example:
			// MinSeed 1000 and Step 5 accept 1015 and reject 1017.
			if (seed >= sni.MinSeed && seed <= sni.MaxSeed)
			{
				if ((seed - sni.MinSeed) % sni.Step != 0)
					return this.RecordFailedAttempt();

				// A valid serial clears the delay at once, even within two minutes of a failure.
				this.failureDelay = 0;
				return this.RecordSuccessfulAttempt();
			}

			return this.RecordFailedAttempt();
		}

		public bool TryDecodeExtensionCode(string code, IExtendable limit, out int value, out DateTime expirationTime)
		{
			value = 0;
			expirationTime = DateTime.MinValue;

			ArgumentGuard.smethod_1(code, "code");
			ArgumentGuard.smethod_1(limit, "limit");

			Limit target = limit as Limit;
			// Extension codes are tied to the license's serial number through the XOR in
			// DecodeCode.
			byte[] buffer = this.DecodeCode(code, target.License.SerialNumber, target.License.SerialNumberInfo, new CodeSmith.Engine.Licensing.CodeAlgorithm[]
			{
				limit.CodeAlgorithm
			});
			if (buffer == null)
				return this.RecordFailedAttempt();

			// Exactly 12 bytes: an Int32 from AddressValidator.GetHashCode of the limit id, the
			// Int32 value, and an Int32 packed date.
			if (buffer.Length != 12)
				return this.RecordFailedAttempt();

			if (AddressValidator.GetHashCode(target.LimitId) != BitConverter.ToInt32(buffer, 0))
				return this.RecordFailedAttempt();

			value = BitConverter.ToInt32(buffer, 4);
			int integer = BitConverter.ToInt32(buffer, 8);

			// Packed date: year = 2000 + low 10 bits, month = bits 10 to 13, day = bits 14 and up.
			// Example: year offset 25, month 6 and day 15 pack as 25 + 6 × 1024 + 15 × 16384 =
			// 251929.
			DateTime localDate = new DateTime(0x7d0 + (integer & 0x3ff), (integer >> 10) & 15, (integer >> 14));
			// Converting to UTC and adding the difference back keeps the same clock values while
			// marking the result as UTC, so the packed date is read as a UTC date.
			DateTime universalTime = localDate.ToUniversalTime();

			expirationTime = universalTime.AddTicks(localDate.Ticks - universalTime.Ticks);

			return this.RecordSuccessfulAttempt();
		}

		public bool ValidateExtensionCode(string code, IExtendable limit, out int value)
		{
			DateTime dateTime;
			if (!this.TryDecodeExtensionCode(code, limit, out value, out dateTime))
			{
				ReportErrorSimple("E_InvalidExtensionCode", limit, false);
				return false;
			}

			// Expiry is checked against the provider's current context, not necessarily this
			// session, and an expired code also zeroes value. Both errors go to the current
			// context through ReportErrorSimple.
			if (dateTime != DateTime.MinValue && dateTime < SecureLicenseProvider.CurrentContext.CurrentDateAndTime)
			{
				ReportErrorSimple("E_ExpiredExtensionCode", limit, false);
				value = 0;
				return false;
			}

			return true;
		}

		public string EncodeExtensionValue(IExtendable limit)
		{
			// Example: 300 is bytes 2C 01 00 00 on little-endian systems; XOR with 85 (0x55) on
			// bytes 1 to 3 gives 2C 54 55 55 before encoding with the license's character set.
			byte[] bytes = BitConverter.GetBytes(Math.Max(limit.ExtendableValue, limit.imethod_0()));
			bytes[1] = (byte)(bytes[1] ^ 85);
			bytes[2] = (byte)(bytes[2] ^ 85);
			bytes[3] = (byte)(bytes[3] ^ 85);
			return AddressValidator.smethod_2(bytes, limit.License.SerialNumberInfo.CharacterSet);
		}

		public bool IsExtensionOutOfRange(IExtendable limit)
		{
			int minimum;
			int maximum;
			int current;
			limit.imethod_9(this, out minimum, out maximum, out current);

			// The range from imethod_9 is inclusive at both ends.
			return current < minimum || current > maximum;
		}

		public bool TryDecodeActivationCode(string code, CodeSmith.Engine.Licensing.ActivationLimit limit, CodeSmith.Engine.Licensing.ActivationProfile profile, string unlockCode, out DateTime expirationTime)
		{
			expirationTime = DateTime.MinValue;

			ArgumentGuard.smethod_1(code, "code");
			ArgumentGuard.smethod_1(limit, "limit");
			ArgumentGuard.smethod_1(profile, "profile");

			// Tried first bound to the license's serial number, then unbound, so codes made either
			// way are accepted.
			byte[] buffer = this.DecodeCode(code, limit.License.SerialNumber, limit.License.SerialNumberInfo, new CodeSmith.Engine.Licensing.CodeAlgorithm[]
			{
				limit.CodeAlgorithm
			});
			if (buffer == null)
				buffer = this.DecodeCode(code, null, limit.License.SerialNumberInfo, new CodeSmith.Engine.Licensing.CodeAlgorithm[]
				{
					limit.CodeAlgorithm
				});

			if (buffer != null && buffer.Length >= 6)
			{
				code = code.ToUpper();

				int num = profile.ReferenceId;

				// Layout: bytes 0 and 1 hold the low 16 bits of smethod_12 over the unlock text;
				// bytes 2 and 3 repeat them XORed with 255 minus ReferenceId; byte 4 is
				// ReferenceId; bytes 5 to 8 are a packed date as in TryDecodeExtensionCode.
				// Example: ReferenceId 10 gives mask 245 (0xF5), so a byte 0 of 0x12 requires byte
				// 2 to be 0xE7.
				if (buffer[2] != (byte)(buffer[0] ^ (255 - num)))
					return this.RecordFailedAttempt();

				if (buffer[3] != (byte)(buffer[1] ^ (255 - num)))
					return this.RecordFailedAttempt();

				if (buffer[4] != (byte)num)
					return this.RecordFailedAttempt();

				// An explicit unlock code is hashed when given; otherwise the profile's UnlockHash
				// is used.
				if ((ushort)AddressValidator.smethod_12(Encoding.UTF8.GetBytes(unlockCode == null ? profile.UnlockHash : unlockCode)) != BitConverter.ToUInt16(buffer, 0))
					return this.RecordFailedAttempt();

				int integer = BitConverter.ToInt32(buffer, 5);

				DateTime localDate = new DateTime(0x7d0 + (integer & 0x3ff), (integer >> 10) & 15, (integer >> 14));
				DateTime universalTime = localDate.ToUniversalTime();

				expirationTime = universalTime.AddTicks(localDate.Ticks - universalTime.Ticks);

				return this.RecordSuccessfulAttempt();
			}
			return this.RecordFailedAttempt();
		}

		/// <summary>
		/// Generates an on-demand activation code to serialize the current state to the server.
		/// </summary>
		/// <param name="limit">An open ActivationLimit.</param>
		/// <returns>An Serial Number Code that can be typed into a form.</returns>
		public string GenerateActivationCode(CodeSmith.Engine.Licensing.ActivationLimit limit)
		{
			ArgumentGuard.smethod_1(limit, "limit");

			// Plain block: low 2 bytes of smethod_10 of the serial number, low 2 bytes of
			// smethod_10 of the active profile hash (0xFFFF from -1 when there is no profile),
			// then 8 bytes of the session's tick count.
			int num = AddressValidator.smethod_10(limit.License.SerialNumber);
			// Its just a unique number, so let's use ticks to get a large integer.
			long num2 = this.activationTicks;

			if (num2 == 0L)
			{
				// Fixed on the first call, so every code this session generates carries the same
				// ticks.
				this.activationTicks = SecureLicenseProvider.CurrentContext.CurrentDateAndTime.Ticks;
				num2 = this.activationTicks;
			}

			int num3 = -1;
			if (limit.ActiveProfile != null)
				num3 = AddressValidator.smethod_10(limit.ActiveProfile.Hash);

			byte[] buffer = new byte[12];
			Array.Copy(BitConverter.GetBytes(num), 0, buffer, 0, 2);
			Array.Copy(BitConverter.GetBytes(num3), 0, buffer, 2, 2);
			Array.Copy(BitConverter.GetBytes(num2), 0, buffer, 4, 8);

			using (SymmetricAlgorithm algorithm2 = Toolbox.smethod_36(false))
			{
				algorithm2.IV = new byte[16];

				using (SymmetricAlgorithm baseKey = Toolbox.smethod_36(false))
				{
					baseKey.IV = new byte[16];
					baseKey.Key = sessionKey;

					// Encrypted with the activation key, decrypted from its session-encrypted
					// copy, and a zero IV; DecodeActivationCode reverses this.
					algorithm2.Key = baseKey.CreateDecryptor().TransformFinalBlock(encryptedActivationKey, 0, encryptedActivationKey.Length);
				}

				buffer = algorithm2.CreateEncryptor().TransformFinalBlock(buffer, 0, buffer.Length);
			}

			byte[] data = new byte[0x12];
			// Frame: byte 0 is 63, the ciphertext follows, and its first byte is repeated in the
			// last slot.
			data[0] = 63;
			Array.Copy(buffer, 0, data, 1, buffer.Length);
			Array.Copy(buffer, 0, data, 0x11, 1);

			StringBuilder builder = new StringBuilder(AddressValidator.smethod_0(data, limit.License.SerialNumberInfo.CharacterSet, -1, 0, data.Length, true));
			// A hyphen after every 5 characters; index steps by 6 to skip each inserted hyphen.
			// Example: "ABCDEFGHIJKL" becomes "ABCDE-FGHIJ-KL".
			for (int index = 5; index < builder.Length; index += 6)
			{
				builder.Insert(index, '-');
			}
			// A prefix without its own hyphen is joined with one; a null prefix inserts nothing.
			if (limit.License.SerialNumberInfo.Prefix != null && limit.License.SerialNumberInfo.Prefix.IndexOf('-') == -1)
				builder.Insert(0, '-');

			builder.Insert(0, limit.License.SerialNumberInfo.Prefix);
			this.activationCodes[limit] = builder.ToString();

			return builder.ToString();
		}

		public ServerResult SendServerRequest(string command, string address, Limit limit, CodeSmith.Engine.Licensing.SecureLicense license, LicenseValuesDictionary ht, bool reportOnUserRequest)
		{
			ArgumentGuard.smethod_1(command, "command");
			ArgumentGuard.smethod_1(address, "address");

			// Simulated offline mode returns a connection-error result without contacting the
			// server.
			if (this.RequestInfo.SimulateOffline)
			{
				return new CodeSmith.Engine.Licensing.ServerResult(false, new SecureLicenseException("E_SimulateOffline"), null, false)
				{
					ConnectionError = true
				};
			}

			ServerResult result = this.DispatchServerRequest(command, address, limit, license, ht, reportOnUserRequest);
			if (!result.Success)
			{
				// Only ILicenseExtension limits retry: ServerRetries extra attempts one second
				// apart, returning the first success or else the first failure.
				ILicenseExtension serviceLimit = limit as ILicenseExtension;
				if (serviceLimit != null && serviceLimit.ServerRetries > 0)
				{
					for (int i = 0; i < serviceLimit.ServerRetries; i++)
					{
						Thread.Sleep(1000);
						ServerResult result2 = this.DispatchServerRequest(command, address, limit, license, ht, reportOnUserRequest);
						if (result2.Success)
							return result2;
					}
				}
			}

			return result;
		}

		private ServerResult DispatchServerRequest(string command, string address, Limit limit, CodeSmith.Engine.Licensing.SecureLicense license, LicenseValuesDictionary additional, bool reportOnUserRequest)
		{
			Uri uri = CodeSmith.Engine.Licensing.Toolbox.smethod_18(address, this);
			LicenseServerProxy proxy = new LicenseServerProxy();

			if (additional == null)
				additional = new LicenseValuesDictionary();

			// A caller-supplied MachineProfile is kept, and the freshly computed profile is sent
			// as MachineProfile.Absolute instead.
			if (additional["MachineProfile"] == null)
			{
				additional["MachineProfile"] = MachineProfiles.Profile.method_1(false, null);
			}
			else
			{
				additional["MachineProfile.Absolute"] = MachineProfiles.Profile.method_1(false, null);
			}

			additional["LicensedType"] = licensedType.FullName;
			additional["LicensedAssembly"] = licensedType.Assembly.FullName;
			additional["LicensedAssemblyName"] = licensedType.Assembly.GetName().Name;
			additional["LicensedAssemblyVersion"] = licensedType.Assembly.GetName().Version.ToString();

			if (this.RequestInfo.TestDate != DateTime.MinValue)
				additional["LicenseTestDate"] = RequestInfo.TestDate.ToString("u");

			AssemblyFileVersionAttribute fileVersionAttribute = Attribute.GetCustomAttribute(licensedType.Assembly, typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
			if (fileVersionAttribute != null)
				additional["LicensedAssemblyFileVersion"] = fileVersionAttribute.Version;

			additional["IsServiceRequest"] = IsServiceRequest.ToString();
			additional["IsWebRequest"] = IsWebRequest.ToString();

			// Extra properties from the settings are sent with a "Server." prefix on each key.
			IEnumerator enumerator = this.RequestInfo.AdditionalServerProperties.GetEnumerator();
			while (enumerator.MoveNext())
			{
				DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
				additional["Server." + entry.Key] = entry.Value as string;
			}

			proxy.Url = uri.ToString();
			proxy.Proxy = EmbeddedSerials.Proxy;
			proxy.AllowAutoRedirect = true;
			proxy.Timeout = EmbeddedSerials.ServerConnectTimeout;
			ServicePoint sPoint = System.Net.ServicePointManager.FindServicePoint(proxy.Url, proxy.Proxy);
			// Turns off the 100-Continue handshake for this server's service point.
			sPoint.Expect100Continue = false;

			// A new nonce per request; a signed acknowledgement from the server must verify over
			// it.
			Guid nonce = Guid.NewGuid();
			string nonceString = nonce.ToString("N");
			byte[] buffer;

			if (this.RequestInfo.DeveloperMode)
			{
				buffer = AddressValidator.smethod_9(Encoding.UTF8.GetBytes(nonceString));
				additional["DeveloperMode"] = Convert.ToBase64String(buffer);

				// Developer mode lengthens a timeout of exactly 120000 ms (two minutes) to 600000
				// ms (ten minutes); other timeouts stay as they are.
				if (proxy.Timeout == 120000)
					proxy.Timeout = 600000;
			}

			bool success = true;
			bool hasNewLicense = false;
			Exception failureReason = null;
			LicenseFile licenseFile = null;
			CodeSmith.Engine.Licensing.SecureLicense newLicense = null;

			// The license sent is the explicit one, else the limit's license, else the license
			// under validation; an explicit license and limit must match by limit id.
			CodeSmith.Engine.Licensing.SecureLicense license2 = license ?? (limit == null ? this.validatingLicense : limit.License);
			if (license != null && limit != null && license.Limits.method_19(limit.LimitId) != limit)
				throw new SecureLicenseException("E_ReferenceLimitMustBeInReferenceLicense");

			// The loop repeats only when TryConfigureProxy reports that the user set a proxy;
			// every other path leaves after one attempt.
			while (true)
			{
				try
				{
					byte[] bytes = null;
					if (license2 != null)
					{
						// Secrets are decrypted for every license in the file before the file is
						// saved to bytes for the server.
						foreach (CodeSmith.Engine.Licensing.SecureLicense license3 in license2.LicenseFile.Licenses)
						{
							this.DecryptLicenseSecrets(license3);
						}
						using (MemoryStream stream = new MemoryStream())
						{
							license2.LicenseFile.Save(stream);
							bytes = stream.ToArray();
						}
					}

					DelayedLimit delayedLimit = limit as DelayedLimit;
					// Delayed limits send asynchronously and check every 100 ms whether the
					// session was told to stop, returning a plain failure if so.
					if (delayedLimit != null && delayedLimit.DelayValidation && !requestInfo.NoDelayed)
					{
						IAsyncResult result = proxy.BeginDispatch(command, bytes, license2 == null ? null : license2.LicenseId, limit == null ? null : limit.LimitId, license2 == null ? null : license2.KeyName, Thread.CurrentThread.CurrentUICulture.Name, additional.method_9(), nonceString, null, null);
						WaitHandle[] handles = new WaitHandle[] { result.AsyncWaitHandle };
						while (!result.IsCompleted)
						{
							WaitHandle.WaitAny(handles, 100, false);
							if (this.shouldStopDelaying)
								return new ServerResult(false, null, null, false);
						}
						bytes = proxy.EndDispatch(result);
					}
					else
					{
						bytes = proxy.Dispatch(command, bytes, license2 == null ? null : license2.LicenseId, limit == null ? null : limit.LimitId, license2 == null ? null : license2.KeyName, Thread.CurrentThread.CurrentUICulture.ToString(), additional.method_9(), nonceString);
					}

					if (bytes != null && bytes.Length > 0)
					{
						// A first byte of 0xff marks a signed acknowledgement that carries no
						// license file; any other response is a license file, attached so Dispose
						// releases it.
						if (bytes[0] == 0xff)
						{
							this.VerifyServerResponse(nonceString, bytes);
						}
						else
						{
							using (MemoryStream stream2 = new MemoryStream(bytes))
							{
								licenseFile = new CodeSmith.Engine.Licensing.LicenseFile();
								licenseFile.Load(stream2);

								this.AttachLicenseFile(licenseFile);
							}

							// Save location: the original file's location when requested, else a
							// file named by the license id with ".lic" in the original's folder,
							// after stripping the 9-character "isolated:" prefix, else a full path
							// from Toolbox.GetFullPath.
							if (licenseFile.SaveTo == CodeSmith.Engine.Licensing.SaveLocations.OriginalLocation)
								licenseFile._location = license2.LicenseFile.Location;

							if (licenseFile._location == null)
							{
								if (license2.LicenseFile.Location != null)
								{
									string actual = license2.LicenseFile.Location;
									if (actual.StartsWith("isolated:"))
										actual = actual.Substring(9);

									licenseFile._location = Path.Combine(Path.GetDirectoryName(actual), license2.LicenseId + ".lic");
								}
								else
								{
									licenseFile._location = CodeSmith.Engine.Licensing.Toolbox.GetFullPath(license2.LicenseId + ".lic");
								}
							}

							// A file with no licenses counts as an invalid response.
							if ((success = licenseFile.Licenses.Count > 0))
							{
								// The file counts as new when the server flags it, when it is a
								// different file or lacks the current license, or when the license
								// carries a "__MODIFIEDATSERVER" marker for anything other than
								// this limit; keys are matched on their first 16 characters. With
								// no limit, any marker counts as new.
								if (licenseFile.MetaValues["__NEWLICENSE"] == "true")
								{
									hasNewLicense = true;
									licenseFile.MetaValues.Remove("__NEWLICENSE");
								}
								else if (licenseFile.Id == license2.LicenseFile.Id && licenseFile.Licenses[license2.LicenseId] != null)
								{
									newLicense = licenseFile.Licenses[license2.LicenseId];
									bool hasAny = false;
									bool hasCurrent = false;
									string currentKey = limit == null ? "" : "__MODIFIEDATSERVER." + limit.LimitId;
									foreach (DictionaryEntry entry in newLicense.MetaValues)
									{
										string key = entry.Key as string;
										if (key != null && string.Compare(key, 0, "__MODIFIEDATSERVER", 0, 16, true) == 0)
										{
											hasAny = true;
											if (string.Compare(currentKey, key, true) != 0)
											{
												hasNewLicense = true;
												break;
											}

											hasCurrent = true;
										}
									}
									hasNewLicense |= hasAny && !hasCurrent;
								}
								else
								{
									hasNewLicense = true;
								}

								if (newLicense != null)
									newLicense.MetaValues.method_6("__MODIFIEDATSERVER");
							}
						}
					}
					else
					{
						success = false;
					}
					if (!success)
						failureReason = new SecureLicenseException("E_InvalidResponseFromServer");

					break;
				}
				catch (ThreadAbortException)
				{
					// The runtime raises ThreadAbortException again at the end of this catch
					// unless the abort is reset, so the steps after the loop do not run for an
					// aborted thread.
					success = false;
					break;
				}
				catch (SoapException exception)
				{
					// A proxy problem the user fixed retries the loop; otherwise the SOAP fault
					// becomes the failure reason, with the original exception attached only in
					// developer mode.
					if (TryConfigureProxy(exception, reportOnUserRequest, proxy))
						continue;

					if (this.RequestInfo.DeveloperMode)
						failureReason = new SecureLicenseException(CodeSmith.Engine.Licensing.ValidationRecord.smethod_0(exception, this), exception);
					else
						failureReason = new SecureLicenseException(CodeSmith.Engine.Licensing.ValidationRecord.smethod_0(exception, this));

					success = false;
				}
				catch (WebException exception2)
				{
					if (TryConfigureProxy(exception2, reportOnUserRequest, proxy))
						continue;

					// Developer mode keeps the full exception text; otherwise only its message is
					// kept.
					if (this.RequestInfo.DeveloperMode)
						failureReason = new SecureLicenseException(exception2.ToString(), exception2, ErrorSeverity.Normal, new object[0]);
					else
						failureReason = new SecureLicenseException(exception2.Message, exception2, ErrorSeverity.Normal, new object[0]);

					success = false;
				}
				catch (Exception exception3)
				{
					if (TryConfigureProxy(exception3, reportOnUserRequest, proxy))
						continue;

					failureReason = exception3;
					success = false;
				}

				break;
			}

			// A changed file is processed with method_21 and applied, which resets checked state
			// and asks the caller to validate again.
			if (hasNewLicense)
			{
				if (licenseFile != null)
					licenseFile.method_21(this, true);

				ApplyLicenseFile(licenseFile, newLicense == null ? null : newLicense.LicenseId);
			}

			// A one-time success message from the server is removed from the license and shown as
			// a client script block on web pages or a message box on the desktop; services show
			// nothing and display errors are ignored.
			if (newLicense != null && newLicense.MetaValues["__SUCCESSMESSAGE"] != null)
			{
				string alert = newLicense.MetaValues["__SUCCESSMESSAGE"];
				newLicense.MetaValues.Remove("__SUCCESSMESSAGE");
				try
				{
					if (IsWebRequest)
					{
						Page currentPage = GetPage();
						if (currentPage != null)
							currentPage.RegisterClientScriptBlock(newLicense.LicenseId + ".Message", alert);
					}
					else if (!IsServiceRequest)
					{
						MessageBoxEx messageBox = new MessageBoxEx((string)null, alert, "#UI_ValidationNoticeTitle", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxFlags.ServiceNotification, null);
						this.ShowDialogOnForm(messageBox);
					}
				}
				catch (Exception) { }
			}

			// A file that brings nothing new is still decrypted so its licenses can be read.
			if (!hasNewLicense && licenseFile != null)
			{
				foreach (CodeSmith.Engine.Licensing.SecureLicense license6 in licenseFile.Licenses)
				{
					this.DecryptLicenses(license6);
				}
			}

			return new ServerResult(success, failureReason, newLicense, hasNewLicense);
		}

		private bool TryConfigureProxy(Exception exception, bool reportOnUserRequest, LicenseServerProxy proxy)
		{
			// The proxy dialog appears only where forms are allowed, for requests not sent from a
			// failure report, and for exceptions smethod_34 accepts. OK re-reads the configured
			// proxy and returns true so the caller retries; errors while showing the dialog are
			// displayed and give false.
			if (!CanShowWindowsForm)
				return false;

			if (!reportOnUserRequest && Toolbox.smethod_34(exception, this))
			{
				try
				{
					using (ProxyForm form = new ProxyForm(new Uri(proxy.Url), "#UI_ProblemContectingToServerProxy"))
					{
						if (ShowDialogOnForm(form) == DialogResult.OK)
						{
							proxy.Proxy = EmbeddedSerials.Proxy;
							return true;
						}
					}
				}
				catch (Exception caught)
				{
					MessageBoxEx.ShowUnownedExceptionPlain(caught);
				}
			}

			return false;
		}

		public ValidationResult ApplyLicenseFile(CodeSmith.Engine.Licensing.LicenseFile licenseFile, string licenseId)
		{
			ArgumentGuard.smethod_1(licenseFile, "license");

			// A Low record notes the change against the license under validation.
			ReportError("E_ModifiedOrUnlocked", this.validatingLicense, null, ErrorSeverity.Low);
			this.DecryptLicenses(licenseFile);

			this.activeLicenseFile = licenseFile;
			if (licenseId != null)
				this.fileLicense = licenseFile.Licenses[licenseId];
			else
				this.fileLicense = null;

			foreach (CodeSmith.Engine.Licensing.SecureLicense license2 in licenseFile.Licenses)
			{
				// Each license in the new file is removed from the checked set so it is checked
				// again; when no license id was given, decrypted licenses also have FormShown
				// cleared on every holder limit.
				this.checkedLicenses.Remove(license2);

				// Only show failure forms on the first validation
				if (this.fileLicense == null && license2.IsStillEncrypted == false)
				{
					foreach (ILicenseHolder limit in license2.Limits.method_15(typeof(ILicenseHolder), true, false))
					{
						limit.FormShown = false;
					}
				}
			}

			this.activeLicenseFile.method_21(this, false);

			// Tells the caller to run validation again against the new file.
			return ValidationResult.RequiresValidation;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ValidationResult ValidateTestLicense(CodeSmith.Engine.Licensing.SecureLicense license)
		{
			if (license == null)
				throw new ArgumentNullException("license");

			// A license without a file is placed in a new LicenseFile before validating.
			if (license.LicenseFile == null)
			{
				new LicenseFile().Licenses.Add(license);
			}
			// A placeholder signature is set when none exists.
			if (license.Signature == null)
				license.Signature = "****TESTING****WILLNOTVALIDATE****";

			this.SetValidatingLicense(license);
			// Makes this the static session so Current returns it during the test.
			LicenseSession.activeSession = this;

			ValidationResult result = license.Validate(this);
			if (result != ValidationResult.Success)
				return result;

			// Limits are validated only after the license itself succeeds.
			return license.Limits.method_9(this);
		}

		public string FindMatchingSerial()
		{
			try
			{
				// Tries every candidate code against every decrypted license that allows serial
				// unlocking and returns the first code that decodes. Each failure raises
				// failureDelay, and DecodeCode sleeps that long before every try, so long
				// candidate lists slow down. Cryptographic errors give null.
				foreach (string key1 in this.GetCandidateCodes())
				{
					int num;
					byte[] buffer;
					foreach (CodeSmith.Engine.Licensing.SecureLicense license in this.ValidatingLicense.LicenseFile.Licenses)
					{
						if (!license.IsStillEncrypted && license.CanUnlockBySerial && this.TryDecodeSerial(key1, license.SerialNumberInfo, out num, out buffer))
							return key1;
					}
				}
				return null;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		public string FindMatchingActivationCode(CodeSmith.Engine.Licensing.ActivationProfile profile, string hash)
		{
			if (profile == null)
				throw new ArgumentNullException("profile");
			// An empty hash is rejected with ArgumentNullException just like a null one; the hash
			// serves as the unlock code for every candidate.
			if (hash != null && hash.Length != 0)
			{
				try
				{
					foreach (string key in this.GetCandidateCodes())
					{
						DateTime dateTime;
						if (this.TryDecodeActivationCode(key, (CodeSmith.Engine.Licensing.ActivationLimit)profile.Limit, profile, hash, out dateTime))
							return key;
					}
					return null;
				}
				catch (CryptographicException)
				{
					return null;
				}
			}
			else
				throw new ArgumentNullException("hash");
		}

		public string FindMatchingExtensionCode(IExtendable limit)
		{
			if (limit == null)
				throw new ArgumentNullException("limit");

			try
			{
				foreach (string key in this.GetCandidateCodes())
				{
					int num;
					// ValidateExtensionCode reports an error for each candidate that fails, so one
					// search may add several records.
					if (this.ValidateExtensionCode(key, limit, out num))
						return key;
				}
				return null;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		private List<string> GetCandidateCodes()
		{
			List<string> list = new List<string>();

			try
			{
				// Candidates exist only when the license under validation has a file with
				// decrypted licenses that define a prefix.
				if (this.ValidatingLicense == null)
					return list;

				List<string> strList = new List<string>();
				foreach (CodeSmith.Engine.Licensing.SecureLicense license in this.ValidatingLicense.LicenseFile.Licenses)
				{
					if (!license.IsStillEncrypted && license.SerialNumberInfo.Prefix != null)
						strList.Add(license.SerialNumberInfo.Prefix);
				}

				if (strList.Count == 0)
					return list;

				// The text from AddressValidator.smethod_18 is split into lines, and each trimmed
				// line is scanned for the first prefix, in license order, that it contains; each
				// line yields at most one candidate.
				string str = AddressValidator.smethod_18("Text") as string;
				if (str != null && str.Length != 0)
				{
					string[] strArray = str.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string text in strArray)
					{
						string item = text.Trim();
						int startIndex;
						foreach (string text2 in strList)
						{
							startIndex = item.IndexOf(text2);
							if (startIndex != -1)
							{
								// The candidate runs from the prefix up to the first space, tab or
								// quote, or to the end of the line. Example: with prefix "PRE",
								// the line Key: "PRE-ABCDE" yields PRE-ABCDE. A line that starts
								// with the prefix and has no terminator is used whole.
								int num5 = item.IndexOfAny(new char[4] { ' ', '\t', '\'', '"' }, startIndex);
								if (num5 != -1)
								{
									item = item.Substring(startIndex, num5 - startIndex);
								}
								else if (startIndex > 0)
								{
									item = item.Substring(startIndex);
								}
								list.Add(item);
								break;
							}
						}
					}
					return list;
				}
				return list;
			}
			catch (ExternalException)
			{
				// An ExternalException while reading the text returns the candidates found so far.
				return list;
			}
		}

		internal void CheckDeveloperRegistry()
		{
			byte[] input = null;
			byte[] buffer3 = null;

			try
			{
				using (new ScopeGuard())
				{
					RegistryKey key;
					string str;

					// The DeveloperMode value is looked for under the current user first, then
					// under the local machine.
					using (key = Registry.CurrentUser.OpenSubKey(@"Software\ELRORA INC\ZaltaVex\v4.0", false))
					{
						if (key == null || key.GetValue("DeveloperMode") == null)
						{
							key = Registry.LocalMachine.OpenSubKey(@"Software\ELRORA INC\ZaltaVex\v4.0", false);
						}
						if (key == null)
							return;

						str = key.GetValue("DeveloperMode") as string;
						if (str == null)
							return;
					}

					// The registry value is decrypted with the license key, itself decrypted from
					// the session store; it must yield exactly 8 bytes, read as UTC ticks.
					using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
					{
						algorithm.IV = new byte[16];
						algorithm.Key = sessionKey;

						input = algorithm.CreateDecryptor().TransformFinalBlock(encryptedLicenseKey, 0, encryptedLicenseKey.Length);
					}
					using (SymmetricAlgorithm algorithm2 = Toolbox.smethod_36(false))
					{
						algorithm2.IV = new byte[16];
						algorithm2.Key = input;

						byte[] bytes = AddressValidator.smethod_5(str, "");
						buffer3 = algorithm2.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length);
					}

					if (buffer3 != null)
					{
						if (buffer3.Length != 8)
							return;

						DateTime time3 = new DateTime(BitConverter.ToInt64(buffer3, 0), DateTimeKind.Utc);

						// Developer mode is enabled only while that time lies in the future; every
						// error is ignored and the decrypted license key is cleared in finally.
						if (time3 > DateTime.UtcNow)
							this.RequestInfo.EnableDeveloperMode();

						return;
					}

					return;
				}
			}
			catch
			{
				return;
			}
			finally
			{
				if (input != null)
					Array.Clear(input, 0, input.Length);
			}
		}

		private byte[] DecodeSimple(byte[] data, LicenseSession session)
		{
			// Reverses the whole array, then the first n bytes, where n is the new last byte mod
			// (length - 2). Example: {6, 2, 3, 4, 5, 9} reverses to {9, 5, 4, 3, 2, 6}; 6 % 4 = 2
			// reverses the first two, giving {5, 9, 4, 3, 2, 6}.
			Array.Reverse(data);
			Array.Reverse(data, 0, data[data.Length - 1] % (data.Length - 2));
			return data;
		}

		private byte[] DecodeBasic(byte[] data, LicenseSession session)
		{
			int index = 0;
			byte[] baseKey;
			using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
			{
				algorithm.IV = new byte[16];
				algorithm.Key = sessionKey;

				baseKey = algorithm.CreateDecryptor().TransformFinalBlock(encryptedLicenseKey, 0, encryptedLicenseKey.Length);
			}
			// One pass XORs each byte with the decrypted license key, cycling through it. Example:
			// with a 32-byte key, bytes 32 to 39 of a 40-byte code reuse key bytes 0 to 7. The key
			// copy is cleared afterwards.
			int num2 = 1;
			for (int i = 0; i < num2; i++)
			{
				for (int j = 0; j < data.Length; j++)
				{
					data[j] = (byte)(data[j] ^ baseKey[index++]);
					if (index == baseKey.Length)
						index = 0;
				}
				if ((baseKey.Length % data.Length) == 0)
					index++;
			}

			Array.Clear(baseKey, 0, baseKey.Length);

			return data;
		}

		private byte[] DecodeAdvanced(byte[] data, LicenseSession session)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
				{
					using (SymmetricAlgorithm algorithm2 = Toolbox.smethod_36(false))
					{
						algorithm2.IV = new byte[16];
						algorithm2.Key = sessionKey;

						// Decrypts the data with the license key and a zero IV through a
						// CryptoStream; errors reach DecodeCode, which returns null.
						algorithm.Key = algorithm2.CreateDecryptor().TransformFinalBlock(encryptedLicenseKey, 0, encryptedLicenseKey.Length);
					}

					algorithm.IV = new byte[16];
					using (CryptoStream cs = new CryptoStream(stream, algorithm.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cs.Write(data, 0, data.Length);
						cs.Flush();
						cs.FlushFinalBlock();
						stream.Flush();
						algorithm.Clear();
						cs.Clear();
					}
					return stream.ToArray();
				}
			}
		}

		private byte[] DecodeSerialNumber(byte[] data, LicenseSession session)
		{
			byte[] buffer;

			using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
			{
				algorithm.IV = new byte[16];
				algorithm.Key = sessionKey;

				// The XOR with the decrypted serial key uses index i mod (key length - 1), so the
				// key's last byte is never used.
				buffer = algorithm.CreateDecryptor().TransformFinalBlock(encryptedSerialKey, 0, encryptedSerialKey.Length);
			}

			for (int i = 0; i < data.Length; i++)
			{
				data[i] = (byte)(data[i] ^ buffer[i % (buffer.Length - 1)]);
			}

			Array.Clear(buffer, 0, buffer.Length);

			// After the XOR, byte 0 and the last byte form a 2-byte key, the second-to-last byte
			// is the starting index (0xff meaning 1), and the bytes between are the payload; an
			// index outside 0 to 2 returns the whole XORed array instead.
			byte[] buffer2 = new byte[2];
			byte[] buffer3 = new byte[data.Length - 3];
			Array.Copy(data, 1, buffer3, 0, buffer3.Length);
			int index = 0;
			buffer2[1] = data[0];
			buffer2[0] = data[data.Length - 1];
			index = data[data.Length - 2];
			if (index == 0xff)
				index = buffer2.Length - 1;
			if ((index < 0) || (index > buffer2.Length))
				return data;

			// Ten passes XOR the payload from its end with the 2-byte key, stepping the key index
			// downward and wrapping; with an even payload length the index shifts one extra step
			// between passes.
			for (int n = 0; n < 10; n++)
			{
				if (index == -1)
					index = buffer2.Length - 1;
				for (int num3 = buffer3.Length - 1; num3 >= 0; num3--)
				{
					buffer3[num3] = (byte)(buffer3[num3] ^ buffer2[index--]);
					if (index == -1)
						index = buffer2.Length - 1;
				}
				if (((data.Length - 3) % buffer2.Length) == 0)
					index--;
			}
			return buffer3;
		}

		private byte[] DecodeActivationCode(byte[] data, LicenseSession session)
		{
			using (SymmetricAlgorithm algorithm = Toolbox.smethod_36(false))
			{
				using (SymmetricAlgorithm algorithm2 = Toolbox.smethod_36(false))
				{
					algorithm2.IV = new byte[16];
					algorithm2.Key = sessionKey;

					// Decrypts with the activation key and a zero IV, reversing the encryption in
					// GenerateActivationCode.
					algorithm.Key = algorithm2.CreateDecryptor().TransformFinalBlock(encryptedActivationKey, 0, encryptedActivationKey.Length);
				}

				algorithm.IV = new byte[16];
				return algorithm.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Holds one HTML insertion for a page; written makes sure the HTML reaches the page at
		/// most once across Init, Load and PreRender.
		/// </summary>
		private sealed class HtmlInjector
		{
			public System.Web.UI.Control TargetControl;
			public CodeSmith.Engine.Licensing.HtmlLocation Location;
			public string Html;
			public string HtmlId;
			public CodeSmith.Engine.Licensing.SecureLicense License;
			public LicenseSession Owner;
			public bool EndsResponse;
			private bool written;
			public Page TargetPage;

			/// <summary>
			/// PreRender fallback that writes the raw HTML into the response if it was not placed
			/// earlier; unlike OnPageReady it does not compare licenses.
			/// </summary>
			public void WriteHtmlResponse(object sender, EventArgs e)
			{
				if (this.written)
					return;

				this.written = true;

				HttpContext context = this.Owner.GetHttpContext();
				context.Response.Write(this.Html);
			}

			public void OnPageReady(object sender, EventArgs e)
			{
				// Writes only while the session's resolved license is still the license captured
				// at InjectHtml time.
				if (this.Owner.resolvedLicense == this.License)
				{
					if (!this.written)
					{
						System.Web.UI.Control control = this.TargetControl;
						CodeSmith.Engine.Licensing.HtmlLocation location = this.Location;
						// Inline placement needs a real parent control; without one the HTML goes
						// to the bottom instead.
						if (location == CodeSmith.Engine.Licensing.HtmlLocation.Inline)
						{
							if (control == null || control is Page || control.Parent == null)
								location = CodeSmith.Engine.Licensing.HtmlLocation.Bottom;
						}

						// Replacing the whole response needs response buffering; without it an
						// error is recorded and NotSupportedException thrown. Response.End ends
						// the request, so the placement below does not run in this case.
						if (this.EndsResponse)
						{
							HttpContext context = this.Owner.GetHttpContext();
							if (!context.Response.Buffer)
							{
								this.Owner.ReportError("E_AspNetNotBuffered", null);
								throw new NotSupportedException();
							}

							context.Response.Clear();
							context.Response.Write("<html><body>");
							context.Response.Write(this.Html);
							context.Response.Write("</body></html>");
							context.Response.End();
						}
						switch (location)
						{
							// Top and Bottom register the HTML as client script under a key built
							// from the html id, so ClientScriptManager ignores a repeat
							// registration with the same id; Inline adds a literal right after the
							// target control.
							case CodeSmith.Engine.Licensing.HtmlLocation.Top:
								TargetPage.ClientScript.RegisterClientScriptBlock(typeof(Page), "XSLB:" + this.HtmlId, this.Html, false);
								break;
							case CodeSmith.Engine.Licensing.HtmlLocation.Bottom:
								TargetPage.ClientScript.RegisterStartupScript(typeof(Page), "XSLB:" + this.HtmlId, this.Html);
								break;
							case CodeSmith.Engine.Licensing.HtmlLocation.Inline:
								if (control != null && !(control is Page) && control.Parent != null)
									control.Parent.Controls.AddAt(control.Parent.Controls.IndexOf(control) + 1, new LiteralControl(this.Html));
								else
									TargetPage.Controls.Add(new LiteralControl(this.Html));
								break;
						}

						this.written = true;
					}
				}
			}
		}

		/// <summary>
		/// Wraps the caller's panel callback so FormShown follows the same rule as in ShowForm
		/// before the caller sees the result.
		/// </summary>
		private class FormResultHandler
		{
			private PanelCallback handler;
			private ILicenseHolder limit;

			public FormResultHandler(ILicenseHolder limit, PanelCallback handler)
			{
				this.limit = limit;
				this.handler = handler;
			}

			public void OnFormClosed(DialogOutcome result)
			{
				if (result == DialogOutcome.Continue2 || ((Limit)this.limit).License.HardFailureIfFormShown)
					this.limit.FormShown = true;

				if (this.handler != null)
					this.handler(result);
			}
		}

		private sealed class DelayedValidationWorker
		{
			public DelayedLimit Limit;
			public Thread Worker;
			public LicenseSession Session;

			/// <summary>
			/// Runs on the worker's own thread: a failed or throwing validation is recorded, and
			/// the finally block removes this worker under the session lock.
			/// </summary>
			public void RunDelayedValidation()
			{
				try
				{
					if (this.Limit.method_24(this.Session) != ValidationResult.Success)
						this.Session.ReportError("E_DelayedFailed", this.Limit);
				}
				catch (Exception exception)
				{
					this.Session.ReportError("E_DelayedFailed", this.Limit, exception, ErrorSeverity.High);
				}
				finally
				{
					bool published = false;
					CodeSmith.Engine.Licensing.SecureLicense secureLicense = this.Limit.License;

					lock (this.Session)
					{
						this.Session.delayedWorkers.Remove(this.Limit.LimitId);
						// The last worker to finish publishes the outcome: with no failure marked
						// through MarkDelayFailed, the license's method_33 runs and the completed
						// event is raised; otherwise the failed event carries the parent record.
						if (this.Session.delayedWorkers.Count == 0)
						{
							// If no limits failed, then continue
							if (!this.Session.hasDelayFailed)
							{
								this.Limit.License.method_33(this.Session, false);
								SecureLicenseProvider.RaiseDelayedValidationComplete(this.Session, new ValidationEventArgs2(this.Session));
							}
							else
							{
								SecureLicenseProvider.RaiseDelayedValidationFailed(this.Session, new ValidationEventArgs2(this.Limit.License, this.Session, this.Session.parentRecord));
								this.Session.WaitForDelayed(10000, this.Session.latestRecord, this.Limit);
							}
							published = true;
						}
					}

					// Once the outcome is published, the session is removed from the license's
					// session list and disposed.
					if (published)
					{
						// Must always lock 'Licensing' then 'this', but they must be in different scopes
						lock (SecureLicenseProvider.CacheLock)
						{
							lock (this.Session)
							{
								secureLicense.arrayList_0.Remove(this.Session);
								this.Session.Dispose();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Lets the form be shown modally through Control.Invoke on the owner control's thread.
		/// </summary>
		private sealed class FormDialogRunner
		{
			public SuperForm Form;

			internal void RunDialog()
			{
				this.Form.ShowDialog();
			}
		}

		/// <summary>
		/// Receives the panel result for ShowForm, which starts it at None to tell whether a result
		/// came through the callback.
		/// </summary>
		private sealed class FormResultCapture
		{
			public DialogOutcome Result;

			internal void CaptureResult(DialogOutcome result)
			{
				this.Result = result;
			}
		}
	}
}
