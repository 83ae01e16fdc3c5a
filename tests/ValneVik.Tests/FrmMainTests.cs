/*
 * Exercises the template list form FrmMain by calling its private event handlers and reading its
 * private controls through reflection. Both tests fill a codetemplate folder beside
 * Application.StartupPath and delete it afterwards. The second test puts an executable named
 * xdg-open at the head of PATH that records each argument it receives, then checks what the Home
 * and Play buttons passed to it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace ValneVik.Tests
{
    /// <summary>
    /// Windows Forms controls need a single-threaded apartment.
    /// </summary>
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class FrmMainTests
    {
        [Test]
        public void LoadListsTheCstTemplatesBesideTheProgram()
        {
            // The form reads the folder "codetemplate" beside the running program.
            string folder = Path.Combine(Application.StartupPath, "codetemplate");
            // The folder must exist before the load handler lists it.
            Directory.CreateDirectory(folder);
            try
            {
                // Only Entity and Dal are expected back, so extension matching is case-sensitive
                // and names are listed without ".cst".
                foreach (string name in new[] { "Entity.cst", "Dal.cst", "Upper.CST", "notes.txt" })
                    File.WriteAllText(Path.Combine(folder, name), "");

                using (var form = new FrmMain())
                {
                    // The load handler runs directly, without the form being shown.
                    typeof(FrmMain).GetMethod("FrmMain_Load", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(form, new object[] { form, EventArgs.Empty });
                    var list = (ListView)typeof(FrmMain).GetField("lvCodeList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

                    CollectionAssert.AreEquivalent(new[] { "Entity", "Dal" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Test]
        public void HomeAndPlayGoToTheDesktopsOpenerWhereMonoCantShellExecute()
        {
            // bin is a fresh temporary folder that holds the recording xdg-open.
            string folder = Path.Combine(Application.StartupPath, "codetemplate"), bin = Path.Combine(Path.GetTempPath(), "opener-" + Guid.NewGuid().ToString("N"));
            string opened = Path.Combine(bin, "opened"), path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(folder, "Entity.cst"), "");
            // The script appends its first argument as a line to opened, so two calls leave two
            // lines.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            // Putting bin first on PATH makes the form's open calls reach this script.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                using (var form = new FrmMain())
                {
                    form.Show();
                    ((ListView)typeof(FrmMain).GetField("lvCodeList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Items[0].Selected = true;
                    Invoke(form, "tsbHome_Click");
                    Invoke(form, "tsbPlay_Click");
                    // The script runs in its own process, so this polls up to 50 times 100 ms,
                    // five seconds, for both lines.
                    for (int i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 2); i++) System.Threading.Thread.Sleep(100);

                    // Play opens the selected template's full path and Home the website; the order
                    // of the two lines is not checked.
                    CollectionAssert.AreEquivalent(new[] { Path.Combine(folder, "Entity.cst"), "http://www.lordavia.example" }, File.ReadAllLines(opened));
                }
            }
            finally
            {
                // PATH is restored before the folders are deleted, whatever the test's outcome.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
                Directory.Delete(bin, true);
            }
        }

        private static void Invoke(FrmMain form, string handler)
        {
            // Handlers are called with the form as sender and empty EventArgs.
            typeof(FrmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }
    }
}
