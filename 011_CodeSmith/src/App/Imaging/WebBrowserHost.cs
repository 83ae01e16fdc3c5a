/*
 * Hosts an ActiveX browser control in a Windows Forms AxHost and drives it only through late-bound
 * reflection calls on the object returned by GetOcx, while re-raising the control's
 * IWebBrowserEvents callbacks as .NET events. It also adds custom URL schemes to the urlmon
 * session. The static constructor calls RegisterProtocol, which registers each handler's scheme
 * with the shared ProtocolClassFactory and stores the handler in protocolRegistry. When such a URL
 * is requested, the factory creates a ProtocolStreamHandler: its Start picks a matching handler
 * from the registry and opens that handler's stream, and its Read calls copy the stream out in
 * chunks of at most 8192 bytes. A navigation requested before the control is attached is saved and
 * replayed once CreateSink connects the event sink.
 */
namespace App.Imaging
{
	[System.Windows.Forms.AxHost.ClsidAttribute("{8856f961-340a-11d0-a96b-00c04fd705a2}")]
	internal sealed partial class WebBrowserHost : System.Windows.Forms.AxHost, IWebBrowserEvents
	{
		public delegate void ProgressChangedHandler(object sender, int progress, int max);
		public delegate void CommandStateChangedHandler(object sender, App.Imaging.WebBrowserHost.NavigationCommand command, bool enabled);
		public delegate void SecureIconChangedHandler(object sender, App.Imaging.WebBrowserHost.SecureLockLevel newState);
		/// <summary>
		/// Returning true from a handler cancels the navigation: BeforeNavigate2 then calls Stop
		/// and sets Cancel.
		/// </summary>
		public delegate bool BeforeNavigateHandler(object sender, string url, string targetFrame, byte[] postData, string headers);
		public delegate void TextChangedHandler(object sender, string text);
		/// <summary>
		/// Passed as the second argument of the late-bound ExecWB call. PrintDocument chooses
		/// between PromptUser and DontPromptUser.
		/// </summary>
		public enum ExecOption
		{
			Default = 0,
			PromptUser = 1,
			DontPromptUser = 2,
			ShowHelp = 3
		}
		/// <summary>
		/// Values are passed unchanged as the first ExecWB argument, so the numbers are what the
		/// control receives and must not be renumbered. Within this class only Print is sent.
		/// </summary>
		public enum OleCommandId
		{
			ShowFindDialog = 46,
			ClearSelection = 18,
			GoOnline = 45,
			Copy = 12,
			Cut = 11,
			ShowMessage = 33,
			PageSetupPreview = 47,
			ShowToolbars = 36,
			SetDownloadState = 32,
			ShowSecurityPage = 57,
			ShowSecurityInfo = 58,
			ShowSecurityAlerts = 52,
			GetZoomRange = 20,
			SetTitle = 24,
			SetPrintTemplate = 34,
			SetPageRange = 35,
			New = 2,
			ShowPreferences = 31,
			ShowFindPage = 37,
			Open = 1,
			HandleErrorsCancel = 55,
			ShowAlerts = 56,
			PageSetup = 8,
			Paste = 13,
			PasteSpecial = 14,
			SetHostTitleHint = 39,
			Print = 6,
			EnableInteraction = 49,
			PrintPreview = 7,
			SetPrintSettings = 50,
			Properties = 10,
			ShowReadyStatus = 38,
			Redo = 16,
			SetProgressPos = 22,
			Save = 3,
			SaveAs = 4,
			SaveCopyAs = 5,
			SelectAll = 17,
			UpdatePageStatus = 29,
			SetCodePage = 51,
			ShowDownloadState = 25,
			StopDownload = 26,
			OnOffline = 27,
			OnOnline = 28,
			ReloadDocument = 42,
			ShowPrintAlerts = 41,
			ShowDocumentProperties = 59,
			ShowFavorites = 43,
			ShowHistory = 44,
			ShowSearchPane = 40,
			Spell = 9,
			SetProgressText = 23,
			SetStatusText = 30,
			Undo = 15,
			UpdateCommands = 21,
			ShowWebPage = 48,
			Zoom = 19
		}
		/// <summary>
		/// CommandStateChange casts the control's integer command to this type. Only Forward and
		/// Back update CanGoForward and CanGoBack; other values, such as All, are just passed on to
		/// subscribers.
		/// </summary>
		[System.Flags]
		public enum NavigationCommand
		{
			Forward = 1,
			Back = 2,
			All = -1
		}
		/// <summary>
		/// SetSecureLockIcon casts the control's integer to this enum without a range check, so a
		/// value outside 0 to 6 arrives as an unnamed member.
		/// </summary>
		public enum SecureLockLevel
		{
			Unsecure = 0,
			MixedContent = 1,
			SecureUnknownBits = 2,
			SecureFortyBit = 3,
			SecureFiftySix = 4,
			SecureOneTwentyEight = 5,
			SecureEightyBit = 6
		}
		/// <summary>
		/// These COM interfaces are declared InterfaceIsIUnknown, so their methods map to native
		/// slots by declaration order. Reordering or removing a method would send calls to the
		/// wrong slot. PreserveSig methods return the raw HRESULT as a uint instead of throwing.
		/// </summary>
		[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("79eac9e1-baf9-11ce-8c82-00aa004ba90b"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		private interface IProtocolBindInfo
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint GetBindInfo(out uint bindFlags, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] nint bindInfo);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint GetBindString([System.Runtime.InteropServices.In] uint stringType, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] ref string value, [System.Runtime.InteropServices.In] uint count, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref uint fetched);
		}
		[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("79eac9ec-baf9-11ce-8c82-00aa004ba90b"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		private interface IProtocolRegistrar
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint RegisterNameSpace([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string url, uint action, uint flags, nint result, uint resultSize, out uint resultLength, uint reserved);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint RegisterMimeFilter([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string baseUrl, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string relativeUrl, uint flags, nint result, uint resultSize, out uint resultLength, uint reserved);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint UnregisterNameSpace([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string firstUrl, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string secondUrl, uint flags);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint QueryProtocolInfo([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string url, uint queryOption, uint queryFlags, nint buffer, uint bufferSize, ref uint resultSize, uint reserved);
		}
		/// <summary>
		/// ProtocolClassFactory implements this so the urlmon session can ask it for protocol
		/// instances.
		/// </summary>
		[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), System.Runtime.InteropServices.Guid("00000001-0000-0000-C000-000000000046")]
		private interface IClassFactory
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint CreateInstance([System.Runtime.InteropServices.In] nint outer, [System.Runtime.InteropServices.In] ref System.Guid interfaceId, out nint instance);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint LockServer([System.Runtime.InteropServices.In] bool locked);
		}
		[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown), System.Runtime.InteropServices.Guid("79eac9e7-baf9-11ce-8c82-00aa004ba90b")]
		private interface IInternetSession
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint RegisterNameSpace([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] App.Imaging.WebBrowserHost.IClassFactory factory, [System.Runtime.InteropServices.In] ref System.Guid classId, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string scheme, [System.Runtime.InteropServices.In] uint patternCount, [System.Runtime.InteropServices.In] nint patterns, [System.Runtime.InteropServices.In] uint reserved);
			/// <summary>
			/// Unlike RegisterNameSpace, these members lack PreserveSig, so the interop layer turns
			/// a failing HRESULT into an exception.
			/// </summary>
			void UnregisterNameSpace([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] App.Imaging.WebBrowserHost.IClassFactory factory, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string scheme);
			void RegisterMimeFilter([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] App.Imaging.WebBrowserHost.IClassFactory factory, [System.Runtime.InteropServices.In] ref System.Guid classId, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string mimeType);
			void UnregisterMimeFilter([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] App.Imaging.WebBrowserHost.IClassFactory factory, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string mimeType);
			void CreateBinding([System.Runtime.InteropServices.In] nint bindContext, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string url, [System.Runtime.InteropServices.In] nint outer, [System.Runtime.InteropServices.Out] nint unknown, [System.Runtime.InteropServices.Out] nint protocol, [System.Runtime.InteropServices.In] uint options);
			void SetSessionOption([System.Runtime.InteropServices.In] uint option, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, [System.Runtime.InteropServices.In] uint length, [System.Runtime.InteropServices.In] uint reserved);
			void QuerySessionOption([System.Runtime.InteropServices.In] uint option, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref uint length, [System.Runtime.InteropServices.In] uint reserved);
		}
		[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("79eac9e4-baf9-11ce-8c82-00aa004ba90b"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		private interface IInternetProtocol
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Start([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string url, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] App.Imaging.WebBrowserHost.IInternetProtocolSink sink, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] App.Imaging.WebBrowserHost.IProtocolBindInfo bindInfo, [System.Runtime.InteropServices.In] uint flags, [System.Runtime.InteropServices.In] nint reserved);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Continue([System.Runtime.InteropServices.In] nint protocolData);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Abort([System.Runtime.InteropServices.In] uint reason, [System.Runtime.InteropServices.In] uint options);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Terminate([System.Runtime.InteropServices.In] uint options);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Suspend();
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Resume();
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Read([System.Runtime.InteropServices.In] nint buffer, [System.Runtime.InteropServices.In] uint size, out uint bytesRead);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Seek([System.Runtime.InteropServices.In] long move, [System.Runtime.InteropServices.In] uint origin, out ulong newPosition);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint LockRequest([System.Runtime.InteropServices.In] uint options);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint UnlockRequest();
		}
		/// <summary>
		/// ProtocolStreamHandler reports progress, data availability and the final result through
		/// this sink, which it receives in Start.
		/// </summary>
		[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("79eac9e5-baf9-11ce-8c82-00aa004ba90b"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		private interface IInternetProtocolSink
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Switch([System.Runtime.InteropServices.In] nint protocolData);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint ReportProgress([System.Runtime.InteropServices.In] uint statusCode, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string statusText);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint ReportData([System.Runtime.InteropServices.In] uint flags, [System.Runtime.InteropServices.In] uint progress, [System.Runtime.InteropServices.In] uint progressMax);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint ReportResult([System.Runtime.InteropServices.In] uint result, [System.Runtime.InteropServices.In] uint error, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string resultText);
		}
		/// <summary>
		/// One shared instance, held in classFactory, is registered with the session for every
		/// scheme. It creates one ProtocolStreamHandler per request and answers protocol-info
		/// queries from protocolRegistry. The Guid attribute gives the class a fixed identity.
		/// </summary>
		[System.Runtime.InteropServices.Guid("12A06489-7498-4492-BB48-12D35A470AE9")]
		private sealed class ProtocolClassFactory : App.Imaging.WebBrowserHost.IClassFactory, App.Imaging.WebBrowserHost.IProtocolRegistrar
		{
			/// <summary>
			/// Four-byte values that QueryProtocolInfo writes into the caller's buffer: the integer
			/// 1 for handlers whose Navigate is true, and four zero bytes otherwise.
			/// </summary>
			private static readonly byte[] EnabledFlag = System.BitConverter.GetBytes(1);
			private static readonly byte[] DisabledFlag = new byte[4];
			/// <summary>
			/// Refuses aggregation with ErrorNoAggregation whenever an outer object is given.
			/// Otherwise it serves only IInternetProtocol, whose id comes from that interface's
			/// Guid attribute; any other id yields NoInterface and a zero pointer. Each successful
			/// call wraps a new ProtocolStreamHandler, so no stream state is shared between
			/// requests.
			/// </summary>
			public uint CreateInstance(nint outer, ref System.Guid interfaceId, out nint instance)
			{
				instance = System.IntPtr.Zero;
				uint result;
				if (outer != System.IntPtr.Zero)
				{
					result = 2147746064u;
				}
				else
				{
					instance = System.IntPtr.Zero;
					if (interfaceId == System.Runtime.InteropServices.Marshal.GenerateGuidForType(typeof(App.Imaging.WebBrowserHost.IInternetProtocol)))
					{
						App.Imaging.WebBrowserHost.ProtocolStreamHandler handler = new App.Imaging.WebBrowserHost.ProtocolStreamHandler();
						instance = System.Runtime.InteropServices.Marshal.GetComInterfaceForObject(handler, typeof(App.Imaging.WebBrowserHost.IInternetProtocol));
						result = 0u;
					}
					else
					{
						result = 2147500034u;
					}
				}
				return result;
			}
			/// <summary>
			/// Reports success and keeps no lock count.
			/// </summary>
			public uint LockServer(bool locked)
			{
				return 0u;
			}
			/// <summary>
			/// These registrar methods decline every request with ErrorInetDefault. resultLength is
			/// set to zero because an out parameter must be assigned.
			/// </summary>
			public uint RegisterNameSpace(string url, uint action, uint flags, nint result, uint resultSize, out uint resultLength, uint reserved)
			{
				resultLength = 0u;
				return 2148270097u;
			}
			public uint RegisterMimeFilter(string baseUrl, string relativeUrl, uint flags, nint result, uint resultSize, out uint resultLength, uint reserved)
			{
				resultLength = 0u;
				return 2148270097u;
			}
			public uint UnregisterNameSpace(string firstUrl, string secondUrl, uint flags)
			{
				return 2148270097u;
			}
			/// <summary>
			/// Answers only query option 7. The url is compared with each registered handler's
			/// Scheme over Scheme.Length characters, ignoring case; for example, scheme abc matches
			/// ABC:item. The first match in Hashtable enumeration order copies four bytes from
			/// EnabledFlag or DisabledFlag into buffer and sets resultSize to 4. No match, or any
			/// other option, returns ErrorInetDefault.
			/// </summary>
			public uint QueryProtocolInfo(string url, uint queryOption, uint queryFlags, nint buffer, uint bufferSize, ref uint resultSize, uint reserved)
			{
				if (queryOption == 7u)
				{
					System.Collections.IDictionaryEnumerator enumerator = App.Imaging.WebBrowserHost.protocolRegistry.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							System.Collections.DictionaryEntry dictionaryEntry = (System.Collections.DictionaryEntry)enumerator.Current;
							IProtocolHandler protocol = (IProtocolHandler)dictionaryEntry.Value;
							if (string.Compare(url, 0, protocol.Scheme, 0, protocol.Scheme.Length, true) == 0)
							{
								System.Runtime.InteropServices.Marshal.Copy(protocol.Navigate ? App.Imaging.WebBrowserHost.ProtocolClassFactory.EnabledFlag : App.Imaging.WebBrowserHost.ProtocolClassFactory.DisabledFlag, 0, buffer, 4);
								resultSize = 4u;
								return 0u;
							}
						}
					}
					finally
					{
						System.IDisposable disposable = enumerator as System.IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
				return 2148270097u;
			}
		}
		/// <summary>
		/// Names for the HRESULT values that the file writes as literals. For example, 2148270097
		/// is ErrorInetDefault and 2147746064 is ErrorNoAggregation, so keep a literal and its name
		/// in step when changing a result.
		/// </summary>
		private struct HResultCodes
		{
			public const uint SOk = 0u;
			public const uint SFalse = 1u;
			public const uint ErrorPending = 2147483658u;
			public const uint NoInterface = 2147500034u;
			public const uint ErrorNoAggregation = 2147746064u;
			public const uint ErrorInetDefault = 2148270097u;
			public const uint ErrorInetNotFound = 2148270086u;
			public const uint ErrorInetUnknown = 2148270099u;
		}
		/// <summary>
		/// Serves one request. Start finds a handler and opens its stream, Read copies the data out
		/// through the reusable buffer, and Terminate or Dispose closes the stream. The sink field
		/// is set only by Start with flags 0, so Read depends on that call coming first.
		/// </summary>
		[System.Runtime.InteropServices.Guid("22F8F04F-556F-4DE5-90D6-C3817ED609E8")]
		private sealed class ProtocolStreamHandler : System.IDisposable, App.Imaging.WebBrowserHost.IInternetProtocol
		{
			private App.Imaging.WebBrowserHost.IInternetProtocolSink sink;
			/// <summary>
			/// Staging buffer; Read never copies more than its 8192 bytes in one call.
			/// </summary>
			private byte[] buffer = new byte[8192];
			private System.IO.Stream stream;
			/// <summary>
			/// Closes the stream but leaves the field set; only Terminate also clears it.
			/// </summary>
			public void Dispose()
			{
				if (this.stream != null)
				{
					this.stream.Close();
				}
				System.GC.SuppressFinalize(this);
			}
			/// <summary>
			/// A flags value of 1 returns success at once without touching state. Any other
			/// non-zero value returns ErrorInetDefault, and only 0 does the work below. new Uri
			/// throws on a URL it cannot parse.
			/// </summary>
			public uint Start(string url, App.Imaging.WebBrowserHost.IInternetProtocolSink protocolSink, App.Imaging.WebBrowserHost.IProtocolBindInfo bindInfo, uint flags, nint reserved)
			{
				uint result;
				if (flags == 1u)
				{
					result = 0u;
				}
				else
				{
					if (flags != 0u)
					{
						result = 2148270097u;
					}
					else
					{
						this.sink = protocolSink;
						this.sink.ReportProgress(1u, "Locating " + url);
						System.Uri uri = new System.Uri(url);
						IProtocolHandler protocol = null;
						// Picks the first registered handler, in Hashtable order rather than
						// registration order, whose Scheme equals the URI scheme ignoring case and
						// whose CanHandle accepts the URI. Its stream is opened at once, even when
						// the handler does not navigate.
						System.Collections.IDictionaryEnumerator enumerator = App.Imaging.WebBrowserHost.protocolRegistry.GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								System.Collections.DictionaryEntry dictionaryEntry = (System.Collections.DictionaryEntry)enumerator.Current;
								IProtocolHandler candidate = (IProtocolHandler)dictionaryEntry.Value;
								if (string.Compare(uri.Scheme, candidate.Scheme, true) == 0 && candidate.CanHandle(uri))
								{
									protocol = candidate;
									this.stream = protocol.GetStream(uri);
									break;
								}
							}
						}
						finally
						{
							System.IDisposable disposable = enumerator as System.IDisposable;
							if (disposable != null)
							{
								disposable.Dispose();
							}
						}
						// A matched handler with Navigate false ends the request immediately: it
						// reports a success result with status 204 and sends no data. Any stream
						// that handler returned stays in the field until Terminate or Dispose.
						if (protocol != null && !protocol.Navigate)
						{
							this.sink.ReportData(4u, 0u, 0u);
							this.sink.ReportResult(0u, 204u, "");
							result = 0u;
						}
						else
						{
							// When no handler matched, or the matched handler's GetStream returned
							// null, ErrorInetNotFound is both reported to the sink and returned.
							if (this.stream == null)
							{
								this.sink.ReportResult(2148270086u, 404u, "Not found.");
								result = 2148270086u;
							}
							else
							{
								// Announces the total size from stream.Length, so the stream must
								// support Length. Lengths beyond the uint range are truncated by
								// the unchecked cast.
								this.sink.ReportData(4u, 0u, (uint)this.stream.Length);
								this.sink.ReportProgress(13u, "");
								result = 0u;
							}
						}
					}
				}
				return result;
			}
			/// <summary>
			/// Continue, Abort, Suspend, Resume, LockRequest and UnlockRequest all report success
			/// and change nothing.
			/// </summary>
			public uint Continue(nint protocolData)
			{
				return 0u;
			}
			public uint Abort(uint reason, uint options)
			{
				return 0u;
			}
			/// <summary>
			/// Closes and clears the stream, so a later Read returns SFalse with zero bytes. A
			/// second call does nothing further.
			/// </summary>
			public uint Terminate(uint options)
			{
				if (this.stream != null)
				{
					this.stream.Close();
					this.stream = null;
				}
				return 0u;
			}
			public uint Suspend()
			{
				return 0u;
			}
			public uint Resume()
			{
				return 0u;
			}
			/// <summary>
			/// Limits the request to the buffer size, reads, and copies the bytes to target.
			/// Returns SFalse when fewer bytes than the limited size came back, otherwise SOk.
			/// Example: a 10000-byte stream read with size 65536 gives 8192 bytes and SOk, then
			/// 1808 bytes and SFalse. Only a read that returns 0 bytes reports the final data
			/// notice and the success result, and closes the stream.
			/// </summary>
			public uint Read(nint target, uint size, out uint bytesRead)
			{
				uint result;
				// Once the stream is closed, or was never opened, every read returns SFalse with
				// nothing copied.
				if (this.stream == null)
				{
					bytesRead = 0u;
					result = 1u;
				}
				else
				{
					size = (uint)System.Math.Min((long)size, (long)this.buffer.Length);
					bytesRead = (uint)this.stream.Read(this.buffer, 0, (int)size);
					System.Runtime.InteropServices.Marshal.Copy(this.buffer, 0, target, (int)bytesRead);
					this.sink.ReportProgress(5u, "Downloading...");
					if (bytesRead == 0u)
					{
						this.sink.ReportData(4u, 100u, 100u);
						this.sink.ReportResult(0u, 200u, "200 SUCCESS");
						if (this.stream != null)
						{
							this.stream.Close();
						}
						this.stream = null;
					}
					if (bytesRead < size)
					{
						result = 1u;
					}
					else
					{
						result = 0u;
					}
				}
				return result;
			}
			/// <summary>
			/// Seeking does nothing: the call reports success with position 0 and leaves the stream
			/// where it is.
			/// </summary>
			public uint Seek(long move, uint origin, out ulong newPosition)
			{
				newPosition = 0ul;
				return 0u;
			}
			public uint LockRequest(uint options)
			{
				return 0u;
			}
			public uint UnlockRequest()
			{
				return 0u;
			}
		}
		/// <summary>
		/// Raised from the IWebBrowserEvents callbacks below, and only when they have subscribers
		/// at that moment.
		/// </summary>
		public event App.Imaging.WebBrowserHost.TextChangedHandler StatusTextChanged;
		public event App.Imaging.WebBrowserHost.ProgressChangedHandler ProgressChanged;
		public event App.Imaging.WebBrowserHost.CommandStateChangedHandler CommandStateChanged;
		public event System.EventHandler DownloadComplete;
		public event System.EventHandler DownloadBegin;
		public event App.Imaging.WebBrowserHost.TextChangedHandler TitleChanged;
		public event App.Imaging.WebBrowserHost.TextChangedHandler PropertyChanged;
		public event App.Imaging.WebBrowserHost.SecureIconChangedHandler SecureIconChanged;
		public event App.Imaging.WebBrowserHost.BeforeNavigateHandler BeforeNavigate;
		/// <summary>
		/// Late-bound control object from GetOcx; every browser operation goes through
		/// browserType.InvokeMember on it. Both fields stay null until AttachInterfaces runs.
		/// </summary>
		private object browser;
		private System.Type browserType;
		/// <summary>
		/// URL requested before the control was attached. CreateSink navigates to it whenever it is
		/// non-null, and nothing clears it.
		/// </summary>
		private string pendingUrl;
		/// <summary>
		/// Event connection made in CreateSink and disconnected in DetachSink.
		/// </summary>
		private System.Windows.Forms.AxHost.ConnectionPointCookie eventCookie;
		/// <summary>
		/// Updated only by CommandStateChange, and only while CommandStateChanged has a subscriber.
		/// </summary>
		private bool canGoBack;
		private bool canGoForward;
		/// <summary>
		/// Shared by all instances and every registered scheme; RegisterProtocol creates it on
		/// first use.
		/// </summary>
		private static App.Imaging.WebBrowserHost.ProtocolClassFactory classFactory;
		/// <summary>
		/// Maps each registration name to its IProtocolHandler. RegisterProtocol writes it;
		/// ProtocolClassFactory and ProtocolStreamHandler read it when urlmon calls in.
		/// </summary>
		internal static System.Collections.Hashtable protocolRegistry;
		/// <summary>
		/// Returns the urlmon session used to register scheme handlers; a return value of zero
		/// means success.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("urlmon", EntryPoint = "CoInternetGetSession")]
		private static extern int CoInternetGetSession(uint sessionMode, out App.Imaging.WebBrowserHost.IInternetSession session, uint reserved);
		/// <summary>
		/// The class id given to AxHost selects the ActiveX control this host creates.
		/// </summary>
		public WebBrowserHost() : base("8856f961-340a-11d0-a96b-00c04fd705a2")
		{
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
		}
		/// <summary>
		/// Runs before the type is first used, so the two built-in schemes are registered before
		/// any instance exists. The registry must be created first because RegisterProtocol adds to
		/// it. An exception from registration surfaces here wrapped in a
		/// TypeInitializationException.
		/// </summary>
		static WebBrowserHost()
		{
			App.Imaging.WebBrowserHost.protocolRegistry = new System.Collections.Hashtable();
			App.Imaging.WebBrowserHost.RegisterProtocol("asmres", new AssemblyResourceProtocol());
			App.Imaging.WebBrowserHost.RegisterProtocol("licres", new LicenseResourceProtocol());
		}
		/// <summary>
		/// The getter returns null before attachment and otherwise asks the control for its
		/// LocationURL. The setter navigates, treating null or empty as about:blank.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), System.ComponentModel.Browsable(false)]
		public string LocationUrl
		{
			get
			{
				string result;
				if (this.browserType == null)
				{
					result = null;
				}
				else
				{
					// A result that is not a string becomes null because of the as cast.
					result = (this.browserType.InvokeMember("LocationURL", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, this.browser, new object[0]) as string);
				}
				return result;
			}
			set
			{
				string url = value;
				if (value == null || value.ToString().Length == 0)
				{
					url = "about:blank";
				}
				this.Navigate(url);
			}
		}
		public bool CanGoBack
		{
			get
			{
				return this.canGoBack;
			}
		}
		public bool CanGoForward
		{
			get
			{
				return this.canGoForward;
			}
		}
		/// <summary>
		/// Caches the control object and its runtime type for all later late-bound calls; a null
		/// object throws NotSupportedException.
		/// </summary>
		protected override void AttachInterfaces()
		{
			this.browser = this.GetOcx();
			if (this.browser == null)
			{
				throw new System.NotSupportedException();
			}
			this.browserType = this.browser.GetType();
		}
		/// <summary>
		/// Connects this object as the control's IWebBrowserEvents sink and only then replays a
		/// saved navigation, so events from that navigation already reach the handlers.
		/// </summary>
		protected override void CreateSink()
		{
			this.eventCookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.browser, this, typeof(IWebBrowserEvents));
			if (this.pendingUrl != null)
			{
				this.Navigate(this.pendingUrl);
			}
		}
		/// <summary>
		/// Any failure from Disconnect is swallowed so teardown continues; the cookie field is left
		/// set.
		/// </summary>
		protected override void DetachSink()
		{
			try
			{
				if (this.eventCookie != null)
				{
					this.eventCookie.Disconnect();
				}
			}
			catch
			{
			}
		}
		public void Navigate(string url)
		{
			if (this.browserType == null)
			{
				this.pendingUrl = url;
			}
			else
			{
				if (string.Compare(url, 0, "html://", 0, 7, true) == 0)
				{
					this.NavigateToHtml(url.Substring(7));
				}
				else
				{
					// If focus is inside this control, focus moves to the next control during the
					// call and returns to this control afterwards.
					bool flag = this.ContainsFocus;
					if (flag)
					{
						this.SelectNextControl(this, true, true, true, true);
					}
					// The control's Navigate takes the URL plus four optional arguments, which are
					// passed as Missing so their defaults apply.
					object[] args = new object[]
					{
						url,
						System.Reflection.Missing.Value,
						System.Reflection.Missing.Value,
						System.Reflection.Missing.Value,
						System.Reflection.Missing.Value
					};
					if (url == this.LocationUrl)
					{
						this.Refresh();
					}
					else
					{
						this.browserType.InvokeMember("Navigate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, this.browser, args);
					}
					if (flag)
					{
						this.Focus();
					}
				}
			}
		}
		/// <summary>
		/// Does nothing before attachment. It loads about:blank and refreshes, then writes the
		/// markup into the control's Document object with late-bound write and close calls, and
		/// refreshes again. Focus is moved away and restored as in Navigate.
		/// </summary>
		public void NavigateToHtml(string html)
		{
			if (!(this.browser == null))
			{
				bool flag = this.ContainsFocus;
				if (flag)
				{
					this.SelectNextControl(this, true, true, true, true);
				}
				// If the control is already at about:blank, Navigate turns this into a Refresh.
				this.Navigate("about:blank");
				this.Refresh();
				object obj = this.browserType.InvokeMember("Document", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, this.browser, new object[0]);
				System.Type type = obj.GetType();
				type.InvokeMember("write", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, obj, new object[]
				{
					html
				});
				type.InvokeMember("close", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, obj, new object[0]);
				this.Refresh();
				if (flag)
				{
					this.Focus();
				}
			}
		}
		/// <summary>
		/// Hides Control.Refresh and asks the control to reload instead. Every exception is
		/// swallowed, including the one thrown when nothing is attached, so an early call does
		/// nothing.
		/// </summary>
		public new void Refresh()
		{
			try
			{
				this.browserType.InvokeMember("Refresh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, this.browser, new object[0]);
			}
			catch (System.Exception)
			{
			}
		}
		/// <summary>
		/// GoBack, GoForward and Stop follow the same pattern: one late-bound call with all
		/// exceptions swallowed. Calling them with no history or before attachment therefore does
		/// nothing.
		/// </summary>
		public void GoBack()
		{
			try
			{
				this.browserType.InvokeMember("GoBack", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, this.browser, new object[0]);
			}
			catch
			{
			}
		}
		public void GoForward()
		{
			try
			{
				this.browserType.InvokeMember("GoForward", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, this.browser, new object[0]);
			}
			catch
			{
			}
		}
		public void Stop()
		{
			try
			{
				this.browserType.InvokeMember("Stop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, this.browser, new object[0]);
			}
			catch
			{
			}
		}
		/// <summary>
		/// prompt true sends PromptUser; false sends DontPromptUser.
		/// </summary>
		public void PrintDocument(bool prompt)
		{
			this.ExecWb(App.Imaging.WebBrowserHost.OleCommandId.Print, prompt ? App.Imaging.WebBrowserHost.ExecOption.PromptUser : App.Imaging.WebBrowserHost.ExecOption.DontPromptUser);
		}
		/// <summary>
		/// Prints without prompting the user.
		/// </summary>
		public void Print()
		{
			this.PrintDocument(false);
		}
		/// <summary>
		/// Unlike the navigation helpers, this call has no guard. It throws when nothing is
		/// attached, and a failure inside the control comes back as an exception from InvokeMember.
		/// The last two arguments are passed as Missing.
		/// </summary>
		public void ExecWb(App.Imaging.WebBrowserHost.OleCommandId command, App.Imaging.WebBrowserHost.ExecOption option)
		{
			object[] args = new object[]
			{
				command,
				option,
				System.Reflection.Missing.Value,
				System.Reflection.Missing.Value
			};
			this.browserType.InvokeMember("ExecWB", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, this.browser, args);
		}
		/// <summary>
		/// The callbacks below are explicit IWebBrowserEvents implementations that the control
		/// calls through the connection made in CreateSink. Most simply re-raise the matching
		/// event.
		/// </summary>
		void IWebBrowserEvents.StatusTextChange(string Text)
		{
			if (this.StatusTextChanged != null)
			{
				this.StatusTextChanged(this, Text);
			}
		}
		void IWebBrowserEvents.ProgressChange(int Progress, int ProgressMax)
		{
			if (this.ProgressChanged != null)
			{
				this.ProgressChanged(this, Progress, ProgressMax);
			}
		}
		/// <summary>
		/// Command 2 maps to Back and sets canGoBack, and 1 maps to Forward and sets canGoForward;
		/// other values only reach subscribers. Because these updates sit inside the subscriber
		/// check, CanGoBack and CanGoForward stay false while nobody listens.
		/// </summary>
		void IWebBrowserEvents.CommandStateChange(int Command, bool Enable)
		{
			if (this.CommandStateChanged != null)
			{
				App.Imaging.WebBrowserHost.NavigationCommand command = (App.Imaging.WebBrowserHost.NavigationCommand)Command;
				if (command != App.Imaging.WebBrowserHost.NavigationCommand.Back)
				{
					if (command == App.Imaging.WebBrowserHost.NavigationCommand.Forward)
					{
						this.canGoForward = Enable;
					}
				}
				else
				{
					this.canGoBack = Enable;
				}
				this.CommandStateChanged(this, command, Enable);
			}
		}
		void IWebBrowserEvents.DownloadBegin()
		{
			if (this.DownloadBegin != null)
			{
				this.DownloadBegin(this, System.EventArgs.Empty);
			}
		}
		void IWebBrowserEvents.DownloadComplete()
		{
			if (this.DownloadComplete != null)
			{
				this.DownloadComplete(this, System.EventArgs.Empty);
			}
		}
		void IWebBrowserEvents.TitleChange(string Text)
		{
			if (this.TitleChanged != null)
			{
				this.TitleChanged(this, Text);
			}
		}
		void IWebBrowserEvents.PropertyChange(string szProperty)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, szProperty);
			}
		}
		/// <summary>
		/// Arguments of unexpected types reach the handler as null because of the as casts. A true
		/// result stops the control and sets Cancel; with no handler, the navigation proceeds.
		/// </summary>
		void IWebBrowserEvents.BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
		{
			if (this.BeforeNavigate != null && this.BeforeNavigate(this, URL as string, TargetFrameName as string, PostData as byte[], Headers as string))
			{
				this.Stop();
				Cancel = true;
			}
		}
		void IWebBrowserEvents.SetSecureLockIcon(int SecureLockIcon)
		{
			if (this.SecureIconChanged != null)
			{
				this.SecureIconChanged(this, (App.Imaging.WebBrowserHost.SecureLockLevel)SecureLockIcon);
			}
		}
		/// <summary>
		/// Registers protocol.Scheme, not name, with the urlmon session, using the shared factory
		/// and ProtocolStreamHandler's Guid attribute as the class id, and then stores the handler
		/// under name. A failing RegisterNameSpace throws through ThrowExceptionForHR before
		/// anything is stored. If CoInternetGetSession fails, the method returns without
		/// registering or storing anything. A duplicate name makes Hashtable.Add throw after the
		/// scheme is already registered.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		public static void RegisterProtocol(string name, IProtocolHandler protocol)
		{
			if (name == null)
			{
				throw new System.ArgumentNullException("name");
			}
			if (protocol == null)
			{
				throw new System.ArgumentNullException("protocol");
			}
			if (App.Imaging.WebBrowserHost.classFactory == null)
			{
				App.Imaging.WebBrowserHost.classFactory = new App.Imaging.WebBrowserHost.ProtocolClassFactory();
			}
			App.Imaging.WebBrowserHost.IInternetSession session = null;
			if ((long)App.Imaging.WebBrowserHost.CoInternetGetSession(0u, out session, 0u) == 0L)
			{
				System.Guid guid = System.Runtime.InteropServices.Marshal.GenerateGuidForType(typeof(App.Imaging.WebBrowserHost.ProtocolStreamHandler));
				int num = (int)session.RegisterNameSpace(App.Imaging.WebBrowserHost.classFactory, ref guid, protocol.Scheme, 0u, System.IntPtr.Zero, 0u);
				if (num != 0)
				{
					System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(num);
				}
				App.Imaging.WebBrowserHost.protocolRegistry.Add(name, protocol);
			}
		}
		/// <summary>
		/// Whenever the control becomes visible while its window handle already exists, the handle
		/// is recreated after the base handling runs.
		/// </summary>
		protected override void OnVisibleChanged(System.EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (this.Visible && base.IsHandleCreated)
			{
				this.RecreateHandle();
			}
		}
	}
}
