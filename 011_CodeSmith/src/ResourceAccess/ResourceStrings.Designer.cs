namespace ResourceAccess {
    using System.Windows.Forms;
    using App.Imaging;
    
    /// <summary>
    ///   Gives access to the localized strings of the assembly.
    /// </summary>
    internal sealed class ResourceStrings {
        
        private static readonly ResourceLocalizer localizer = new ResourceLocalizer("CodeSmith.Engine.Properties.Resources");
        
        private ResourceStrings() {
        }
        
        /// <summary>
        ///   Returns the localizer used by this class.
        /// </summary>
        public static ResourceLocalizer Resources {
            get {
                return localizer;
            }
        }
        
        /// <summary>
        ///   Returns the localized string for the given name.
        /// </summary>
        public static string GetString(string name, params object[] param) {
            return localizer.GetString(name, true, param);
        }
        
        /// <summary>
        ///   Localizes the given object.
        /// </summary>
        public static void ApplyResource(object target, bool recursive, params object[] param) {
            localizer.LocalizeObject(target, true, recursive, param);
        }
        
        /// <summary>
        ///   Localizes the given control.
        /// </summary>
        public static void ApplyControlResource(Control control, bool recursive, params object[] param) {
            localizer.LocalizeControl(control, true, recursive, param);
        }
    }
}
