/*
 * Static access point through which the package reaches Visual Studio's automation object and its
 * own services. Most accessors create or fetch their object on first read and return the cached
 * one afterwards. Package is assigned from outside, and ServiceProvider exposes that same package
 * as an IServiceProvider. The code-generation domain is tied to the IDE lifetime: when it is first
 * created, a handler is subscribed to the shutdown event.
 */
namespace CodeSmith.VisualStudio.Package.Services
{
    using System;

    using CodeSmith.Engine;

    using EnvDTE;

    /// <summary>
    /// Sealed, with a private constructor, so the class is used only through its static members.
    /// </summary>
    public sealed class ServiceFactory
    {
        #region Static Fields

        private static DTE _application;
        private static CodeSmithPackage _package;
        private static LoggingService _loggingService;
        private static ProjectService _projectService;
        private static StatusService _statusService;
        private static CodeSmithDomainFactory _codeSmithDomain;
        
        #endregion

        #region Constructors and Destructors

        private ServiceFactory()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Fetched from the global service provider on first read; if the lookup yields null, the
        /// next read tries again.
        /// </summary>
        public static DTE Application
        {
            get
            {
                if (ServiceFactory._application == null)
                    ServiceFactory._application = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE)) as DTE;

                return ServiceFactory._application;
            }
        }

        public static CodeSmithPackage Package
        {
            get
            {
                return ServiceFactory._package;
            }
            set
            {
                ServiceFactory._package = value;
            }
        }

        /// <summary>
        /// Returns the package field, so it stays null until Package has been set; StatusService
        /// relies on it to find the status bar.
        /// </summary>
        public static IServiceProvider ServiceProvider
        {
            get
            {
                return ServiceFactory._package;
            }
        }

        public static LoggingService Logging
        {
            get
            {
                if (_loggingService == null)
                    _loggingService = new LoggingService();

                return _loggingService;
            }
        }

        public static ProjectService ProjectService
        {
            get
            {
                if (_projectService == null)
                    _projectService = new ProjectService();

                return _projectService;
            }
        }

        public static StatusService Status
        {
            get
            {
                if (_statusService == null)
                    _statusService = new StatusService();

                return _statusService;
            }
        }
        /// <summary>
        /// The application domain of the package's generators and dialogs, created on first use
        /// and disposed when Visual Studio shuts down.
        /// </summary>
        public static CodeSmithDomainFactory CodeSmithDomain
        {
            get
            {
                // The shutdown handler is attached only at creation and only when the DTE is
                // available at that moment.
                if (_codeSmithDomain == null)
                {
                    _codeSmithDomain = new CodeSmithDomainFactory("VisualStudioCodeSmithDomain");
                    if (Application != null)
                        Application.Events.DTEEvents.OnBeginShutdown += DTEEvents_OnBeginShutdown;
                }

                return _codeSmithDomain;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Disposes the domain when Visual Studio begins shutting down; does nothing if the domain
        /// was never created.
        /// </summary>
        private static void DTEEvents_OnBeginShutdown()
        {
            if (_codeSmithDomain == null)
                return;

            _codeSmithDomain.Dispose();
        }

        #endregion
    }
}
