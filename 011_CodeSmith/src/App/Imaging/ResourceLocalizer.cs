/*
 * Looks up localized strings by key in the embedded .resources of assemblies, first those found on
 * a call stack and then those added through RegisterAssembly. It caches one ResourceManager, or a
 * not-found marker, per assembly hash code. The public GetString strips a leading '#' and consults
 * the stack trace of SecureLicenseManager.CurrentContext when there is one, then the caller's own
 * stack. LocalizeObject and LocalizeControl walk object graphs or control trees and replace
 * '#'-prefixed strings through GetString, keeping a visited list so no object is processed twice.
 * A key that resolves nowhere comes back as the key itself, formatted with the arguments when any
 * are given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using CodeSmith.Engine.Licensing;

namespace ZaltaVex.Licensing.v5
{
    internal sealed class ResourceLocalizer
    {
        /// <summary>
        /// Base resource name tried first in every assembly; only the one-argument constructor sets
        /// it, and RegisterAssembly falls back to it when no root namespace is given.
        /// </summary>
        private string _resourceName;
        /// <summary>
        /// Maps an assembly hash code to its ResourceManager, or to a plain object meaning the
        /// assembly has no matching resources, so that assembly is not scanned again.
        /// </summary>
        private Hashtable _cachedResourceManagers = new Hashtable();
        /// <summary>
        /// Assemblies added by RegisterAssembly, searched in order only after the stack frames have
        /// yielded nothing.
        /// </summary>
        private readonly List<Assembly> _assemblies = new List<Assembly>();

        public ResourceLocalizer()
        {
        }

        public ResourceLocalizer(string resourceName)
        {
            _resourceName = resourceName;
        }

        public string ResourceName
        {
            get { return _resourceName; }
        }

        /// <summary>
        /// Returns null for a null key. The context lookup is made without arguments so that a
        /// not-found result, which equals the key, can be told apart and the caller's stack tried
        /// next; a found string is formatted here instead.
        /// </summary>
        public string GetString(string name, bool includeStackTrace, params object[] args)
        {
            if (name == null)
                return null;

            Check.NotNull(_resourceName, "this.ResourceName");

            if (name == null)
                throw new ArgumentNullException("name");

            // strip off the '#' character if it is the first one
            if (name.Length > 0 && name[0] == '#')
                name = name.Substring(1);

            SecureLicenseContext context = SecureLicenseManager.CurrentContext;

            string result;

            if (context != null && context.StackTrace != null)
            {
                result = GetString(name, context.StackTrace, includeStackTrace, null);

                if (result != name)
                    return (args != null && args.Length > 0) ? String.Format(result, args) : result;
            }

            // skip 1 stack frames to get to the caller, include that assembly first
            var stackTrace = new StackTrace(1, false);

            return GetString(name, stackTrace, includeStackTrace, args);
        }

        /// <summary>
        /// A NullReferenceException raised anywhere in the lookup yields the key unchanged.
        /// </summary>
        private string GetString(string name, StackTrace stackTrace, bool includeStackTrace, object[] args)
        {
            try
            {
                return GetStringInternal(name, stackTrace, includeStackTrace, args);
            }
            catch (NullReferenceException)
            {
                return name;
            }
        }

        /// <summary>
        /// Without includeStackTrace only frame 0 is examined. With it, frames are walked from the
        /// outermost caller inward, so the outermost non-system assembly holding the key wins.
        /// Frame 0's assembly and its simple name are passed along as an extra resource name to try
        /// in each assembly.
        /// </summary>
        private string GetStringInternal(string name, StackTrace stackTrace, bool includeStackTrace, object[] args)
        {
            var stackFrames = stackTrace.GetFrames();

            if (stackTrace == null)
                return name;

            if (stackFrames == null)
                return name;

            int numFrames = (!includeStackTrace ? 1 : stackTrace.FrameCount);

            Assembly assembly = GetAssemblyFromStackFrame(stackFrames, 0);
            string assemblyName = GetAssemblyName(assembly);
            string result = name;

            // Holds hash codes of assemblies already tried, so an assembly appearing in several
            // frames is searched only once.
            ArrayList alreadyCheckedList = new ArrayList();

            for (int i = numFrames - 1; i >= 0; i--)
            {
                Assembly a = null;
                a = GetAssemblyFromStackFrame(stackFrames, i);

                if (a == null)
                    continue;
                if (alreadyCheckedList.Contains(a.GetHashCode()))
                    continue;
                alreadyCheckedList.Add(a.GetHashCode());

                string assemblyFullName = a.FullName;

                // skip system and MS assemblies
                if (a is AssemblyBuilder || a.GetType().Name == "InternalAssemblyBuilder" || assemblyFullName.StartsWith("mscorlib") || assemblyFullName.StartsWith("System") || assemblyFullName.StartsWith("Microsoft.") || assemblyFullName.StartsWith("vshost"))
                    continue;

                // A null result means the key is not in this assembly, and the loop moves on to
                // the next frame inward.
                result = GetStringFromAssembly(name, a, assembly, assemblyName, args);

                if (result != null)
                    return result;
            }

            foreach (var a in this._assemblies)
            {
                result = GetStringFromAssembly(name, a, assembly, assemblyName, args);

                if (result != null)
                    return result;
            }

            // Reached only when nothing matched; the key itself then serves as the format string,
            // e.g. key "Saved {0}" with args ["a.txt"] gives "Saved a.txt".
            if (name != null && args != null && args.Length > 0)
                return String.Format(name, args);  // handle resources that are just a format string

            return name;
        }

        /// <summary>
        /// Gets the ResourceManager from the cache, or else tries three base names in order: the
        /// configured resource name, the initial assembly's simple name when this is a different
        /// assembly, and this assembly's own simple name. A failed search caches a marker object so
        /// that later calls return null at once.
        /// </summary>
        private string GetStringFromAssembly(string name, Assembly assembly, Assembly initialAssembly, string initialAssemblyName, object[] args)
        {
            object o = _cachedResourceManagers[assembly.GetHashCode()];
            ResourceManager resourceManager;

            if (o == null)
            {
                resourceManager = GetResourceManager(_resourceName, assembly);

                // try the assembly of the control
                if (resourceManager == null && initialAssembly != null && initialAssembly != assembly)
                    resourceManager = GetResourceManager(initialAssemblyName, assembly);

                // lastly, try the assembly name
                if (resourceManager == null)
                    resourceManager = GetResourceManager(GetAssemblyName(assembly), assembly);

                if (resourceManager == null)
                {
                    _cachedResourceManagers[assembly.GetHashCode()] = new object();
                    return null;
                }
            }
            else
            {
                resourceManager = o as ResourceManager;
                if (resourceManager == null)
                    return null;
            }

            string s;

            try
            {
                // Every exception from the lookup, such as a missing satellite or manifest
                // resource, becomes null so the caller moves on to the next assembly; a stored
                // value equal to the key is treated as missing as well.
                s = resourceManager.GetString(name);
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }

            if (s == name || s == null)
                return null;

            if (args != null && args.Length > 0)
                return string.Format(s, args);

            return s;
        }

        /// <summary>
        /// Takes the simple name before the first comma of FullName and replaces spaces with
        /// underscores, e.g. "My App, Culture=neutral, ..." becomes "My_App".
        /// </summary>
        private static string GetAssemblyName(Assembly assembly)
        {
            string assemblyName = assembly.FullName;
            assemblyName = assemblyName.Substring(0, assemblyName.IndexOf(',')).Trim();
            return assemblyName.Replace(' ', '_');
        }

        /// <summary>
        /// Returns null when the index is out of range, the frame has no method or the method has
        /// no declaring type; any exception is swallowed.
        /// </summary>
        private static Assembly GetAssemblyFromStackFrame(StackFrame[] stackFrame, int index)
        {
            Assembly assembly = null;

            try
            {
                StackFrame frame = stackFrame[index];
                MethodBase method = frame.GetMethod();

                if (method != null && method.DeclaringType != null)
                    assembly = method.DeclaringType.Assembly;
            }
            catch
            {
            }

            return assembly;
        }

        /// <summary>
        /// Advances startIndex to the first frame whose assembly is known and is not the assembly
        /// containing this code, and returns that assembly; when there is none it returns null with
        /// startIndex equal to the frame count.
        /// </summary>
        private static Assembly GetNextAssembly(StackFrame[] stackFrames, ref int startIndex)
        {
            Assembly assembly = null;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            for (; startIndex < stackFrames.Length; startIndex++)
            {
                assembly = GetAssemblyFromStackFrame(stackFrames, startIndex);

                if (assembly != null && assembly != executingAssembly)
                    break;
            }

            if (startIndex >= stackFrames.Length)
                return null;

            return assembly;
        }

        /// <summary>
        /// Picks the first manifest resource whose name, minus its last ten characters (the length
        /// of ".resources"), ends with the given name, compared case-insensitively. For example
        /// "My.App.Strings.resources" with "Strings" gives the base name "My.App.Strings". The new
        /// manager is cached for the assembly right away, and null is returned when nothing
        /// matches.
        /// </summary>
        private ResourceManager GetResourceManager(string overrideResourceName, Assembly assembly)
        {
            ResourceManager resourceManager = null;

            foreach (string s in assembly.GetManifestResourceNames())
            {
                string resourceName = s;

                if (resourceName.Length - 10 < overrideResourceName.Length || string.Compare(resourceName, resourceName.Length - overrideResourceName.Length - 10, overrideResourceName, 0, overrideResourceName.Length, true) != 0)
                    continue;

                string mrsName = resourceName.Substring(0, resourceName.Length - 10);
                resourceManager = new ResourceManager(mrsName, assembly);
                _cachedResourceManagers[assembly.GetHashCode()] = resourceManager;
                break;
            }

            return resourceManager;
        }

        public void LocalizeObject(object obj, bool includeStackTrace, bool recursive, params object[] args)
        {
            var arrayList = new ArrayList();
            UpdateStringProperties(obj, includeStackTrace, recursive, arrayList, null, args);
        }

        /// <summary>
        /// The first pass rewrites public string fields and read-write string properties whose
        /// value is '#' followed by at least one character. The second pass runs only when
        /// recursive is set and descends into non-string reference-type members, swallowing any
        /// exception from reading them. LocalizeObject passes a null propName, so no type-name
        /// filter applies on that path.
        /// </summary>
        private void UpdateStringProperties(object obj, bool includeStackTrace, bool recursive, ArrayList arrayList, string propName, object[] args)
        {
            if (obj == null)
                return;

            // arrayList is the visited list shared across the whole walk; Contains compares with
            // Equals, so an object equal to one already seen is skipped.
            if (arrayList.Contains(obj))
                return;

            arrayList.Add(obj);

            Type type = obj.GetType();

            var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.GetProperty);
            object[] indices = new object[0];

            foreach (var member in members)
            {
                if (member is PropertyInfo pi)
                {
                    if (pi.PropertyType == typeof(string) && pi.CanWrite && pi.CanRead)
                    {
                        if (pi.GetValue(obj, indices) is string s && s.Length > 1 && s[0] == '#')
                        {
                            string orgValue = s.Substring(1);
                            s = GetString(orgValue, includeStackTrace, args);

                            // An unresolved key comes back without its '#', equal to orgValue, so
                            // the original '#'-prefixed value stays in place.
                            if (s != orgValue)
                                pi.SetValue(obj, s, indices);
                        }
                    }
                }
                else if (member is FieldInfo fi)
                {
                    if (fi.FieldType == typeof(string))
                    {
                        if (fi.GetValue(obj) is string s && s.Length > 1 && s[0] == '#')
                        {
                            string orgValue = s.Substring(1);
                            s = GetString(orgValue, includeStackTrace, args);

                            if (s != orgValue)
                                fi.SetValue(obj, s);
                        }
                    }
                }
            }

            if (!recursive)
                return;

            foreach (var member in members)
            {
                PropertyInfo pi = member as PropertyInfo;
                if (pi != null && pi.CanRead)
                {
                    if (!pi.PropertyType.IsValueType && pi.PropertyType != typeof(string))
                    {
                        try
                        {
                            object value = pi.GetValue(obj, indices);
                            ProcessProperty(includeStackTrace, arrayList, propName, args, value);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    var fi = member as FieldInfo;
                    if (fi == null)
                        continue;

                    if (!fi.FieldType.IsValueType && fi.FieldType != typeof(string))
                    {
                        try
                        {
                            object value = fi.GetValue(obj);
                            ProcessProperty(includeStackTrace, arrayList, propName, args, value);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An enumerable value, such as a collection or array, has each element walked; any other
        /// value is walked directly. When propName is set, a value is followed only if its own type
        /// or a base type has that simple name.
        /// </summary>
        private void ProcessProperty(bool includeStackTrace, ArrayList arrayList, string propName, object[] args, object value)
        {
            if (value is IEnumerable enumerable)
            {
                foreach (object item in enumerable)
                {
                    if (value == null)
                        continue;

                    if (propName == null || HasTypeMatch(value.GetType(), propName))
                        UpdateStringProperties(item, includeStackTrace, true, arrayList, propName, args);
                }
            }
            else
            {
                if (value == null)
                    return;
                if (propName == null || HasTypeMatch(value.GetType(), propName))
                    UpdateStringProperties(value, includeStackTrace, true, arrayList, propName, args);
            }
        }

        /// <summary>
        /// Walks the base-type chain comparing simple names and stops before System.Object; e.g. a
        /// Button type matches "Control" by way of ButtonBase.
        /// </summary>
        private static bool HasTypeMatch(Type type, string name)
        {
            while (type != null)
            {
                if (type.Name == name)
                    return true;

                type = type.BaseType;

                if (type == typeof(Object))
                    break;
            }

            return false;
        }

        /// <summary>
        /// Localizes the Text of the control, and the Prompt of a LicenseCodeTextBox, when they
        /// hold a '#' key; with recursive set it also walks child controls and ListView column
        /// headers.
        /// </summary>
        public void LocalizeControl(Control control, bool includeStackTrace, bool recursive, params object[] args)
        {
            var arrayList = new ArrayList();
            UpdateStrings(control, includeStackTrace, recursive, args, arrayList);
        }

        private void UpdateStrings(Control control, bool includeStackTrace, bool recursive, object[] args, ArrayList arrayList)
        {
            if (control == null)
                return;

            if (arrayList.Contains(control))
                return;

            // The key is looked up without its '#', and an unresolved key still replaces the text,
            // leaving it without the '#'.
            if (IsLocalizationKey(control.Text))
                control.Text = GetString(control.Text.Substring(1), includeStackTrace, args);

            if (control is LicenseCodeTextBox textBox && IsLocalizationKey(textBox.Prompt))
                textBox.Prompt = GetString(textBox.Prompt.Substring(1), includeStackTrace, args);

            if (recursive)
            {
                arrayList.Add(control);

                foreach (Control child in control.Controls)
                    UpdateStrings(child, includeStackTrace, true, args, arrayList);

                if (control is ListView listView)
                {
                    // Every header text goes through GetString without a key check; GetString
                    // drops a leading '#' itself, and text with no matching resource comes back
                    // minus that '#'.
                    foreach (ColumnHeader column in listView.Columns)
                        column.Text = GetString(column.Text, includeStackTrace, args);
                }
            }
        }

        /// <summary>
        /// True only for a '#' followed by at least one character, so a lone "#", an empty string
        /// or null is not a key.
        /// </summary>
        public static bool IsLocalizationKey(string s)
        {
            if (s != null && s.Length > 1 && s[0] == '#')
                return true;

            return false;
        }

        /// <summary>
        /// Searches the assembly for rootNamespace, or for the configured resource name when that
        /// is null. On success it caches the manager and appends the assembly to the fallback list;
        /// registering the same assembly twice adds it twice.
        /// </summary>
        public bool RegisterAssembly(Assembly assembly, string rootNamespace)
        {
            var resourceManager = GetResourceManager(rootNamespace ?? _resourceName, assembly);

            if (resourceManager != null)
            {
                _cachedResourceManagers[assembly.GetHashCode()] = resourceManager;
                _assemblies.Add(assembly);
                return true;
            }

            return false;
        }
    }
}
