using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CodeSmith.Engine;
using Control = System.Windows.Forms.Control;
using CodeSmith.Engine.Compiler;
using CodeSmith.Insight.Client;
using NUnit.Framework;

namespace CodeSmith.Gui.Tests
{
	/// <summary>
	/// The folders the tests work in: the user configuration folder (the licence's and the GUI
	/// settings' folder), the engine's sample, maps and cache folders, and a folder of templates;
	/// the bug-report server stand-in; helpers to answer modal dialogs and to create the forms
	/// whose constructor holds the licence check behind it.
	/// </summary>
	[SetUpFixture]
	public class Fixture
	{
		private static readonly string[] EngineFolders = { "CodeSmithSampleDirectory", "CodeSmithMapsDirectory", "TemplateCacheDirectory", "PropertySetCacheDirectory" };
		private object[] _savedFolders;

		public static string Root { get; private set; }
		public static string User { get { return Path.Combine(Root, "user"); } }
		public static InsightServer.InsightServer Server { get; private set; }

		[OneTimeSetUp]
		public void SetUp()
		{
			Root = Path.Combine(Path.GetTempPath(), "GuiTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(User);
			typeof(CodeSmith.Engine.Configuration).GetField("_userConfigurationDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, User);
			_savedFolders = EngineFolders.Select(name => EngineFolder(name).GetValue(CodeSmith.Engine.Configuration.Instance, null)).ToArray();
			foreach (string name in EngineFolders)
				EngineFolder(name).SetValue(CodeSmith.Engine.Configuration.Instance, Path.Combine(Root, name), null);

			Server = new InsightServer.InsightServer(InsightManager.Current.Configuration.ServerUrl);
			Server.Start();
		}

		[OneTimeTearDown]
		public void TearDown()
		{
			Server.Dispose();
			for (int i = 0; i < EngineFolders.Length; i++)
				EngineFolder(EngineFolders[i]).SetValue(CodeSmith.Engine.Configuration.Instance, _savedFolders[i], null);
			Directory.Delete(Root, true);
		}

		private static PropertyInfo EngineFolder(string name)
		{
			return typeof(CodeSmith.Engine.Configuration).GetProperty(name);
		}

		/// <summary>A new folder under the root.</summary>
		public static string Folder(string name)
		{
			string path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
			Directory.CreateDirectory(path);
			return path;
		}

		public static string Write(string folder, string name, string text)
		{
			string path = Path.Combine(folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>The GUI settings as read again from their file.</summary>
		public static Configuration ReloadConfiguration()
		{
			typeof(Configuration).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			return Configuration.GetConfiguration();
		}

		/// <summary>
		/// A form whose constructor the licence refuses, made as the tests begin behind the check:
		/// the form's own fields are set (those given) and its controls created, as the
		/// constructor does after its check.
		/// </summary>
		public static T Behind<T>(params object[] fields) where T : Form
		{
			var form = (T)FormatterServices.GetUninitializedObject(typeof(T));
			typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(form, null);
			for (int i = 0; i < fields.Length; i += 2)
				Set(form, (string)fields[i], fields[i + 1]);
			Invoke(form, "InitializeComponent");
			return form;
		}

		public static object Get(object target, string field)
		{
			return Field(target.GetType(), field).GetValue(target);
		}

		public static void Set(object target, string field, object value)
		{
			Field(target.GetType(), field).SetValue(target, value);
		}

		private static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
					return field;
			}

			throw new MissingFieldException(name);
		}

		public static object Invoke(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
		}

		/// <summary>
		/// A compiler holding the template compiled as TemplateEngine.Compile does after its
		/// licence check (which refuses here).
		/// </summary>
		public static CodeTemplateCompiler Compiled(string path)
		{
			var engine = new TemplateEngine(Path.GetDirectoryName(path));
			TemplateParseResult parseResult = engine.Parse(Path.GetFileName(path));
			object unit = Invoke(engine, "GenerateCompileUnit", parseResult);
			var request = (CompileRequest)typeof(TemplateEngine).GetMethod("GetCompileRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, new[] { parseResult, unit });
			request.CacheDirectory = Path.Combine(Root, "cache");
			request.UseCache = false;
			var result = new CompileTemplateResult(new CachedCompiler().Compile(request), TimeSpan.Zero);

			var compiler = new CodeTemplateCompiler(path);
			Set(compiler, "_engine", engine);
			Set(compiler, "_compileResult", result);
			typeof(CodeTemplateCompiler).GetProperty("Errors").SetValue(compiler, result.Errors.ToCompilerErrorCollection(), null);
			return compiler;
		}

		/// <summary>
		/// Runs the action on the first shown form that matches (a modal dialog blocks the test),
		/// from a timer of the UI thread.
		/// </summary>
		public static void WhenShown(Func<Form, bool> match, Action<Form> action)
		{
			var timer = new Timer { Interval = 200 };
			timer.Tick += (sender, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
				if (form == null)
					return;

				timer.Dispose();
				action(form);
			};
			timer.Start();
		}

		public static void WhenShown<T>(Action<T> action) where T : Form
		{
			WhenShown(form => form is T, form => action((T)form));
		}

		/// <summary>Answers the next message box with its button of that text; gives its text.</summary>
		public static Func<string> Answer(string button)
		{
			string text = null;
			WhenShown(form => form.GetType().Name == "MessageBoxForm", form =>
			{
				text = form.Text + ": " + (string)Get(form, "msgbox_text");
				Find<Button>(form, b => b.Text == button).PerformClick();
			});
			return () => text;
		}

		/// <summary>Types the path into the next file dialog and accepts it.</summary>
		public static void ChooseFile(string path)
		{
			WhenShown(form => form.Text == "Save As" || form.Text == "Open", form =>
			{
				Find<ComboBox>(form, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				Find<Button>(form, b => b.Text == form.Text.Split(' ')[0]).PerformClick();
			});
		}

		/// <summary>Pumps the message loop until the condition holds (or the time is up).</summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}

			return condition();
		}

		public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
		{
			foreach (Control control in root.Controls)
			{
				var found = control as T;
				if (found != null && (match == null || match(found)))
					return found;

				found = Find(control, match);
				if (found != null)
					return found;
			}

			return null;
		}
	}
}
