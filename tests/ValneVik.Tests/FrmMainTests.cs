using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace ValneVik.Tests
{
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class FrmMainTests
    {
        [Test]
        public void LoadListsTheCstTemplatesBesideTheProgram()
        {
            // The form reads the folder "codetemplate" beside the running program.
            string folder = Path.Combine(Application.StartupPath, "codetemplate");
            Directory.CreateDirectory(folder);
            try
            {
                foreach (string name in new[] { "Entity.cst", "Dal.cst", "Upper.CST", "notes.txt" })
                    File.WriteAllText(Path.Combine(folder, name), "");

                using (var form = new FrmMain())
                {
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
    }
}
