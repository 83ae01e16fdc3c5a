/*
 * Holds the GUI's persisted settings as one lazily created instance, which XmlSerializer reads
 * from and writes to an XML file in the user configuration directory. The first GetConfiguration
 * call loads the file if it exists and uses GetDefaultConfiguration when it is absent. When
 * loading fails it shows an error, replaces the instance with defaults and overwrites the file.
 * Forms register through RegisterForm to keep their state in SavedForms, and Save serializes the
 * whole instance back, retrying while the file is locked.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using CodeSmith.Engine;
using CodeSmith.Engine.Utility;
using Microsoft.Win32;

namespace CodeSmith.Gui
{
    /// <summary>
    /// The root name, together with the element names on each property, fixes the file format, so
    /// changing any of them stops existing files from loading as before.
    /// </summary>
    [XmlRoot("codeSmithGui")]
    public class Configuration
    {
        /// <summary>
        /// Shared instance returned by GetConfiguration; it stays null until the first call.
        /// </summary>
        static Configuration _instance = null;

        public static Configuration GetConfiguration()
        {
            if (_instance == null)
            {
                //see if we can get our configuration
                if (File.Exists(GetConfigurationFileName()))
                {
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(GetConfigurationFileName(), FileMode.Open, FileAccess.Read, FileShare.Read);

                        //could possible get out of memory exception, so we better catch it!
                        XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                        // XmlSerializer builds the object through the public parameterless
                        // constructor, so any setting missing from the file keeps its field
                        // initializer value.
                        _instance = (Configuration)serializer.Deserialize(fs);

                        // The stored path is lowercased and searched for the decrypted text, and
                        // any match clears it to empty. An exception thrown here falls into the
                        // same catch as a read failure.
                        if (_instance.EditApplication.ToLower().IndexOf(StringDecryptor.Decrypt("ᓌᓘᓍᓎᓜᓖᓒᓝᓑᓜᓝᓞᓍᓒᓘᒗᓎᓡᓎ")) >= 0)
                        {
                            _instance.EditApplication = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorDialog.Show(null, StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑ"), GetConfigurationFileName() + StringDecryptor.Decrypt("ᑶᑳᑶᑳᒽᓑᓎᓛᓎᒉᓠᓊᓜᒉᓊᓗᒉᓎᓛᓛᓘᓛᒉᓕᓘᓊᓍᓒᓗᓐᒉᓢᓘᓞᓛᒉᓌᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒉᓏᓒᓕᓎᒗ"), ex.ToString());

                        // The fallback is written back straight away, so a file that fails to load
                        // is overwritten by defaults instead of failing again on every start.
                        _instance = GetDefaultConfiguration();
                        // The file read is closed first, as Save reopens the same path to write.
                        if (fs != null) fs.Close();
                        _instance.Save();
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                    }
                }
                else
                {
                    // A missing file yields defaults that reach disk only when Save is next
                    // called.
                    _instance = GetDefaultConfiguration();
                }
            }

            return _instance;
        } // GetConfiguration

        public static Configuration GetDefaultConfiguration()
        {
            Configuration configuration = new Configuration();

            // When GetApplicationDirectory returns empty, this name is used as a relative path.
            string templateDirectory = GetApplicationDirectory() + StringDecryptor.Decrypt("ᒼᓊᓖᓙᓕᓎᒽᓎᓖᓙᓕᓊᓝᓎᓜ");
            // Joins the major and minor version with a one-character separator; for example, 2 and
            // 6 become 2, the separator, then 6. The result is substituted into the format string
            // for the folder's second argument.
            string sDir = Engine.VersionCheck.GetCurrentVersion().Major.ToString() + StringDecryptor.Decrypt("ᒗ") + Engine.VersionCheck.GetCurrentVersion().Minor.ToString();
            CodeTemplateFolderInfo standard = new CodeTemplateFolderInfo(templateDirectory, string.Format(StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑᒉᓤᒙᓦᒉᒼᓊᓖᓙᓕᓎᓜ"), sDir), true);
            standard.Expanded = true;
            configuration.TemplateFolders.Add(standard);

            // Two default exclusion entries; a loaded file keeps whatever list it saved instead.
            configuration.GlobalExclusionList.Add(StringDecryptor.Decrypt("ᒘᒬᒿᒼ"));
            configuration.GlobalExclusionList.Add(StringDecryptor.Decrypt("ᒘᒗᓜᓟᓗ"));

            return configuration;
        } // GetDefaultConfiguration

        /// <summary>
        /// The engine's folders, each with a closing separator, as the names here are joined onto
        /// them; an application directory the engine can't resolve is empty.
        /// </summary>
        private static string GetApplicationDirectory()
        {
            try
            {
                return CodeSmith.Engine.Configuration.Instance.ApplicationDirectory + Path.DirectorySeparatorChar;
            }
            catch (ApplicationException)
            {
                return string.Empty;
            }
        }

        private static string GetUserConfigurationDirectory()
        {
            // Unlike GetApplicationDirectory, this has no fallback, so any exception from the
            // engine property propagates to the caller.
            return CodeSmith.Engine.Configuration.UserConfigurationDirectory + Path.DirectorySeparatorChar;
        }

        private static string GetConfigurationFileName()
        {
            // Loading and saving both use this path, so they always target the same file.
            return GetUserConfigurationDirectory() + StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑᒰᓞᓒᒗᓌᓘᓗᓏᓒᓐ");
        } // GetConfigurationFileName

        public Configuration()
        {
        } // Configuration

        private ArrayList _savedForms = new ArrayList();
        private ArrayList _templateFolders = new ArrayList();
        /// <summary>
        /// A new or default configuration waits 15 days before its first version check; a loaded
        /// file replaces this with its stored date.
        /// </summary>
        private DateTime _versionCheckDate = DateTime.Now.AddDays(15);
        private StringCollection _globalExclusionList = new StringCollection();
        private string _editApplication = string.Empty;
        private bool _editApplicationConfirmed = false;
        private ExplorerViewMode _viewMode = ExplorerViewMode.Folder;
        private bool _checkFileAssociations = true;
        private bool _topMost = false;
        /// <summary>
        /// Both widths start at zero and keep that value until one is stored.
        /// </summary>
        private int _codeTemplatePanelWidth = 0;
        private int _outputExpandedWidth = 0;
        private string _bugReportEmailAddress = string.Empty;

        [XmlArray("globalExclusionList"), XmlArrayItem("exclude", typeof(string))]
        public StringCollection GlobalExclusionList
        {
            get { return _globalExclusionList; }
            set { _globalExclusionList = value; }
        } // GlobalExclusionList

        [XmlElement("outputExpandedWidth")]
        public int OutputExpandedWidth
        {
            get { return _outputExpandedWidth; }
            set { _outputExpandedWidth = value; }
        } // OutputExpandedWidth

        [XmlElement("codeTemplatePanelWidth")]
        public int CodeTemplatePanelWidth
        {
            get { return _codeTemplatePanelWidth; }
            set { _codeTemplatePanelWidth = value; }
        } // CodeTemplatePanelWidth

        [XmlElement("bugReportEmailAddress")]
        public string BugReportEmailAddress
        {
            get { return _bugReportEmailAddress; }
            set { _bugReportEmailAddress = value; }
        }

        [XmlElement("editApplication")]
        public string EditApplication
        {
            get { return _editApplication; }
            set { _editApplication = value; }
        } // EditApplication

        public string GetDefaultEditApplication()
        {
            // When no application directory can be resolved, the user is asked for the
            // installation folder. A folder containing the expected executable is written to the
            // registry, another choice shows an error, and Cancel does nothing.
            if (GetApplicationDirectory().Trim().Length == 0)
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();

                dialog.Description = StringDecryptor.Decrypt("ᒼᓎᓕᓎᓌᓝᒉᒬᓘᓍᓎᒼᓖᓒᓝᓑᒉᒲᓗᓜᓝᓊᓕᓕᓊᓝᓒᓘᓗᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢᒣ");

                DialogResult result = dialog.ShowDialog();


                // SelectedPath is concatenated with the name directly, with no separator added
                // here.
                if (result == DialogResult.OK && File.Exists(dialog.SelectedPath + StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑᒗᓎᓡᓎ")))
                {
                    using (RegistryKey key = RegistryUtil.Key)
                        RegistryUtil.SetString(key, "Installer", "ApplicationDirectory", dialog.SelectedPath);
                }
                else if (result == DialogResult.OK)
                {
                    MessageBox.Show(StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑᒗᓎᓡᓎᒉᓠᓊᓜᒉᓗᓘᓝᒉᓏᓘᓞᓗᓍᒉᓒᓗᒉᓝᓑᓎᒉᓜᓎᓕᓎᓌᓝᓎᓍᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒗ"), StringDecryptor.Decrypt("ᒼᓎᓕᓎᓌᓝᒉᒬᓘᓍᓎᒼᓖᓒᓝᓑᒉᒲᓗᓜᓝᓊᓕᓕᓊᓝᓒᓘᓗᒉᒭᓒᓛᓎᓌᓝᓘᓛᓢ"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // The path is rebuilt from GetApplicationDirectory after any prompt; if that is still
            // empty, only the file name is returned.
            return GetApplicationDirectory() + StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑᒼᓝᓞᓍᓒᓘᒗᓎᓡᓎ");
        } // GetDefaultEditApplication

        [XmlElement("editApplicationConfirmed")]
        public bool EditApplicationConfirmed
        {
            get { return _editApplicationConfirmed; }
            set { _editApplicationConfirmed = value; }
        } // EditApplicationConfirmed

        [XmlElement("checkFileAssociations")]
        public bool CheckFileAssociations
        {
            get { return _checkFileAssociations; }
            set { _checkFileAssociations = value; }
        } // CheckFileAssociations

        [XmlElement("topMost")]
        public bool TopMost
        {
            get { return _topMost; }
            set { _topMost = value; }
        } // TopMost

        public void IncrementVersionCheckDate()
        {
            // The new date counts from now rather than from the old date, so an overdue check is
            // never rescheduled into the past.
            _versionCheckDate = DateTime.Now.AddDays(15);
        } // IncrementVersionCheckDate

        [XmlElement("versionCheckDate")]
        public DateTime VersionCheckDate
        {
            get { return _versionCheckDate; }
            set { _versionCheckDate = value; }
        } // VersionCheckDate

        /// <summary>
        /// The XmlArrayItem types let the serializer read and write the untyped ArrayList entries.
        /// </summary>
        [XmlArray("templateFolders"), XmlArrayItem("folder", typeof(CodeTemplateFolderInfo))]
        public ArrayList TemplateFolders
        {
            get { return _templateFolders; }
            set { _templateFolders = value; }
        } // TemplateFolders

        [XmlElement("viewMode")]
        public ExplorerViewMode ViewMode
        {
            get { return _viewMode; }
            set { _viewMode = value; }
        } // ViewMode

        /// <summary>
        /// Linear search by key: a matching saved entry gets the live form attached, and otherwise
        /// a new FormSaver is added, so this method never adds a second entry for a key.
        /// </summary>
        public void RegisterForm(string key, Form form)
        {
            for (int i = 0; i < SavedForms.Count; i++)
            {
                if (((FormSaver)SavedForms[i]).Key == key)
                {
                    ((FormSaver)SavedForms[i]).AttachForm(form);
                    return;
                }
            }

            SavedForms.Add(new FormSaver(key, form));
        } // RegisterForm

        [XmlArray("savedForms"), XmlArrayItem("form", typeof(FormSaver))]
        public ArrayList SavedForms
        {
            get { return _savedForms; }
            set { _savedForms = value; }
        } // SavedForms

        public void Save()
        {
            // The lock stops two Save calls on this instance from writing at once.
            lock (this)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                FileStream fs = null;

                int tries = 0;
                while (true)
                {
                    try
                    {
                        // FileMode.Create truncates an existing file, so the whole configuration
                        // is rewritten each time.
                        fs = new FileStream(GetConfigurationFileName(), FileMode.Create, FileAccess.Write, FileShare.None);
                        serializer.Serialize(fs, this);
                        break;
                    }
                    catch (IOException ex)
                    {
                        tries++;
                        // An IOException, such as the file being in use, is retried: tries 1 to 5
                        // wait 500 ms and loop again. The sixth failure, after about 2.5 s of
                        // waiting in total, shows the error and gives up.
                        if (tries <= 5)
                        {
                            System.Threading.Thread.Sleep(500);
                            continue;
                        }

                        ErrorDialog.Show(null, StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑ"), GetConfigurationFileName() + StringDecryptor.Decrypt("ᑶᑳᑶᑳᒽᓑᓎᓛᓎᒉᓠᓊᓜᒉᓊᓗᒉᓎᓛᓛᓘᓛᒉᓜᓊᓟᓒᓗᓐᒉᓢᓘᓞᓛᒉᓌᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒉᓏᓒᓕᓎᒗ"), ex.ToString());
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is reported at once, without retrying.
                        ErrorDialog.Show(null, StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑ"), GetConfigurationFileName() + StringDecryptor.Decrypt("ᑶᑳᑶᑳᒽᓑᓎᓛᓎᒉᓠᓊᓜᒉᓊᓗᒉᓎᓛᓛᓘᓛᒉᓜᓊᓟᓒᓗᓐᒉᓢᓘᓞᓛᒉᓌᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒉᓏᓒᓕᓎᒗ"), ex.ToString());
                        break;
                    }
                    finally
                    {
                        // Closes each attempt's stream, including the successful one after break.
                        if (fs != null)
                            fs.Close();
                    }
                }
            }
        } // Save
    } // Configuration
}
