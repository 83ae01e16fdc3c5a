/*
 * Finds, validates and caches licenses for a licensed type, and runs the forms used for limits and
 * deactivation. Each public entry point goes through RunValidation, which builds or reuses a
 * LicenseSession and calls RunValidationLocked. Under CacheLock, RunValidationLocked makes that
 * session the active one, calls a LicenseValidator delegate (FindLicense, ValidateLimitCore or
 * DeactivateCore), and then restores the previous session and culture. FindLicense tries its
 * sources in a fixed order and stops at the first license that ValidateLicense accepts and
 * GrantLicense admits into the static licenseCache. Delayed validation events raised with a
 * session are queued and run on one background dispatcher thread.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using CodeSmith.Engine.Licensing;

namespace App.Imaging
{
	/// <summary>
	/// All state and behaviour live in static members. An instance exists only so the type can
	/// serve as a LicenseProvider, and its GetLicense override enters the same static path as
	/// Validate.
	/// </summary>
	[DebuggerStepThrough]
	internal sealed class SecureLicenseProvider : LicenseProvider
	{
		 [EditorBrowsable(EditorBrowsableState.Never)]
	    public SecureLicenseProvider()
	    {
	    }
		
	    /// <summary>
	    /// One queued event call, run later by DispatchLoop. It holds the session, the event
	    /// delegate as it stood when the call was queued (delegates are immutable, so handlers
	    /// added afterwards are not part of it), and the argument array passed to DynamicInvoke.
	    /// </summary>
	    private struct PendingCallback
	    {
	        public PendingCallback(LicenseSession context, Delegate target, params object[] args)
	        {
	            Context = context;
	            Target = target;
	            Arguments = args;
	        }

	        public LicenseSession Context;
	        public Delegate Target;
	        public Object[] Arguments;
	    }

	    public static event ValidationEventHandler DelayedValidationFailed;

		/// <summary>
		/// If nothing is subscribed, nothing happens. With a session, the call is queued with the
		/// arguments (null sender, e) and runs later on the dispatcher thread. With a null context,
		/// the handlers run at once on the caller's thread.
		/// </summary>
		public static void RaiseDelayedValidationFailed(LicenseSession context, ValidationEventArgs2 e)
	    {
	        if (SecureLicenseProvider.DelayedValidationFailed != null)
	        {
	            if (context != null)
	            {
	                SecureLicenseProvider.EnqueueCallback(new SecureLicenseProvider.PendingCallback(context, SecureLicenseProvider.DelayedValidationFailed, new object[]
	                {
	                    null,
	                    e
	                }));
	                return;
	            }
	            SecureLicenseProvider.DelayedValidationFailed(null, e);
	        }
	    }

	    /// <summary>
	    /// EnsureDispatcher runs first, so the queue and its thread exist before the first Enqueue.
	    /// The guard throws only when more than 1024 items are already waiting, so up to 1025 items
	    /// can be pending: with 1024 queued the call still enqueues, and with 1025 it throws
	    /// SecureLicenseException("E_ValidationOverflow").
	    /// </summary>
	    private static void EnqueueCallback(SecureLicenseProvider.PendingCallback callback)
	    {
	        SecureLicenseProvider.EnsureDispatcher();
	        if (SecureLicenseProvider.callbackQueue.Count > 1024)
	        {
	            throw new SecureLicenseException("E_ValidationOverflow");
	        }
	        SecureLicenseProvider.callbackQueue.Enqueue(callback);
	        // callbackSignal is an AutoResetEvent, so several Set calls made before the dispatcher
	        // wakes produce one wakeup. This is why DispatchLoop drains the whole queue on each
	        // wake instead of taking one item.
	        SecureLicenseProvider.callbackSignal.Set();
	    }

	    /// <summary>
	    /// Double-checked creation under CacheLock: the first caller creates the queue and starts a
	    /// single dispatcher thread, and later callers see a non-null queue and return. The thread
	    /// is a background thread, so it does not keep the process alive at exit.
	    /// </summary>
	    private static void EnsureDispatcher()
	    {
	        if (SecureLicenseProvider.callbackQueue == null)
	        {
	            lock (SecureLicenseProvider.CacheLock)
	            {
	                if (SecureLicenseProvider.callbackQueue == null)
	                {
	                    SecureLicenseProvider.callbackQueue = new Queue();
	                    Thread thread = new Thread(new ThreadStart(SecureLicenseProvider.DispatchLoop));
	                    thread.IsBackground = true;
	                    thread.Start();
	                }
	            }
	        }
	    }

	    public static event ValidationEventHandler DelayedValidationComplete;

		/// <summary>
		/// Same pattern as RaiseDelayedValidationFailed: queued on the dispatcher thread when a
		/// session is given, and run synchronously with a null sender when context is null.
		/// </summary>
		internal static void RaiseDelayedValidationComplete(LicenseSession context, ValidationEventArgs2 e)
	    {
	        if (SecureLicenseProvider.DelayedValidationComplete != null)
	        {
	            if (context != null)
	            {
	                SecureLicenseProvider.EnqueueCallback(new SecureLicenseProvider.PendingCallback(context, SecureLicenseProvider.DelayedValidationComplete, new object[]
	                {
	                    null,
	                    e
	                }));
	                return;
	            }
	            SecureLicenseProvider.DelayedValidationComplete(null, e);
	        }
	    }

	    public static event ValidationEventHandler ErrorOccurred;

		/// <summary>
		/// Unlike the delayed events, this event is never queued. Handlers run synchronously on the
		/// thread that reports the error, with a null sender.
		/// </summary>
		internal static void RaiseErrorOccurred(ValidationEventArgs2 e)
	    {
	        if (SecureLicenseProvider.ErrorOccurred != null)
	        {
	            SecureLicenseProvider.ErrorOccurred(null, e);
	        }
	    }

	    /// <summary>
	    /// Runs forever on the thread started by EnsureDispatcher. It blocks with an infinite
	    /// timeout (-1) until EnqueueCallback signals, then dequeues and invokes every pending
	    /// callback in FIFO order before waiting again.
	    /// </summary>
	    private static void DispatchLoop()
	    {
	        while (true)
	        {
	            SecureLicenseProvider.callbackSignal.WaitOne(-1, false);
	            while (SecureLicenseProvider.callbackQueue.Count > 0)
	            {
	                SecureLicenseProvider.PendingCallback callback = (SecureLicenseProvider.PendingCallback)SecureLicenseProvider.callbackQueue.Dequeue();
	                // Callbacks whose delegate is null, or whose delegate has a null Target, are
	                // taken off the queue without being invoked.
	                if (callback.Target != null && callback.Target.Target != null)
	                {
	                    try
	                    {
	                        // DynamicInvoke wraps an exception thrown by a handler in a
	                        // TargetInvocationException. Catching it here keeps one failing
	                        // handler from ending the loop and the callbacks queued behind it.
	                        callback.Target.DynamicInvoke(callback.Arguments);
	                    }
	                    catch (TargetInvocationException)
	                    {
	                    }
	                }
	            }
	        }
	    }

	    public static event HelpRequestEventHandler HelpRequested;

	    /// <summary>
	    /// Raised synchronously with a null sender. RunValidationLocked also checks whether this
	    /// event has subscribers to decide whether the session shows a help button.
	    /// </summary>
	    internal static void RaiseHelpRequested(HelpRequestArgs e)
	    {
	        if (SecureLicenseProvider.HelpRequested != null)
	        {
	            SecureLicenseProvider.HelpRequested(null, e);
	        }
	    }

	    /// <summary>
	    /// Runs once before the first use of the type. It hooks three shutdown notifications to
	    /// OnShutdown so cached licenses get disposed, and it starts the dispatcher thread at once
	    /// instead of waiting for the first queued callback.
	    /// </summary>
	    static SecureLicenseProvider()
	    {
	        AppDomain.CurrentDomain.ProcessExit += new EventHandler(SecureLicenseProvider.OnShutdown);
	        AppDomain.CurrentDomain.DomainUnload += new EventHandler(SecureLicenseProvider.OnShutdown);
	        Application.ApplicationExit += new EventHandler(SecureLicenseProvider.OnShutdown);
	        SecureLicenseProvider.EnsureDispatcher();
	    }

	    /// <summary>
	    /// Gets a value indicating whether there are subscribers for the <see cref="SecureLicenseProvider.DelayedValidationFailed"/> event.
	    /// </summary>
	    /// <value><c>true</c> if has subscribers; otherwise, <c>false</c>.</value>
	    public static bool IsListeningForDelayed
	    {
	        // A handler counts as listening when it is a static method (null Target but a Method),
	        // when its Target is an ordinary object, or when its Target is a live WeakReference
	        // with a non-null Target. For example, a list holding one dead WeakReference target
	        // and one static handler returns true, because of the static handler.
	        get
	        {
	            if (SecureLicenseProvider.DelayedValidationFailed == null)
	            {
	                return false;
	            }
	            Delegate[] handlers = SecureLicenseProvider.DelayedValidationFailed.GetInvocationList();
	            for (int i = 0; i < handlers.Length; i++)
	            {
	                Delegate handler = handlers[i];
	                if (handler.Target == null)
	                {
	                    if (handler.Method != null)
	                    {
	                        return true;
	                    }
	                    continue;
	                }
	                object target = handler.Target;
	                WeakReference weakReference = target as WeakReference;
	                if (weakReference != null)
	                {
	                    if (!weakReference.IsAlive)
	                    {
	                        continue;
	                    }
	                    target = weakReference.Target;
	                }
	                if (target != null)
	                {
	                    return true;
	                }
	            }
	            return false;
	        }
	    }

	    /// <summary>
	    /// Gets the current context.
	    /// </summary>
	    public static LicenseSession CurrentContext
	    {
	        get
	        {
	            // RunValidationLocked sets this to the running session and restores the previous
	            // value in its finally block. Nested validations therefore see the innermost
	            // session, and after the outermost one returns it goes back to whatever it was
	            // before.
	            return LicenseSession.activeSession;
	        }
	    }

	    /// <summary>
	    /// Gets a value indicating whether [should perform final cleanup].
	    /// </summary>
	    /// <value>
	    /// <c>true</c> if [should perform final cleanup]; otherwise, <c>false</c>.
	    /// </value>
	    public static bool ShouldPerformFinalCleanup
	    {
	        get
	        {
	            // The flag starts false and is set only by OnShutdown.
	            return SecureLicenseProvider.performFinalCleanup;
	        }
	    }

	    /// <summary>
	    /// Can run up to three times, once for each hooked shutdown event. FlushCacheCore copies
	    /// the cache and then clears it, so later runs find an empty cache and dispose nothing
	    /// twice.
	    /// </summary>
	    private static void OnShutdown(object sender, EventArgs e)
	    {
	        SecureLicenseProvider.performFinalCleanup = true;
	        SecureLicenseProvider.FlushCache();
	    }

	    /// <summary>
	    /// new StackTrace(1, false) skips this method's own frame and omits file information.
	    /// FindCompiledLicense later walks these frames to find the calling assembly whose compiled
	    /// licenses resource should be read.
	    /// </summary>
	    [DebuggerStepThrough]
	    public static SecureLicense Validate(object instance, Type type, LicenseSettings requestInfo)
	    {
	        return SecureLicenseProvider.GetLicenseCore(instance, type, requestInfo, null, new StackTrace(1, false));
	    }

	    [DebuggerStepThrough]
	    private static SecureLicense GetLicenseCore(object instance, Type type, LicenseSettings settings, LicenseContext licenseContext, StackTrace stackTrace)
	    {
	        // Every normal license lookup uses FindLicense as the validator, with no extra
	        // arguments.
	        return SecureLicenseProvider.RunValidation(instance, type, settings, licenseContext, stackTrace, new SecureLicenseProvider.LicenseValidator(SecureLicenseProvider.FindLicense), null);
	    }

	    /// <summary>
	    /// Each source is tried only while no license has been granted and the session has not been
	    /// told to stop looking. Licenses held back by ValidateLicenses in the first passes
	    /// accumulate in delayedLicenses across all sources and are retried together at the end.
	    /// </summary>
	    private static SecureLicense FindLicense(LicenseSession context, Object[] args)
	    {
	        SecureLicense license = null;
	        ArrayList delayedLicenses = new ArrayList();
	        // With caching enabled, a previously granted license keyed by type or assembly is
	        // re-granted through GetCachedLicense before any file is read.
	        if (!context.RequestInfo.DisableCache)
	        {
	            license = SecureLicenseProvider.GetCachedLicense(context);
	        }
	        if (license == null && !context.StopLooking)
	        {
	            if (context.RequestInfo.LicenseFile != null)
	            {
	                // An explicitly supplied license file gets two passes: first without trials,
	                // collecting held-back licenses, then over just those held-back licenses with
	                // trials allowed.
	                license = SecureLicenseProvider.GrantLicense(context, SecureLicenseProvider.ValidateLicenses(context, context.RequestInfo.LicenseFile.Licenses, false, delayedLicenses));
	                if (license == null && delayedLicenses.Count > 0)
	                {
	                    license = SecureLicenseProvider.GrantLicense(context, SecureLicenseProvider.ValidateLicenses(context, delayedLicenses, true, null));
	                }
	            }
	            if (license == null && !context.StopLooking)
	            {
	                // When only the manual license file may be used, the search ends here with a
	                // low-severity E_NoLicensesFound that names the current assembly.
	                if (context.RequestInfo.OnlyCheckManualLicenseFile)
	                {
	                    context.ReportError("E_NoLicensesFound", null, null, ErrorSeverity.Low, new object[]
	                    {
	                        ResourceStrings.GetString("M_CurrentAssembly", new object[0])
	                    });
	                }
	                else
	                {
	                    if (license == null)
	                    {
	                        // Licenses registered through RegisterSuggestion for this type's full
	                        // name come next, ahead of any file on disk.
	                        license = SecureLicenseProvider.GrantLicense(context, SecureLicenseProvider.FindSuggestedLicense(context, delayedLicenses));
	                    }
	                    if (license == null)
	                    {
	                        license = SecureLicenseProvider.GrantLicense(context, SecureLicenseProvider.FindCompiledLicense(context, delayedLicenses));
	                    }
	                    if (license == null)
	                    {
	                        // Folders are visited in the order GetSearchPaths builds them, and the
	                        // first folder containing a grantable license ends the search.
	                        StringCollection searchPaths = SecureLicenseProvider.GetSearchPaths(context);
	                        foreach (string searchPath in searchPaths)
	                        {
	                            StringCollection licensePaths = null;
	                            try
	                            {
	                                // Reading a folder can throw, for example when access is
	                                // denied. The failure is reported as E_InvalidSearchPath and
	                                // the next folder is tried.
	                                licensePaths = SecureLicenseProvider.FindLicenseFiles(searchPath);
	                            }
	                            catch (Exception ex)
	                            {
	                                context.ReportError("E_InvalidSearchPath", searchPath, ex, ErrorSeverity.NotSet, new object[]
	                                {
	                                    searchPath
	                                });
	                                continue;
	                            }
	                            // A readable folder without any .lic or .lic.xml candidates is
	                            // reported as E_NoLicensesFound and skipped.
	                            if (licensePaths.Count == 0)
	                            {
	                                context.ReportError("E_NoLicensesFound", searchPath, null, ErrorSeverity.NotSet, new object[]
	                                {
	                                    searchPath
	                                });
	                                continue;
	                            }
	                            foreach (string licensePath in licensePaths)
	                            {
	                                LicenseFile licenseFile = null;
	                                try
	                                {
	                                    // Building a LicenseFile loads the file, so load and
	                                    // validation failures both land in the catch below.
	                                    licenseFile = new LicenseFile(licensePath);
	                                    license = SecureLicenseProvider.GrantLicense(context, SecureLicenseProvider.ValidateLicenses(context, licenseFile.Licenses, false, delayedLicenses));
	                                    if (license != null)
	                                    {
	                                        break;
	                                    }
	                                }
	                                catch (Exception ex)
	                                {
	                                    // Walks the whole inner-exception chain, starting from the
	                                    // first inner exception, and records whether any
	                                    // SecureLicenseException along it carries
	                                    // E_InvalidLicenseFile or E_InvalidVersion.
	                                    bool invalidFile = false;
	                                    bool oldVersion = false;
	                                    Exception innerException = ex.InnerException;
	                                    while (innerException != null)
	                                    {
	                                        SecureLicenseException licenseException = innerException as SecureLicenseException;
	                                        if (licenseException != null)
	                                        {
	                                            if (licenseException.ErrorId == "E_InvalidLicenseFile")
	                                            {
	                                                invalidFile = true;
	                                            }
	                                            else
	                                            {
	                                                if (licenseException.ErrorId == "E_InvalidVersion")
	                                                {
	                                                    oldVersion = true;
	                                                }
	                                            }
	                                        }
	                                        innerException = innerException.InnerException;
	                                    }
	                                    // A version mismatch takes precedence: it is reported as
	                                    // E_OldVersion without the exception. An invalid file is
	                                    // reported at Low severity, and any other load error at
	                                    // NotSet severity, both with the exception attached.
	                                    if (oldVersion)
	                                    {
	                                        context.ReportError("E_OldVersion", licensePath, null, ErrorSeverity.Low, new object[]
	                                        {
	                                            licensePath
	                                        });
	                                    }
	                                    else
	                                    {
	                                        if (invalidFile)
	                                        {
	                                            context.ReportError("E_ErrorLoadingLicenseFile", licensePath, ex, ErrorSeverity.Low, new object[]
	                                            {
	                                                licensePath
	                                            });
	                                        }
	                                        else
	                                        {
	                                            context.ReportError("E_ErrorLoadingLicenseFile", licensePath, ex, ErrorSeverity.NotSet, new object[]
	                                            {
	                                                licensePath
	                                            });
	                                        }
	                                    }
	                                    // The file is disposed only on the error path. A file
	                                    // whose license was granted stays open because the granted
	                                    // license refers to it.
	                                    if (licenseFile != null)
	                                    {
	                                        licenseFile.Dispose();
	                                    }
	                                }
	                            }
	                            // The inner loop's break leaves just the file loop, so this check
	                            // also ends the folder loop once a license has been granted.
	                            if (license != null)
	                            {
	                                break;
	                            }
	                        }
	                    }
	                    if (license == null)
	                    {
	                        try
	                        {
	                            // Falls back to a runtime license embedded in the licensed type's
	                            // assembly. When there is none, the current assembly is named in a
	                            // low-severity report, and a load exception is reported at High
	                            // severity.
	                            LicenseFile runtimeLicenseFile = SecureLicenseProvider.LoadRuntimeLicense(context.LicensedType);
	                            if (runtimeLicenseFile != null)
	                            {
	                                license = SecureLicenseProvider.GrantLicense(context, SecureLicenseProvider.ValidateLicenses(context, runtimeLicenseFile.Licenses, false, delayedLicenses));
	                            }
	                            else
	                            {
	                                context.ReportError("E_NoLicensesFound", null, null, ErrorSeverity.Low, new object[]
	                                {
	                                    ResourceStrings.GetString("M_CurrentAssembly", new object[0])
	                                });
	                            }
	                        }
	                        catch (Exception ex)
	                        {
	                            context.ReportError("E_NoLicensesFound", null, ex, ErrorSeverity.High, new object[]
	                            {
	                                ResourceStrings.GetString("M_CurrentAssembly", new object[0])
	                            });
	                        }
	                    }
	                    if (license == null)
	                    {
	                        // The last chance: every license held back by the earlier passes is
	                        // retried with trials allowed. The null list means nothing is held
	                        // back again.
	                        license = SecureLicenseProvider.GrantLicense(context, SecureLicenseProvider.ValidateLicenses(context, delayedLicenses, true, null));
	                    }
	                    if (license != null)
	                    {
	                        return license;
	                    }
	                }
	                return null;
	            }
	            return license;
	        }
	        return license;
	    }

	    /// <summary>
	    /// Either instance or type must be given. When type is missing it comes from the instance.
	    /// An existing LicenseSession passed as licenseContext is reused; otherwise a new session
	    /// wraps licenseContext, or LicenseManager.CurrentContext when that is null.
	    /// </summary>
	    private static SecureLicense RunValidation(object instance, Type type, LicenseSettings settings, LicenseContext licenseContext, StackTrace stackTrace, SecureLicenseProvider.LicenseValidator validator, object[] args)
	    {
	        if (instance == null && type == null)
	        {
	            throw new ArgumentNullException("instance");
	        }
	        if (type == null)
	        {
	            type = instance.GetType();
	            // For an ASP.NET page or control whose assembly carries GeneratedCodeAttribute,
	            // the licensed type becomes the base type, that is, the class the generated one
	            // derives from.
	            if (instance is System.Web.UI.Page || instance is System.Web.UI.Control)
	            {
	                if (Attribute.GetCustomAttribute(type.Assembly, typeof(GeneratedCodeAttribute)) != null)
	                {
	                    type = type.BaseType;
	                }
	            }
	        }
	        LicenseSession session = licenseContext as LicenseSession;
	        if (!(licenseContext is LicenseSession))
	        {
	            session = new LicenseSession(licenseContext ?? LicenseManager.CurrentContext, type, instance, settings, stackTrace);
	        }
	        LicenseSession context = session;
	        SecureLicense result;
	        // The handle returned by AcquireGlobalSemaphore is disposed once RunValidationLocked
	        // returns or throws.
	        using (SecureLicenseProvider.AcquireGlobalSemaphore(context.SystemCookieId))
	        {
	            result = SecureLicenseProvider.RunValidationLocked(context, instance, type, settings, licenseContext, stackTrace, validator, args);
	        }
	        return result;
	    }

	    /// <summary>
	    /// The semaphore name is built from a fixed prefix in the Global kernel namespace and the
	    /// hash code of cookieId. An existing semaphore is opened when possible. Otherwise a new
	    /// one is created with an initial and maximum count of 1 and an access rule that lets every
	    /// account (the world SID) synchronize on and modify it.
	    /// </summary>
	    internal static IDisposable AcquireGlobalSemaphore(string cookieId)
	    {
	        string name = string.Format("Global\\DLX.{0}", cookieId.GetHashCode());
	        Semaphore semaphore = null;
	        try
	        {
	            semaphore = Semaphore.OpenExisting(name, SemaphoreRights.Synchronize | SemaphoreRights.Modify);
	        }
	        catch (WaitHandleCannotBeOpenedException)
	        {
	        }
	        catch (UnauthorizedAccessException)
	        {
	        }
	        if (semaphore == null)
	        {
	            SemaphoreSecurity semaphoreSecurity = new SemaphoreSecurity();
	            SecurityIdentifier identity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
	            semaphoreSecurity.SetAccessRule(new SemaphoreAccessRule(identity, SemaphoreRights.Synchronize | SemaphoreRights.Modify, AccessControlType.Allow));
	            bool createdNew;
	            semaphore = new Semaphore(1, 1, name, out createdNew, semaphoreSecurity);
	        }
	        return semaphore;
	    }

	    private static SecureLicense RunValidationLocked(LicenseSession context, Object instance, Type type, LicenseSettings settings, LicenseContext licenseContext, StackTrace stackTrace, SecureLicenseProvider.LicenseValidator validator, Object[] args)
	    {
	        // On a thread that is not STA, and outside service and web requests, the call is
	        // handed to a ValidationWorker through method_1. The worker's vmethod_0 calls
	        // RunValidation again and captures the license or exception, which are read back here,
	        // and a captured exception is rethrown.
	        if (Thread.CurrentThread.ApartmentState != ApartmentState.STA && !Toolbox.IsServiceRequest && !Toolbox.IsWebRequest)
	        {
	            SecureLicenseProvider.ValidationWorker worker = new SecureLicenseProvider.ValidationWorker(instance, type, settings, licenseContext, stackTrace, validator, args);
	            worker.method_1();
	            if (worker.Exception != null)
	            {
	                throw worker.Exception;
	            }
	            return worker.License;
	        }
	        else
	        {
	            // Validations in this process run one at a time under CacheLock, which also guards
	            // the caches that the validators read and write.
	            lock (SecureLicenseProvider.CacheLock)
	            {
	                SecureLicense license = null;
	                LicenseSession previousSession = null;
	                LicenseSession previousResolveContext = null;
	                CultureInfo previousCulture = null;
	                try
	                {
	                    if (settings != null)
	                    {
	                        // Settings are locked before the validator runs, so they cannot change
	                        // while the session uses them.
	                        settings.LockSettings();
	                    }
	                    // The value returned by Toolbox.smethod_7 is kept so the finally block can
	                    // hand it back to Toolbox.smethod_6. The active and resolve sessions are
	                    // likewise saved and replaced by this session.
	                    previousCulture = Toolbox.smethod_7();
	                    previousSession = LicenseSession.activeSession;
	                    LicenseSession.activeSession = context;
	                    previousResolveContext = LicenseSession.ResolveContext;
	                    LicenseSession.ResolveContext = context;
	                    context.ShowHelpButton = (SecureLicenseProvider.HelpRequested != null);
	                    MessageBoxEx.DefaultSupportEmailAddress = context.SupportInfo.Email;
	                    context.CheckDeveloperRegistry();
	                    // Runs the chosen validator (FindLicense, ValidateLimitCore or
	                    // DeactivateCore) with the arguments its entry point packed into args.
	                    license = validator(context, args);
	                }
	                catch (Exception ex)
	                {
	                    // Unexpected failures are turned into a high-severity E_UnexpectedValidate
	                    // record on the session and a null license. The failure path in the
	                    // finally block then handles reporting and the final exception.
	                    license = null;
	                    if (context == null)
	                    {
	                        throw;
	                    }
	                    context.ReportError("E_UnexpectedValidate", null, ex, ErrorSeverity.High, new object[0]);
	                }
	                finally
	                {
	                    if (context != null)
	                    {
	                        // On failure, a session that stopped looking records E_StoppedLooking.
	                        // The failure report is then started, and the error report window is
	                        // shown only if the session cannot skip the report, the request asks
	                        // for a final report, and forms can be shown. Errors from these UI
	                        // steps are ignored.
	                        if (license == null)
	                        {
	                            if (context.StopLooking)
	                            {
	                                context.ReportError("E_StoppedLooking", null, null, ErrorSeverity.Low, new object[0]);
	                            }
	                            try
	                            {
	                                context.StartFailureReport();
	                            }
	                            catch
	                            {
	                            }
	                            if (!context.CanSkipFailureReport && context.RequestInfo.ShowFinalErrorReport)
	                            {
	                                if (context.CanShowWindowsForm)
	                                {
	                                    try
	                                    {
	                                        context.ShowErrorReport("#UI_LicenseNotFoundTitle", "#UI_LicenseNotFoundSubTitle", ResourceStrings.GetString("E_NoLicense", context.SupportInfo.Product, context.SupportInfo.Company), context.ValidationRecords);
	                                    }
	                                    catch
	                                    {
	                                    }
	                                }
	                            }
	                        }
	                        // The developer-mode notice appears on every validation while
	                        // DeveloperMode is set and not suppressed. Web requests inject a
	                        // yellow banner at the top of the page, console apps print a yellow
	                        // line and restore the previous colour, and other apps show a message
	                        // box unless running as a service or under a debugger.
	                        if (context.RequestInfo.DeveloperMode && !context.RequestInfo.DontShowDeveloperModeWarning)
	                        {
	                            if (Toolbox.IsWebRequest)
	                            {
	                                if (context.GetPage() != null)
	                                {
	                                    context.InjectHtml(string.Concat(new string[]
	                                        {
	                                            "<div style=\"background-color:yellow;color:black;padding: 5px; font: bold 10pt Tahoma\">",
	                                            ResourceStrings.GetString("M_UsingDeveloperMode", new object[0]),
	                                            "</div>"
	                                        }), "DLX_DeveloperMode", null, HtmlLocation.Top, false);
	                                }
	                            }
	                            else
	                            {
	                                if (Toolbox.IsConsoleRequest)
	                                {
	                                    ConsoleColor foregroundColor = Console.ForegroundColor;
	                                    Console.ForegroundColor = ConsoleColor.Yellow;
	                                    Console.WriteLine(ResourceStrings.GetString("M_UsingDeveloperMode", new object[0]));
	                                    Console.ForegroundColor = foregroundColor;
	                                }
	                                else
	                                {
	                                    if (!Toolbox.IsServiceRequest && !Debugger.IsAttached)
	                                    {
	                                        MessageBoxEx.ShowUntrackedSimple(ResourceStrings.GetString("M_UsingDeveloperMode", new object[0]), null);
	                                    }
	                                }
	                            }
	                        }
	                        // The optional logger receives the session and the output of
	                        // Toolbox.smethod_33 for the session's validation records. Logger
	                        // exceptions and session Close exceptions are swallowed so the state
	                        // below is still restored.
	                        try
	                        {
	                            if (settings != null)
	                            {
	                                if (settings.Logger != null)
	                                {
	                                    settings.Logger(context, Toolbox.smethod_33(null, context.ValidationRecords, context));
	                                }
	                            }
	                        }
	                        catch
	                        {
	                        }
	                        try
	                        {
	                            context.Close();
	                        }
	                        catch
	                        {
	                        }
	                    }
	                    // Restoring the previous session and culture in finally keeps nested or
	                    // failed validations from leaving this session active.
	                    LicenseSession.activeSession = previousSession;
	                    LicenseSession.ResolveContext = previousResolveContext;
	                    if (previousCulture != null)
	                    {
	                        try
	                        {
	                            Toolbox.smethod_6(previousCulture);
	                        }
	                        catch
	                        {
	                        }
	                    }
	                    // A null result becomes NoLicenseException unless the session is blocking.
	                    // ValidateLimitCore and DeactivateCore set isBlocking, so a cancelled
	                    // limit form or a refused deactivation comes back as null instead of an
	                    // exception.
	                    if (license == null && context != null && !context.isBlocking)
	                    {
	                        throw new NoLicenseException(context);
	                    }
	                }
	                return license;
	            }
	        }
	    }

	    /// <summary>
	    /// Runs the limit form identified by formId through the same locked pipeline.
	    /// ValidateLimitCore reads the limit from args[0] and the form id from args[1].
	    /// </summary>
	    public static SecureLicense ValidateWithLimit(ILicenseHolder limit, string formId, object instance, Type type, LicenseSettings settings, LicenseSession context)
	    {
	        if (limit == null)
	        {
	            throw new ArgumentNullException("limit");
	        }
	        return SecureLicenseProvider.RunValidation(instance, type, settings, context, new StackTrace(1, false), new SecureLicenseProvider.LicenseValidator(SecureLicenseProvider.ValidateLimitCore), new object[]
	        {
	            limit,
	            formId
	        });
	    }

	    /// <summary>
	    /// A null formId falls back to "DEFAULT". The session is made blocking and its final error
	    /// report is turned off, so this path returns null instead of throwing or showing the
	    /// not-found report.
	    /// </summary>
	    private static SecureLicense ValidateLimitCore(LicenseSession context, Object[] args)
	    {
	        ILicenseHolder limit = args[0] as ILicenseHolder;
	        string formId = args[1] as string;
	        if (formId == null)
	        {
	            formId = "DEFAULT";
	        }
	        SecureLicense license = ((Limit)limit).License;
	        foreach (SecureLicense current in ((IEnumerable)license.LicenseFile.Licenses))
	        {
	            context.DecryptLicenses(current);
	        }
	        context.RequestInfo.ShowFinalErrorReport = false;
	        context.isBlocking = true;
	        context.SetValidatingLicense(license);
	        // Registration values are copied from the license only when the request supplied none.
	        // Keys already present would be kept, and non-string keys or values become null
	        // through the as casts.
	        if (context.RequestInfo.RegistrationInfo.Count == 0)
	        {
	            foreach (DictionaryEntry dictionaryEntry in license.RegistrationInfo)
	            {
	                if (!context.RequestInfo.RegistrationInfo.ContainsKey(dictionaryEntry.Key as string))
	                {
	                    context.RequestInfo.RegistrationInfo[dictionaryEntry.Key as string] = (dictionaryEntry.Value as string);
	                }
	            }
	        }
	        // Continue2 grants the limit's own license. const_5 re-runs validation through
	        // ValidateRuntimeLicense, which retries and then grants. Any other outcome returns
	        // null.
	        DialogOutcome outcome = context.ShowForm(limit, formId);
	        if (outcome != DialogOutcome.Continue2)
	        {
	            if (outcome == DialogOutcome.const_5)
	            {
	                return SecureLicenseProvider.ValidateRuntimeLicense(context);
	            }
	            return null;
	        }
	        return SecureLicenseProvider.GrantLicense(context, ((Limit)limit).License);
	    }

	    [EditorBrowsable(EditorBrowsableState.Never)]
	    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
	    {
	        // The LicenseProvider path passes null settings and the given LicenseContext.
	        // allowExceptions does not affect the result: a failed lookup still throws
	        // NoLicenseException from RunValidationLocked.
	        return SecureLicenseProvider.GetLicenseCore(instance, type, null, context, new StackTrace(1, false));
	    }

	    /// <summary>
	    /// Returns true when DeactivateCore hands back the license, and false when deactivation was
	    /// refused or cancelled. codes receives the activation codes the session collected, or an
	    /// empty array.
	    /// </summary>
	    public static bool Deactivate(SecureLicense license, object instance, Type type, LicenseSettings settings, out string[] codes)
	    {
	        List<string> list = new List<string>();
	        license = SecureLicenseProvider.RunValidation(instance, type, settings, null, new StackTrace(1, false), new SecureLicenseProvider.LicenseValidator(SecureLicenseProvider.DeactivateCore), new object[]
	        {
	            license,
	            list
	        });
	        codes = list.ToArray();
	        return license != null;
	    }

	    public static bool Deactivate(SecureLicense license, object instance, Type type, LicenseSettings settings)
	    {
	        List<string> list = new List<string>();
	        license = SecureLicenseProvider.RunValidation(instance, type, settings, null, new StackTrace(1, false), new SecureLicenseProvider.LicenseValidator(SecureLicenseProvider.DeactivateCore), new object[]
	        {
	            license,
	            list
	        });
	        return license != null;
	    }

	    /// <summary>
	    /// Works only on ActivationLimit entries returned by method_14. If none of them is both
	    /// activated and able to deactivate, the call returns null without touching anything.
	    /// </summary>
	    private static SecureLicense DeactivateCore(LicenseSession context, Object[] args)
	    {
	        context.isBlocking = true;
	        context.RequestInfo.ShowFinalErrorReport = false;
	        SecureLicense license = args[0] as SecureLicense;
	        List<string> codes = args[1] as List<string>;
	        Limit[] limits = license.Limits.method_14(typeof(ActivationLimit), true);
	        if (limits != null && limits.Length != 0)
	        {
	            bool canDeactivate = false;
	            for (int i = 0; i < limits.Length; i++)
	            {
	                ActivationLimit activationLimit = (ActivationLimit)limits[i];
	                canDeactivate |= (activationLimit.HasActivated && activationLimit.CanDeactivate);
	            }
	            if (!canDeactivate)
	            {
	                return null;
	            }
	            context.SetValidatingLicense(license);
	            // With forms available, a "DEACTIVATE" form is shown for every activation limit in
	            // order, and the first result other than Continue2 aborts the whole deactivation.
	            if (context.CanShowWindowsForm)
	            {
	                for (int j = 0; j < limits.Length; j++)
	                {
	                    ActivationLimit activationLimit = (ActivationLimit)limits[j];
	                    if (context.ShowForm(activationLimit, "DEACTIVATE") != DialogOutcome.Continue2)
	                    {
	                        return null;
	                    }
	                }
	            }
	            else
	            {
	                // Without forms it runs two passes: first CheckPermission for every eligible
	                // limit, then Commit. No limit commits unless all of them passed the
	                // permission check, and any result other than const_3 in either pass returns
	                // null.
	                DeactivationPhase deactivationPhase = DeactivationPhase.CheckPermission;
	                for (int k = 0; k < 2; k++)
	                {
	                    for (int l = 0; l < limits.Length; l++)
	                    {
	                        ActivationLimit activationLimit = (ActivationLimit)limits[l];
	                        if (activationLimit.HasActivated && activationLimit.CanDeactivate)
	                        {
	                            if (activationLimit.Deactivate(context, true, deactivationPhase) != ValidationResult.const_3)
	                            {
	                                return null;
	                            }
	                        }
	                    }
	                    deactivationPhase = DeactivationPhase.Commit;
	                }
	            }
	            // After success the license is updated through method_20, its file is deleted, and
	            // it is removed from the cache. The activation codes gathered by the session are
	            // then appended to the caller's list.
	            license.method_20(false);
	            license.LicenseFile.Delete(true, true);
	            SecureLicenseProvider.RemoveLicense(license);
	            codes.AddRange(context.activationCodes.Values);
	            return license;
	        }
	        return null;
	    }

	    /// <summary>
	    /// Returns the license only if CheckGrant yields const_3, and null otherwise. On success
	    /// the license may be stored in licenseCache, a design-time session saves its key, and the
	    /// license file is decrypted for the session.
	    /// </summary>
	    private static SecureLicense GrantLicense(LicenseSession context, SecureLicense license)
	    {
	        string prefix = null;
	        string cacheKey = null;
	        if (license == null)
	        {
	            return null;
	        }
	        if (SecureLicenseProvider.CheckGrant(context, license) != ValidationResult.const_3)
	        {
	            return null;
	        }
	        // The prefix is the instance's assembly name only when the instance is of a type other
	        // than the licensed one. For example, an instance of App.MainForm (assembly App)
	        // licensing Ns.Widget gets the prefix "App", while an instance of Ns.Widget itself
	        // gets none. A null prefix adds nothing to the concatenation.
	        prefix = ((context.Instance == null || context.Instance.GetType() == context.LicensedType) ? null : AssemblyHelper.GetNameWithoutVersion(context.Instance.GetType().Assembly));
	        // A license naming specific classes is cached under the type's full name, for example
	        // "App" + "Ns.Widget". An empty class list or one containing "*" is cached under the
	        // assembly name plus ".*", so one entry covers every type in that assembly.
	        // GetCachedLicense looks up the same two shapes in the same order.
	        if (!license.Classes.Contains("*") && license.Classes.Count != 0)
	        {
	            cacheKey = prefix + context.LicensedType.FullName;
	        }
	        else
	        {
	            cacheKey = prefix + AssemblyHelper.GetNameWithoutVersion(context.LicensedType.Assembly) + ".*";
	        }
	        // A different license already stored under the key is disposed only when it comes from
	        // a different license file, because two licenses from one file share it. Re-granting
	        // the same cached license does not replace the entry.
	        if (!context.RequestInfo.DisableCache)
	        {
	            license.bool_4 = true;
	            SecureLicense cached = SecureLicenseProvider.licenseCache[cacheKey] as SecureLicense;
	            if (cached != null && cached != license && cached.LicenseFile != license.LicenseFile)
	            {
	                cached.Dispose();
	            }
	            if (cached != license)
	            {
	                SecureLicenseProvider.licenseCache[cacheKey] = license;
	                license.Limits.method_12();
	            }
	        }
	        // At design time the value from method_29 is saved as the licensed type's key through
	        // SetSavedLicenseKey.
	        if (context.UsageMode == LicenseUsageMode.Designtime)
	        {
	            context.SetSavedLicenseKey(context.LicensedType, license.method_29());
	        }
	        license.Limits.method_12();
	        context.DecryptLicenses(license.LicenseFile);
	        return license;
	    }

	    /// <summary>
	    /// Returns const_3 when the license passes, const_0 when serial unlocking fails, or the
	    /// result of the limits check. The session's validating license is reset in finally
	    /// whatever happens.
	    /// </summary>
	    private static ValidationResult CheckGrant(LicenseSession context, SecureLicense license)
	    {
	        context.SetValidatingLicense(license);
	        ValidationResult result;
	        try
	        {
	            // The E_CouldNotGrant record is built up front but reported only when the limits
	            // check fails.
	            ValidationRecord validationRecord = new ValidationRecord("E_CouldNotGrant", license, null, ErrorSeverity.High, new object[0]);
	            if (!license.IsReadOnly)
	            {
	                ((IFreezable)license).imethod_0();
	            }
	            context.SetActiveLicense(license);
	            license.Limits.method_10();
	            // A license that can be unlocked by serial must pass method_15 with its own serial
	            // number before its limits are evaluated.
	            if (license.CanUnlockBySerial && !license.method_15(context, license.SerialNumber))
	            {
	                result = ValidationResult.const_0;
	            }
	            else
	            {
	                ValidationResult limitsResult = license.Limits.method_9(context);
	                if (limitsResult != ValidationResult.const_3)
	                {
	                    context.ReportError(validationRecord);
	                    result = limitsResult;
	                }
	                else
	                {
	                    // Only after the limits pass is the license flushed, method_33 called, and
	                    // the session's delayed workers started.
	                    license.Flush();
	                    license.method_33(context, false);
	                    context.StartDelayedWorkers();
	                    result = ValidationResult.const_3;
	                }
	            }
	        }
	        finally
	        {
	            context.SetValidatingLicense(null);
	        }
	        return result;
	    }

	    /// <summary>
	    /// Builds the ordered, de-duplicated list of folders that FindLicense scans for license
	    /// files. Order matters because the first folder yielding a grantable license wins. Request
	    /// paths come first, then design-time project folders, assembly and application folders,
	    /// probing paths, and last the shared folder.
	    /// </summary>
	    private static StringCollection GetSearchPaths(LicenseSession context)
	    {
	        if (context == null)
	        {
	            throw new ArgumentNullException("context");
	        }
	        Type licensedType = context.LicensedType;
	        StringCollection searchPaths = new StringCollection();
	        if (context.RequestInfo.SearchPaths != null && context.RequestInfo.SearchPaths.Length != 0)
	        {
	            string[] requestedPaths = context.RequestInfo.SearchPaths;
	            for (int i = 0; i < requestedPaths.Length; i++)
	            {
	                string requestedPath = requestedPaths[i];
	                SecureLicenseProvider.AddSearchFolder(searchPaths, requestedPath);
	            }
	        }
	        // A license file configured for the AppDomain contributes its directory.
	        if (AppDomain.CurrentDomain.SetupInformation.LicenseFile != null)
	        {
	            SecureLicenseProvider.AddSearchFolder(searchPaths, Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.LicenseFile));
	        }
	        object project = null;
	        string projectFile = null;
	        string outputPath = null;
	        string workingDirectory = null;
	        try
	        {
	            // At design time a web project exposes its root through IWebApplication. Both the
	            // root folder and its Bin subfolder are added, reached through explicit interface
	            // members by reflection.
	            object webApplication = context.GetService(System.Type.GetType("System.Web.UI.Design.IWebApplication,System.Design"));
	            if (webApplication != null)
	            {
	                object rootItem = webApplication.GetType().InvokeMember("System.Web.UI.Design.IWebApplication.RootProjectItem", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty, null, webApplication, null);
	                if (rootItem != null)
	                {
	                    string physicalPath = rootItem.GetType().InvokeMember("System.Web.UI.Design.IProjectItem.get_PhysicalPath", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, rootItem, null) as string;
	                    SecureLicenseProvider.AddSearchFolder(searchPaths, physicalPath);
	                    SecureLicenseProvider.AddSearchFolder(searchPaths, Path.Combine(physicalPath, "Bin"));
	                }
	            }
	            object resolutionService = context.GetService(typeof(ITypeResolutionService));
	            if (resolutionService != null)
	            {
	                // An aggregate resolver wraps the real one, which is read from its private
	                // _baseResolver field before its project is looked up.
	                if (resolutionService.GetType().Name.EndsWith("AggregateTypeResolutionService"))
	                {
	                    resolutionService = resolutionService.GetType().InvokeMember("_baseResolver", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, resolutionService, new object[0]);
	                }
	                try
	                {
	                    project = resolutionService.GetType().InvokeMember("Project", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty, null, resolutionService, new object[0]);
	                }
	                catch
	                {
	                }
	                // The project's folder, its bin subfolder, and its OutputPath and
	                // StartWorkingDirectory settings are read by reflection from the active
	                // configuration. Relative settings are resolved against the project folder
	                // below.
	                if (project != null)
	                {
	                    projectFile = (project.GetType().InvokeMember("FullName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, project, new object[0]) as string);
	                    object configurationManager = project.GetType().InvokeMember("ConfigurationManager", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, project, new object[0]);
	                    if (configurationManager != null)
	                    {
	                        object activeConfiguration = configurationManager.GetType().InvokeMember("ActiveConfiguration", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, configurationManager, new object[0]);
	                        if (activeConfiguration != null)
	                        {
	                            object properties = activeConfiguration.GetType().InvokeMember("Properties", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, activeConfiguration, new object[0]);
	                            if (properties != null)
	                            {
	                                object property = properties.GetType().InvokeMember("Item", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, properties, new object[]
	                                {
	                                    "OutputPath"
	                                });
	                                if (property != null)
	                                {
	                                    outputPath = (property.GetType().InvokeMember("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, property, new object[0]) as string);
	                                }
	                                property = properties.GetType().InvokeMember("Item", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, properties, new object[]
	                                {
	                                    "StartWorkingDirectory"
	                                });
	                                if (property != null)
	                                {
	                                    workingDirectory = (property.GetType().InvokeMember("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, property, new object[0]) as string);
	                                }
	                            }
	                        }
	                    }
	                }
	            }
	            if (projectFile != null)
	            {
	                SecureLicenseProvider.AddSearchFolder(searchPaths, Path.GetDirectoryName(projectFile));
	                SecureLicenseProvider.AddSearchFolder(searchPaths, Path.Combine(Path.GetDirectoryName(projectFile), "bin\\"));
	                if (outputPath != null && outputPath.Length > 0)
	                {
	                    SecureLicenseProvider.AddSearchFolder(searchPaths, Path.Combine(Path.GetDirectoryName(projectFile), outputPath));
	                }
	                if (workingDirectory != null && workingDirectory.Length > 0)
	                {
	                    SecureLicenseProvider.AddSearchFolder(searchPaths, Path.Combine(Path.GetDirectoryName(projectFile), workingDirectory));
	                }
	            }
	        }
	        catch (Exception)
	        {
	        }
	        // At design time the resolution service supplies the folders of the licensed type's
	        // assembly, the entry assembly and the calling assembly.
	        if (context != null && context.UsageMode == LicenseUsageMode.Designtime)
	        {
	            ITypeResolutionService typeResolutionService = context.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
	            if (typeResolutionService != null)
	            {
	                SecureLicenseProvider.AddSearchFolder(searchPaths, Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(licensedType.Assembly.GetName())));
	                if (Assembly.GetEntryAssembly() != null)
	                {
	                    SecureLicenseProvider.AddSearchFolder(searchPaths, Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(Assembly.GetEntryAssembly().GetName())));
	                }
	                if (Assembly.GetCallingAssembly() != null)
	                {
	                    SecureLicenseProvider.AddSearchFolder(searchPaths, Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(Assembly.GetCallingAssembly().GetName())));
	                }
	            }
	        }
	        // Dynamic assemblies have no file location, so the licensed type's folder is added
	        // only for assemblies loaded from disk.
	        if (licensedType != null && !(licensedType.Assembly is AssemblyBuilder) && licensedType.Assembly.GetType().Name != "InternalAssemblyBuilder")
	        {
	            SecureLicenseProvider.AddSearchFolder(searchPaths, Path.GetDirectoryName(SecureLicenseProvider.GetAssemblyPath(licensedType.Assembly)));
	        }
	        if (Assembly.GetEntryAssembly() != null)
	        {
	            SecureLicenseProvider.AddSearchFolder(searchPaths, Path.GetDirectoryName(SecureLicenseProvider.GetAssemblyPath(Assembly.GetEntryAssembly())));
	        }
	        // The application base, relative search path and every ';'-separated private bin and
	        // probe entry are added, each trimmed.
	        AppDomain currentDomain = AppDomain.CurrentDomain;
	        SecureLicenseProvider.AddSearchFolder(searchPaths, currentDomain.BaseDirectory);
	        SecureLicenseProvider.AddSearchFolder(searchPaths, currentDomain.RelativeSearchPath);
	        SecureLicenseProvider.AddSearchFolder(searchPaths, currentDomain.SetupInformation.ApplicationBase);
	        if (currentDomain.SetupInformation.PrivateBinPath != null)
	        {
	            string[] privatePaths = currentDomain.SetupInformation.PrivateBinPath.Split(new char[]
	            {
	                ';'
	            });
	            for (int j = 0; j < privatePaths.Length; j++)
	            {
	                string dir = privatePaths[j];
	                SecureLicenseProvider.AddSearchFolder(searchPaths, dir.Trim());
	            }
	        }
	        if (currentDomain.SetupInformation.PrivateBinPathProbe != null)
	        {
	            string[] probePaths = currentDomain.SetupInformation.PrivateBinPathProbe.Split(new char[]
	            {
	                ';'
	            });
	            for (int k = 0; k < probePaths.Length; k++)
	            {
	                string dir = probePaths[k];
	                SecureLicenseProvider.AddSearchFolder(searchPaths, dir.Trim());
	            }
	        }
	        SecureLicenseProvider.AddSearchFolder(searchPaths, EmbeddedSerials.SharedFolder);
	        return searchPaths;
	    }

	    /// <summary>
	    /// Turns the assembly's CodeBase URI into a full local path. The unescaped fragment is
	    /// appended back because a '#' in a folder or file name ends up in Uri.Fragment instead of
	    /// LocalPath.
	    /// </summary>
	    private static string GetAssemblyPath(Assembly assembly)
	    {
	        Uri uri = new Uri(assembly.CodeBase);
	        string path = uri.LocalPath;
	        if (uri.Fragment != null)
	        {
	            path += Uri.UnescapeDataString(uri.Fragment);
	        }
	        return Path.GetFullPath(path);
	    }

	    /// <summary>
	    /// Silently ignores null or blank folders, wildcard patterns, anything under the temp
	    /// folder (compared case-insensitively by prefix), folders that do not exist, and any
	    /// exception. Relative folders are resolved against the AppDomain base directory.
	    /// </summary>
	    private static void AddSearchFolder(StringCollection searchPaths, string folder)
	    {
	        if (folder == null || folder.Trim().Length == 0)
	        {
	            return;
	        }
	        if (folder.IndexOf('*') != -1)
	        {
	            return;
	        }
	        try
	        {
	            string tempPath = Path.GetTempPath();
	            if (string.Compare(folder, 0, tempPath, 0, tempPath.Length, true) == 0)
	            {
	                return;
	            }
	            string fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
	            if (folder.StartsWith("file:"))
	            {
	                int index = folder.IndexOf("/");
	                if (index == -1)
	                {
	                    index = folder.IndexOf("\\");
	                }
	                if (folder.Length > 1)
	                {
	                    if (folder[index + 1] == '/' || folder[index + 1] == '\\')
	                    {
	                        index++;
	                    }
	                }
	                fullPath = folder.Substring(index + 1);
	            }
	            if (fullPath.IndexOf(Path.AltDirectorySeparatorChar) > -1)
	            {
	                fullPath = fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
	            }
	            if (fullPath.EndsWith(new string(Path.DirectorySeparatorChar, 1)))
	            {
	                fullPath = fullPath.Substring(0, fullPath.Length - 1);
	            }
	            if (!Directory.Exists(fullPath))
	            {
	                return;
	            }
	            fullPath = Path.GetFullPath(fullPath);
	            // Duplicates are detected case-insensitively on the full path, so the same folder
	            // reached twice keeps its first, higher-priority position.
	            foreach (string existing in searchPaths)
	            {
	                if (string.Compare(existing, fullPath, true, CultureInfo.InvariantCulture) == 0)
	                {
	                    return;
	                }
	            }
	            searchPaths.Add(fullPath);
	        }
	        catch
	        {
	        }
	    }

	    /// <summary>
	    /// Lists candidate license files in one folder. Each *.LIC file is replaced by the path
	    /// from LicenseFile.smethod_6 when that file exists. Isolated-storage copies are put first
	    /// with an "isolated:" prefix, replacing the plain path they match. Anything not ending in
	    /// .lic or .lic.xml is dropped.
	    /// </summary>
	    private static StringCollection FindLicenseFiles(string folder)
	    {
	        StringCollection licensePaths = new StringCollection();
	        licensePaths.AddRange(Directory.GetFiles(folder, "*.LIC"));
	        for (int i = 0; i < licensePaths.Count; i++)
	        {
	            string licensePath = licensePaths[i];
	            string xmlPath = LicenseFile.smethod_6(licensePath);
	            if (File.Exists(xmlPath))
	            {
	                licensePaths[i] = xmlPath;
	            }
	        }
	        try
	        {
	            // Isolated storage is skipped when FIPS mode is on. Errors there are swallowed, so
	            // the plain file list is still returned.
	            if (!Toolbox.IsFipsEnabled)
	            {
	                using (IsolatedStorageFile isolatedStorageFile = LicenseFile.smethod_5())
	                {
	                    string pattern = Path.Combine(LicenseFile.smethod_1(Path.GetDirectoryName(folder)), "*.LIC");
	                    if (LicenseFile.smethod_4(Path.GetDirectoryName(folder)))
	                    {
	                        foreach (string fileName in isolatedStorageFile.GetFileNames(pattern))
	                        {
	                            string isolatedPath = Path.Combine(folder, fileName);
	                            if (licensePaths.Contains(isolatedPath))
	                            {
	                                licensePaths.Remove(isolatedPath);
	                            }
	                            // Insert(0) places isolated-storage entries ahead of the folder's
	                            // own files, so they are tried first.
	                            licensePaths.Insert(0, "isolated:" + isolatedPath);
	                        }
	                    }
	                }
	            }
	        }
	        catch
	        {
	        }
	        // The index steps back after each RemoveAt, so the entry that shifted into the removed
	        // slot is checked too.
	        for (int j = 0; j < licensePaths.Count; j++)
	        {
	            string lowerPath = licensePaths[j].ToLower(CultureInfo.InvariantCulture);
	            if (!lowerPath.EndsWith(".lic") && !lowerPath.EndsWith(".lic.xml"))
	            {
	                licensePaths.RemoveAt(j);
	                j--;
	            }
	        }
	        return licensePaths;
	    }

	    /// <summary>
	    /// Validates a collection of licenses and returns the first one ValidateLicense accepts. A
	    /// non-null delayedLicenses marks a first pass that holds back trial and method_17 licenses
	    /// that are not unlocked. trialPass with no list is the later pass, which tries non-trials
	    /// in order and then the deferred trials.
	    /// </summary>
	    private static SecureLicense ValidateLicenses(LicenseSession context, ICollection candidates, bool trialPass, ArrayList delayedLicenses)
	    {
	        if (context.StopLooking)
	        {
	            return null;
	        }
	        SecureLicenseCollection licenses = candidates as SecureLicenseCollection;
	        ArrayList deferredTrials = new ArrayList();
	        context.SetValidatingLicense(null);
	        // The list of tried license files lives in the session's Items, so a file reached from
	        // several sources is validated at most once per attempt. RetryValidation clears it.
	        StringCollection triedFiles = context.Items["TriedLicenseFiles"] as StringCollection;
	        if (triedFiles == null)
	        {
	            triedFiles = new StringCollection();
	            context.Items["TriedLicenseFiles"] = triedFiles;
	        }
	        if (licenses != null)
	        {
	            if (triedFiles.Contains(licenses._licenseFile._location))
	            {
	                return null;
	            }
	            triedFiles.Add(licenses._licenseFile._location);
	            context.AttachLicenseFile(licenses.LicenseFile);
	            string originalLocation = licenses.LicenseFile.OriginalLocation;
	            // When the file records an original location, that original wins unless it has the
	            // same Id and a release version no newer. For example, an original with release 5
	            // replaces a copy with release 3. A missing original ends the attempt unless its
	            // path ends in ".ldat", in which case the embedded runtime license is loaded
	            // instead.
	            if (originalLocation != null)
	            {
	                try
	                {
	                    LicenseFile original = null;
	                    if (!File.Exists(originalLocation))
	                    {
	                        if (!originalLocation.EndsWith(".ldat"))
	                        {
	                            return null;
	                        }
	                        original = SecureLicenseProvider.LoadRuntimeLicense(context.LicensedType);
	                    }
	                    else
	                    {
	                        original = new LicenseFile(originalLocation, false);
	                    }
	                    if (original != null && original.Id == licenses.LicenseFile.Id && original.ReleaseVersion <= licenses.LicenseFile.ReleaseVersion)
	                    {
	                        original.Dispose();
	                    }
	                    else
	                    {
	                        context.ReportError("E_OriginalUpdated", original, null, ErrorSeverity.Low, new object[]
	                        {
	                            originalLocation
	                        });
	                        if (original != null)
	                        {
	                            licenses = original.Licenses;
	                            if (triedFiles.Contains(licenses._licenseFile._location))
	                            {
	                                return null;
	                            }
	                            triedFiles.Add(licenses._licenseFile._location);
	                        }
	                    }
	                }
	                catch (Exception ex)
	                {
	                    context.ReportError(null, licenses, ex, ErrorSeverity.High, new object[0]);
	                    return null;
	                }
	            }
	            // Only the candidates returned by method_13 for the licensed type's full name are
	            // validated. An empty result is reported as E_NoComponentInLicense naming the type
	            // and the file.
	            candidates = licenses.LicenseFile.method_13(context.LicensedType.FullName);
	            if (candidates.Count == 0)
	            {
	                context.ReportError("E_NoComponentInLicense", licenses, null, ErrorSeverity.Low, new object[]
	                {
	                    context.LicensedType.FullName,
	                    licenses.LicenseFile.DisplayLocation
	                });
	                return null;
	            }
	        }
	        foreach (SecureLicense license in candidates)
	        {
	            if (context.StopLooking)
	            {
	                return null;
	            }
	            if (!license.IsTemplate)
	            {
	                context.SetValidatingLicense(null);
	                SignatureResult signature = context.ValidateSignature(license);
	                // Anything but const_2 rejects the license: const_0 is reported as
	                // E_InvalidSignature at High severity, and other values as E_DifferentProduct
	                // at Low severity.
	                if (signature != SignatureResult.const_2)
	                {
	                    if (signature != SignatureResult.const_0)
	                    {
	                        context.ReportError("E_DifferentProduct", license, null, ErrorSeverity.Low, new object[]
	                        {
	                            context.LicensedType.FullName,
	                            license.LicenseFile.DisplayLocation
	                        });
	                    }
	                    else
	                    {
	                        context.ReportError("E_InvalidSignature", license, null, ErrorSeverity.High, new object[]
	                        {
	                            license.LicenseId,
	                            license.LicenseFile.DisplayLocation
	                        });
	                    }
	                }
	                else
	                {
	                    // A license that DecryptLicenses does not accept is skipped without a
	                    // report.
	                    if (context.DecryptLicenses(license))
	                    {
	                        if (license.IsTrial)
	                        {
	                            // Trials are skipped with E_SkipTrial when trials are disabled
	                            // globally through EmbeddedSerials or by the request.
	                            if (EmbeddedSerials.DisableTrials || context.RequestInfo.DisableTrials)
	                            {
	                                context.ReportError("E_SkipTrial", license, null, ErrorSeverity.Low, new object[]
	                                {
	                                    license,
	                                    license.LicenseFile.DisplayLocation
	                                });
	                                continue;
	                            }
	                        }
	                        // In a first pass, a license that is not unlocked is held back when it
	                        // is a trial or method_17 is true. For example, a file with a locked
	                        // trial T and a full license F validates F now and puts T in
	                        // delayedLicenses for the final pass.
	                        if ((license.method_17(context) && !trialPass) || license.IsTrial)
	                        {
	                            if (delayedLicenses != null && !license.IsUnlocked)
	                            {
	                                if (trialPass && license.IsTrial)
	                                {
	                                    deferredTrials.Add(license);
	                                }
	                                else
	                                {
	                                    if (delayedLicenses != null)
	                                    {
	                                        delayedLicenses.Add(license);
	                                    }
	                                }
	                                continue;
	                            }
	                        }
	                        // In a trial pass, trials that are not unlocked are deferred so every
	                        // non-trial in the collection is tried first.
	                        if (license.IsTrial && trialPass && !license.IsUnlocked)
	                        {
	                            deferredTrials.Add(license);
	                        }
	                        else
	                        {
	                            SecureLicense validated = SecureLicenseProvider.ValidateLicense(license, context, true);
	                            if (validated != null)
	                            {
	                                return validated;
	                            }
	                        }
	                    }
	                }
	            }
	        }
	        // Deferred trials are tried in the order they were met, stopping at the first accepted
	        // one or when the session stops looking.
	        if (trialPass && deferredTrials.Count > 0)
	        {
	            foreach (SecureLicense trial in deferredTrials)
	            {
	                if (context.StopLooking)
	                {
	                    break;
	                }
	                SecureLicense validated = SecureLicenseProvider.ValidateLicense(trial, context, true);
	                if (validated != null)
	                {
	                    return validated;
	                }
	            }
	        }
	        context.SetValidatingLicense(null);
	        return null;
	    }

	    /// <summary>
	    /// Returns the license only when license.Validate yields const_3 and DetectNativeHooks
	    /// returned true. If the session now has an active license file, or the result is const_2,
	    /// validation restarts through RetryValidation. Otherwise it returns null, with unexpected
	    /// errors reported as E_UnexpectedValidate.
	    /// </summary>
	    private static SecureLicense ValidateLicense(SecureLicense license, LicenseSession context, bool signatureChecked)
	    {
	        bool registrationPushed = false;
	        SecureLicense granted = null;
	        try
	        {
	            // Licenses the session has already checked and template licenses are rejected
	            // before any work.
	            if (context.ContainsCheckedLicense(license))
	            {
	                return null;
	            }
	            if (license.IsTemplate)
	            {
	                return null;
	            }
	            context.SetValidatingLicense(license);
	            bool isClean = context.DetectNativeHooks();
	            // Callers that did not check the signature already have it checked here with the
	            // same mapping as in ValidateLicenses.
	            if (!signatureChecked)
	            {
	                SignatureResult signature = context.ValidateSignature(license);
	                if (signature != SignatureResult.const_2)
	                {
	                    if (signature != SignatureResult.const_0)
	                    {
	                        context.ReportError("E_DifferentProduct", license, null, ErrorSeverity.Low, new object[]
	                        {
	                            context.LicensedType.FullName,
	                            license.LicenseFile.DisplayLocation
	                        });
	                    }
	                    else
	                    {
	                        context.ReportError("E_InvalidSignature", license, null, ErrorSeverity.High, new object[]
	                        {
	                            license.LicenseId,
	                            license.LicenseFile.DisplayLocation
	                        });
	                    }
	                    return null;
	                }
	            }
	            // A request-supplied filter can veto a license before it is validated.
	            if (context.RequestInfo.LicenseFilter != null && !context.RequestInfo.LicenseFilter(license, context))
	            {
	                return null;
	            }
	            // The flag is set just before method_11, so the finally block calls the paired
	            // method_12 only when method_11 was reached.
	            registrationPushed = true;
	            context.RequestInfo.RegistrationInfo.method_11();
	            ValidationResult result = license.Validate(context);
	            if (result == ValidationResult.const_3 & isClean)
	            {
	                granted = license;
	                return license;
	            }
	            if (context.activeLicenseFile != null || result == ValidationResult.const_2)
	            {
	                return SecureLicenseProvider.RetryValidation(context);
	            }
	        }
	        catch (Exception ex)
	        {
	            context.ReportError("E_UnexpectedValidate", license, ex, ErrorSeverity.High, new object[0]);
	        }
	        finally
	        {
	            context.SetValidatingLicense(null);
	            if (registrationPushed)
	            {
	                context.RequestInfo.RegistrationInfo.method_12();
	            }
	            // Once a form from one of the license's holder limits has been shown, the session
	            // records it. If the license demands a hard failure in that case, the session
	            // stops looking, which ends every remaining source in FindLicense.
	            if (!context.HasFormBeenShown || (license.HardFailureIfFormShown && granted == null))
	            {
	                Limit[] formLimits = license.Limits.method_14(typeof(ILicenseHolder), true);
	                if (formLimits != null)
	                {
	                    for (int i = 0; i < formLimits.Length; i++)
	                    {
	                        if (((ILicenseHolder)formLimits[i]).FormShown)
	                        {
	                            context.HasFormBeenShown = true;
	                            if (license.HardFailureIfFormShown)
	                            {
	                                context.StopLooking = true;
	                            }
	                            break;
	                        }
	                    }
	                }
	            }
	        }
	        return null;
	    }

	    /// <summary>
	    /// Bounded by the session's Retry counter: the seventh call throws E_RetriedTooManyTimes.
	    /// Each retry clears StopLooking and the tried-file list, then revalidates the current
	    /// license, a pending file license, or every license in the active license file.
	    /// </summary>
	    private static SecureLicense RetryValidation(LicenseSession context)
	    {
	        context.Retry++;
	        if (context.Retry > 6)
	        {
	            throw new SecureLicenseException("E_RetriedTooManyTimes");
	        }
	        context.StopLooking = false;
	        context.Items.Remove("TriedLicenseFiles");
	        if (context.fileLicense == null && context.activeLicenseFile == null)
	        {
	            return SecureLicenseProvider.ValidateLicense(context.ValidatingLicense, context, false);
	        }
	        if (context.fileLicense != null)
	        {
	            SecureLicense pending = context.fileLicense;
	            context.fileLicense = null;
	            // For a serial-unlockable license the request's ShouldGetNewSerialNumber is forced
	            // off during the retry and restored in finally.
	            if (pending.CanUnlockBySerial)
	            {
	                bool shouldGetNewSerialNumber = context.RequestInfo.ShouldGetNewSerialNumber;
	                SecureLicense result;
	                try
	                {
	                    context.RequestInfo.ShouldGetNewSerialNumber = false;
	                    result = SecureLicenseProvider.ValidateLicense(pending, context, false);
	                }
	                finally
	                {
	                    context.RequestInfo.ShouldGetNewSerialNumber = shouldGetNewSerialNumber;
	                }
	                return result;
	            }
	            return SecureLicenseProvider.ValidateLicense(pending, context, false);
	        }
	        // The active file gets the same two passes as FindLicense: a first pass holding back
	        // trials, then the held-back ones. A hit is passed to the file's method_21.
	        ArrayList delayedLicenses = new ArrayList();
	        SecureLicense license = SecureLicenseProvider.ValidateLicenses(context, context.activeLicenseFile.Licenses, false, delayedLicenses);
	        if (license == null)
	        {
	            license = SecureLicenseProvider.ValidateLicenses(context, delayedLicenses, true, null);
	        }
	        if (license != null)
	        {
	            license.LicenseFile.method_21(context, true);
	        }
	        return license;
	    }

	    /// <summary>
	    /// Used after a limit form asks for revalidation: the retry finds a license and
	    /// GrantLicense admits it. A null from the retry stays null.
	    /// </summary>
	    internal static SecureLicense ValidateRuntimeLicense(LicenseSession context)
	    {
	        SecureLicense license = SecureLicenseProvider.RetryValidation(context);
	        return SecureLicenseProvider.GrantLicense(context, license);
	    }

	    /// <summary>
	    /// Returns null when the type's assembly has no "runtime.lic" resource. Otherwise the
	    /// embedded file is given a location ending in ".ldat", for example C:\App\Lib.dll.ldat
	    /// when no design-time service supplies a path. A saved file at that location is returned
	    /// instead when its release version is at least the embedded one: embedded 4 with saved 4
	    /// uses the saved copy, and embedded 5 with saved 4 uses the embedded file.
	    /// </summary>
	    public static LicenseFile LoadRuntimeLicense(Type type)
	    {
	        string resourceName;
	        using (Stream stream = Toolbox.smethod_9(type, "runtime.lic", out resourceName))
	        {
	            if (stream != null)
	            {
	                LicenseFile licenseFile = new LicenseFile();
	                licenseFile.Load(stream);
	                licenseFile.method_11();
	                string dataPath = null;
	                if (LicenseManager.CurrentContext != null)
	                {
	                    ITypeResolutionService typeResolutionService = LicenseManager.CurrentContext.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
	                    if (typeResolutionService != null)
	                    {
	                        string pathOfAssembly = typeResolutionService.GetPathOfAssembly(type.Assembly.GetName());
	                        if (pathOfAssembly != null)
	                        {
	                            dataPath = Path.Combine(pathOfAssembly, type.Assembly.GetName().Name + ".ldat");
	                        }
	                    }
	                }
	                if (dataPath == null)
	                {
	                    dataPath = SecureLicenseProvider.GetAssemblyPath(type.Assembly) + ".ldat";
	                }
	                licenseFile._location = dataPath;
	                string xmlPath = LicenseFile.smethod_6(dataPath);
	                if (File.Exists(dataPath) || LicenseFile.smethod_3(dataPath) || File.Exists(xmlPath))
	                {
	                    LicenseFile savedFile = new LicenseFile(dataPath, true);
	                    savedFile.method_11();
	                    if (licenseFile.ReleaseVersion <= savedFile.ReleaseVersion)
	                    {
	                        return savedFile;
	                    }
	                }
	                return licenseFile;
	            }
	        }
	        return null;
	    }

	    private static SecureLicense FindCompiledLicense(LicenseSession context, ArrayList delayedLicenses)
	    {
	        if (context == null)
	        {
	            return null;
	        }
	        ArgumentGuard.smethod_1(delayedLicenses, "delayLicenses");
	        StackTrace stackTrace = context.StackTrace;
	        Assembly assembly = null;
	        SecureLicense license = null;
	        try
	        {
	            // Walks the stack outward, passing over this library, the core library, System
	            // assemblies and the licensed type's own assembly. The first other assembly ends
	            // the walk, and if none is found the last frame's assembly is used. A frame
	            // without method information, or one from a dynamic assembly, ends the lookup with
	            // null.
	            for (int i = 0; i < stackTrace.FrameCount; i++)
	            {
	                StackFrame frame = stackTrace.GetFrame(i);
	                MethodBase method = frame.GetMethod();
	                if (method == null)
	                {
	                    return null;
	                }
	                Type declaringType = method.DeclaringType;
	                if (declaringType == null || declaringType.Assembly == null)
	                {
	                    return null;
	                }
	                assembly = method.DeclaringType.Assembly;
	                if (assembly != typeof(SecureLicense).Assembly && assembly != typeof(object).Assembly)
	                {
	                    if (assembly is AssemblyBuilder || assembly.GetType().Name == "InternalAssemblyBuilder")
	                    {
	                        return null;
	                    }
	                    string fullName = assembly.FullName;
	                    if (!fullName.StartsWith("System.") && !fullName.StartsWith("mscorlib") && !fullName.StartsWith("System,") && assembly != context.LicensedType.Assembly)
	                    {
	                        break;
	                    }
	                }
	            }
	            if (assembly == null)
	            {
	                return null;
	            }
	            Hashtable savedKeys = null;
	            string assemblyFileName = Uri.UnescapeDataString(assembly.CodeBase.Substring(assembly.CodeBase.LastIndexOf('/') + 1));
	            // compiledLicenses caches each assembly's parsed resource by CodeBase. A plain
	            // object is stored as a marker when the resource is missing or unreadable, so
	            // later calls return null without reopening it.
	            object cached = SecureLicenseProvider.compiledLicenses[assembly.CodeBase];
	            savedKeys = (cached as Hashtable);
	            if (savedKeys == null)
	            {
	                if (cached != null)
	                {
	                    return null;
	                }
	                lock (SecureLicenseProvider.CacheLock)
	                {
	                    if (savedKeys == null)
	                    {
	                        using (Stream manifestResourceStream = assembly.GetManifestResourceStream(assemblyFileName + ".licenses"))
	                        {
	                            if (manifestResourceStream == null)
	                            {
	                                SecureLicenseProvider.compiledLicenses[assembly.CodeBase] = new object();
	                                return null;
	                            }
	                            // The resource must name the assembly's file name in upper case,
	                            // for example "APP.EXE" for App.exe, before its table is used.
	                            savedKeys = SecureLicenseProvider.ReadLicensesResource(manifestResourceStream, assemblyFileName.ToUpper(CultureInfo.InvariantCulture));
	                            SecureLicenseProvider.compiledLicenses[assembly.CodeBase] = ((savedKeys == null) ? new object() : savedKeys);
	                        }
	                        if (savedKeys == null)
	                        {
	                            return null;
	                        }
	                    }
	                }
	            }
	            // Looks up the type's assembly-qualified name first, then the same name with the
	            // version ignored, so a rebuilt assembly with a new version still matches.
	            string licenseData = savedKeys[context.LicensedType.AssemblyQualifiedName] as string;
	            if (licenseData == null)
	            {
	                licenseData = SecureLicenseProvider.FindByNameWithoutVersion(savedKeys, context.LicensedType.AssemblyQualifiedName);
	            }
	            if (licenseData == null)
	            {
	                return null;
	            }
	            LicenseFile licenseFile = new LicenseFile();
	            licenseFile.method_16(licenseData);
	            // The license file's location is the assembly path plus ".licenses." and the type
	            // name's hash in hexadecimal. A saved file at that location is loaded in place of
	            // the compiled data when one exists.
	            licenseFile._location = SecureLicenseProvider.GetAssemblyPath(assembly) + ".licenses." + AddressValidator.GetHashCode(context.LicensedType.AssemblyQualifiedName).ToString("X", CultureInfo.InvariantCulture);
	            if (!File.Exists(licenseFile.Location) && !LicenseFile.smethod_3(licenseFile.Location))
	            {
	                licenseFile.method_11();
	            }
	            else
	            {
	                licenseFile.Load(licenseFile.Location, true);
	            }
	            license = SecureLicenseProvider.ValidateLicenses(context, licenseFile.Licenses, false, delayedLicenses);
	        }
	        finally
	        {
	            if (license == null)
	            {
	                context.ReportError("E_NoCompiledLicenses", null, null, ErrorSeverity.Low, new object[0]);
	            }
	        }
	        return license;
	    }

	    /// <summary>
	    /// Returns the value of the first key whose version-stripped form equals the stripped type
	    /// name, ignoring case. The order among several matches follows the Hashtable's
	    /// enumeration.
	    /// </summary>
	    private static string FindByNameWithoutVersion(Hashtable savedKeys, string typeName)
	    {
	        typeName = SecureLicenseProvider.StripVersion(typeName);
	        foreach (string key in savedKeys.Keys)
	        {
	            if (string.Compare(SecureLicenseProvider.StripVersion(key), typeName, true, CultureInfo.InvariantCulture) == 0)
	            {
	                return savedKeys[key] as string;
	            }
	        }
	        return null;
	    }

	    private static string StripVersion(string typeName)
	    {
	        int versionIndex = typeName.IndexOf("Version=");
	        if (versionIndex == -1)
	        {
	            return typeName;
	        }
	        int endIndex = typeName.IndexOf(',', versionIndex);
	        if (endIndex == -1)
	        {
	            return typeName.Substring(0, versionIndex - 2);
	        }
	        return typeName.Remove(versionIndex - 2, endIndex - versionIndex + 2);
	    }

	    /// <summary>
	    /// Expects the resource to deserialize to an object array whose first element is a string
	    /// equal to expectedKey and whose second is the Hashtable of license data. Anything else
	    /// yields null, which the caller records as the no-license marker.
	    /// </summary>
	    private static Hashtable ReadLicensesResource(Stream stream, string expectedKey)
	    {
	        System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
	        object obj = formatter.Deserialize(stream);
	        object[] array = obj as object[];
	        if (array != null && array[0] is string && (string)array[0] == expectedKey)
	        {
	            return array[1] as Hashtable;
	        }
	        return null;
	    }

	    /// <summary>
	    /// Joins two headed sections: the text from Toolbox.smethod_31 under the system-info
	    /// heading, then the text from Toolbox.smethod_32 under the assemblies heading, each
	    /// heading followed by a dashed rule and a blank line.
	    /// </summary>
	    [EditorBrowsable(EditorBrowsableState.Never)]
	    public static string GetSystemInfoReport()
	    {
	        StringBuilder stringBuilder = new StringBuilder();
	        stringBuilder.Append(ResourceStrings.GetString("M_SystemInfo", new object[0]));
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append("--------------------------------------------------");
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append(Toolbox.smethod_31());
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append(ResourceStrings.GetString("M_Assemblies", new object[0]));
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append("--------------------------------------------------");
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append(Environment.NewLine);
	        stringBuilder.Append(Toolbox.smethod_32());
	        return stringBuilder.ToString();
	    }

	    /// <summary>
	    /// If CacheLock is free, or already held by this thread, the flush runs now. If another
	    /// thread holds it, for example during a validation, the flush runs asynchronously through
	    /// BeginInvoke, so the caller does not block.
	    /// </summary>
	    public static void FlushCache()
	    {
	        if (!Monitor.TryEnter(SecureLicenseProvider.CacheLock))
	        {
	            MethodInvoker methodInvoker = new MethodInvoker(SecureLicenseProvider.FlushCacheCore);
	            methodInvoker.BeginInvoke(null, null);
	        }
	        else
	        {
	            Monitor.Exit(SecureLicenseProvider.CacheLock);
	            SecureLicenseProvider.FlushCacheCore();
	        }
	    }

	    /// <summary>
	    /// Entries are copied and the cache cleared under the lock, then handed to DisposeEntries,
	    /// which disposes them.
	    /// </summary>
	    private static void FlushCacheCore()
	    {
	        ArrayList entries = new ArrayList();
	        lock (SecureLicenseProvider.CacheLock)
	        {
	            entries.AddRange(SecureLicenseProvider.licenseCache);
	            SecureLicenseProvider.licenseCache.Clear();
	        }
	        SecureLicenseProvider.DisposeEntries(entries);
	    }

	    /// <summary>
	    /// Same lock-probing pattern as FlushCache. A null type removes nothing.
	    /// </summary>
	    public static void RemoveFromCache(Type type)
	    {
	        if (!Monitor.TryEnter(SecureLicenseProvider.CacheLock))
	        {
	            SecureLicenseProvider.TypeRemovalHandler handler = new SecureLicenseProvider.TypeRemovalHandler(SecureLicenseProvider.RemoveFromCacheCore);
	            handler.BeginInvoke(type, null, null);
	        }
	        else
	        {
	            Monitor.Exit(SecureLicenseProvider.CacheLock);
	            SecureLicenseProvider.RemoveFromCacheCore(type);
	        }
	    }

	    /// <summary>
	    /// Removes entries whose key starts with the type's full name, the type's assembly name
	    /// followed by its full name, or the assembly name written twice followed by ".*". For
	    /// Ns.Widget in assembly N, these prefixes are "Ns.Widget", "NNs.Widget" and "NN.*".
	    /// </summary>
	    private static void RemoveFromCacheCore(Type type)
	    {
	        if (type == null)
	        {
	            return;
	        }
	        string assemblyName = AssemblyHelper.GetNameWithoutVersion(type.Assembly);
	        string typeKey = assemblyName + type.FullName;
	        string assemblyKey = assemblyName + assemblyName + ".*";
	        string fullName = type.FullName;
	        ArrayList entries = new ArrayList();
	        lock (SecureLicenseProvider.CacheLock)
	        {
	            foreach (DictionaryEntry dictionaryEntry in SecureLicenseProvider.licenseCache)
	            {
	                string key = dictionaryEntry.Key as string;
	                if (key.StartsWith(fullName) || key.StartsWith(typeKey) || key.StartsWith(assemblyKey))
	                {
	                    entries.Add(dictionaryEntry);
	                }
	            }

	            foreach (DictionaryEntry dictionaryEntry in entries)
	            {
	                SecureLicenseProvider.licenseCache.Remove(dictionaryEntry.Key);
	            }
	        }
	        SecureLicenseProvider.DisposeEntries(entries);
	    }

	    /// <summary>
	    /// For each removed license it calls method_38(false) and ResetRuntimeState, then waits up
	    /// to 10000 ms for every session in its arrayList_0 to finish delayed work, recording
	    /// E_CacheReset, and finally disposes the license.
	    /// </summary>
	    private static void DisposeEntries(ArrayList entries)
	    {
	        lock (SecureLicenseProvider.CacheLock)
	        {
	            foreach (DictionaryEntry dictionaryEntry in entries)
	            {
	                SecureLicense license = dictionaryEntry.Value as SecureLicense;
	                license.method_38(false);
	                license.ResetRuntimeState();
	                if (license.arrayList_0 != null)
	                {
	                    ArrayList sessions = new ArrayList();
	                    lock (SecureLicenseProvider.CacheLock)
	                    {
	                        sessions.AddRange(license.arrayList_0);
	                        license.arrayList_0.Clear();
	                    }
	                    foreach (LicenseSession session in sessions)
	                    {
	                        session.WaitForDelayed(10000, new ValidationRecord("E_CacheReset", null, null, ErrorSeverity.Low, new object[0]), null);
	                    }
	                }
	                license.Dispose();
	            }
	        }
	    }

	    /// <summary>
	    /// Same lock-probing pattern as FlushCache, running RemoveLicenseCore now or
	    /// asynchronously.
	    /// </summary>
	    public static void RemoveLicense(SecureLicense license)
	    {
	        if (!Monitor.TryEnter(SecureLicenseProvider.CacheLock))
	        {
	            SecureLicenseProvider.LicenseRemovalHandler handler = new SecureLicenseProvider.LicenseRemovalHandler(SecureLicenseProvider.RemoveLicenseCore);
	            handler.BeginInvoke(license, null, null);
	        }
	        else
	        {
	            Monitor.Exit(SecureLicenseProvider.CacheLock);
	            SecureLicenseProvider.RemoveLicenseCore(license);
	        }
	    }

	    private static void RemoveLicenseCore(SecureLicense license)
	    {
	        ArrayList entries = new ArrayList();
	        lock (SecureLicenseProvider.CacheLock)
	        {
	            foreach (DictionaryEntry dictionaryEntry in SecureLicenseProvider.licenseCache)
	            {
	                SecureLicense cached = dictionaryEntry.Value as SecureLicense;
	                // A cached entry matches when it has the same serial number and the same file
	                // location, or the same license id. All matching entries, under whatever key,
	                // are removed and disposed.
	                if ((cached.SerialNumber == license.SerialNumber && cached.LicenseFile.Location == license.LicenseFile.Location) || cached.LicenseId == license.LicenseId)
	                {
	                    entries.Add(dictionaryEntry);
	                }
	            }
	            foreach (DictionaryEntry dictionaryEntry in entries)
	            {
	                SecureLicenseProvider.licenseCache.Remove(dictionaryEntry.Key);
	            }
	        }
	        SecureLicenseProvider.DisposeEntries(entries);
	    }

	    /// <summary>
	    /// Checks the type key first and then the assembly wildcard key, built the same way as in
	    /// GrantLicense. A hit is re-granted, and a license that no longer grants, or whose grant
	    /// throws, is disposed and dropped from the cache.
	    /// </summary>
	    private static SecureLicense GetCachedLicense(LicenseSession context)
	    {
	        SecureLicense license = null;
	        string prefix = null;
	        string cacheKey = null;
	        prefix = ((context.Instance == null || context.Instance.GetType() == context.LicensedType) ? null : AssemblyHelper.GetNameWithoutVersion(context.Instance.GetType().Assembly));
	        cacheKey = prefix + context.LicensedType.FullName;
	        lock (SecureLicenseProvider.CacheLock)
	        {
	            license = (SecureLicenseProvider.licenseCache[cacheKey] as SecureLicense);
	            if (license == null)
	            {
	                cacheKey = prefix + AssemblyHelper.GetNameWithoutVersion(context.LicensedType.Assembly) + ".*";
	                license = (SecureLicenseProvider.licenseCache[cacheKey] as SecureLicense);
	            }
	        }
	        // Cached licenses without a signature, and disposed ones, are ignored, so FindLicense
	        // goes on to the other sources.
	        if (license != null && license.Signature != null && !license.IsDisposed)
	        {
	            SecureLicense result;
	            try
	            {
	                SecureLicense granted = SecureLicenseProvider.GrantLicense(context, license);
	                if (granted == null)
	                {
	                    license.bool_4 = false;
	                    license.Dispose();
	                    SecureLicenseProvider.licenseCache.Remove(cacheKey);
	                }
	                result = granted;
	            }
	            catch
	            {
	                lock (SecureLicenseProvider.CacheLock)
	                {
	                    license.bool_4 = false;
	                    license.Dispose();
	                    SecureLicenseProvider.licenseCache.Remove(cacheKey);
	                }
	                result = null;
	            }
	            return result;
	        }
	        return null;
	    }

	    /// <summary>
	    /// Registers a license to be tried for a type before files are searched. Only creating a
	    /// type's list is done under the lock. Insert(0) puts the newest suggestion first, so it is
	    /// validated before older ones.
	    /// </summary>
	    public static void RegisterSuggestion(Type type, SecureLicense license)
	    {
	        if (type == null)
	        {
	            throw new ArgumentNullException("type");
	        }
	        if (license == null)
	        {
	            throw new ArgumentNullException("license");
	        }
	        string fullName = type.FullName;
	        List<SecureLicense> list;
	        if (!SecureLicenseProvider.suggestions.TryGetValue(fullName, out list))
	        {
	            lock (SecureLicenseProvider.CacheLock)
	            {
	                if (!SecureLicenseProvider.suggestions.TryGetValue(fullName, out list))
	                {
	                    list = new List<SecureLicense>();
	                    SecureLicenseProvider.suggestions[fullName] = list;
	                }
	            }
	        }
	        list.Insert(0, license);
	    }

	    /// <summary>
	    /// Tries the suggestions for the licensed type's full name in a trial pass. Non-trials are
	    /// validated in order and locked trials after them, and a miss is reported as
	    /// E_NoLicensesFound naming the suggestion cache.
	    /// </summary>
	    private static SecureLicense FindSuggestedLicense(LicenseSession context, ArrayList delayedLicenses)
	    {
	        if (context == null)
	        {
	            throw new ArgumentNullException("context");
	        }
	        Type licensedType = context.LicensedType;
	        string fullName = licensedType.FullName;
	        List<SecureLicense> list;
	        if (!SecureLicenseProvider.suggestions.TryGetValue(fullName, out list))
	        {
	            context.ReportError("E_NoLicensesFound", null, null, ErrorSeverity.Low, new object[]
	            {
	                ResourceStrings.GetString("M_SuggestionCache", new object[0])
	            });
	            return null;
	        }
	        SecureLicense license = SecureLicenseProvider.ValidateLicenses(context, list, true, delayedLicenses);
	        if (license == null)
	        {
	            context.ReportError("E_NoLicensesFound", null, null, ErrorSeverity.Low, new object[]
	            {
	                ResourceStrings.GetString("M_SuggestionCache", new object[0])
	            });
	        }
	        return license;
	    }

	    /// <summary>
	    /// Delegates to method_9 on ResourceStrings.Resources with the assembly and resource name.
	    /// </summary>
	    public static bool HasResource(Assembly assembly, string name)
	    {
	        return ResourceStrings.Resources.method_9(assembly, name);
	    }

	    /// <summary>
	    /// Marked obsolete with error set to true, so any call fails to compile, and the body
	    /// throws NotSupportedException regardless.
	    /// </summary>
	    [Obsolete("No longer supported. See http://issues.example/issue/DLX-473", true)]
	    public static void UnsupportedCustomAlgorithm(Assembly assembly, CodeAlgorithm algorithm, object state, string name, string data)
	    {
	        throw new NotSupportedException("Custom algorithms are no longer supported: http://issues.example/issue/DLX-473");
	    }

		/// <summary>
		/// Signature shared by the validators RunValidation can run. args carries each entry
		/// point's extra inputs, such as the limit and form id, or the license and the codes list.
		/// </summary>
		private delegate SecureLicense LicenseValidator(LicenseSession context, object[] args);

	    /// <summary>
	    /// Carries one RunValidation call for RunValidationLocked's non-STA path.
	    /// DontRetryWorkOnFailed is set on it, and its results are read only after method_1
	    /// returns.
	    /// </summary>
	    private class ValidationWorker : ThreadWorkerBase
	    {
	        public ValidationWorker(object instance, Type type, LicenseSettings requestInfo, LicenseContext licenseContext, StackTrace stackTrace, SecureLicenseProvider.LicenseValidator method, Object[] args)
	        {
	            this.instance = instance;
	            this.type = type;
	            this.requestInfo = requestInfo;
	            this.licenseContext = licenseContext;
	            this.stackTrace = stackTrace;
	            this.args = args;
	            this.validator = method;
	            DontRetryWorkOnFailed = true;
	        }

	        /// <summary>
	        /// Re-enters RunValidation with the same arguments and stores the license or the
	        /// exception, so the caller can rethrow the failure on its own thread.
	        /// </summary>
	        protected override void vmethod_0()
	        {
	            try
	            {
	                license = SecureLicenseProvider.RunValidation(instance, type, requestInfo, licenseContext, stackTrace, validator, args);
	            }
	            catch (Exception ex)
	            {
	                exception = ex;
	            }
	        }

	        public Exception Exception
	        {
	            get
	            {
	                return exception;
	            }
	        }

	        public SecureLicense License
	        {
	            get
	            {
	                return license;
	            }
	        }

	        private object instance;
	        private Type type;
	        private LicenseSettings requestInfo;
	        private LicenseContext licenseContext;
	        private StackTrace stackTrace;
	        private Object[] args;
	        private SecureLicenseProvider.LicenseValidator validator;
	        private Exception exception;
	        private SecureLicense license;
	    }

    	private delegate void TypeRemovalHandler(Type type);

		private delegate void LicenseRemovalHandler(SecureLicense license);

		/// <summary>
		/// Guards the license cache, the compiled-license and suggestion tables as they are
		/// created, dispatcher startup, and every validator run in RunValidationLocked. It is
		/// public, so outside code can lock on it too.
		/// </summary>
		public static readonly object CacheLock = new object();
		public static readonly object StateLock = new object();
		/// <summary>
		/// Set once shutdown begins and exposed through ShouldPerformFinalCleanup.
		/// </summary>
		private static bool performFinalCleanup = false;
		/// <summary>
		/// Created by EnsureDispatcher; until then it is null, and it holds PendingCallback values.
		/// </summary>
		private static Queue callbackQueue;
		/// <summary>
		/// Maps the keys built by GrantLicense (optional instance assembly prefix plus type name,
		/// or assembly name plus ".*") to granted licenses.
		/// </summary>
		private static Hashtable licenseCache = new Hashtable();
		/// <summary>
		/// Maps an assembly CodeBase to its parsed licenses Hashtable, or to a plain object marker
		/// when the assembly has no usable licenses resource.
		/// </summary>
		private static Hashtable compiledLicenses = new Hashtable();
		/// <summary>
		/// Starts unsignalled, and EnqueueCallback sets it to wake DispatchLoop.
		/// </summary>
		private static AutoResetEvent callbackSignal = new AutoResetEvent(false);
		/// <summary>
		/// Keyed by type full name, each list holding the newest suggestion first.
		/// </summary>
		private static Dictionary<string, List<SecureLicense>> suggestions = new Dictionary<string, List<SecureLicense>>();

	}
}
