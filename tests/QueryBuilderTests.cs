using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TaldaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The query dialog as a caller opens it through CallBuildQuery on a file.
    /// </summary>
    public class QueryBuilderTests
    {
        private static string NewFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "query_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        private static string NewCsv()
        {
            string strFile = Path.Combine(NewFolder(), "people.csv");
            File.WriteAllText(strFile, "name,age\nAnn,31\nBob,42\n");
            return strFile;
        }

        /// <summary>
        /// Runs the call while a timer hands each window it shows on this thread (dialogs,
        /// message boxes) to onWindow once; onWindow must close it. Windows of tests running on
        /// other threads are left alone.
        /// </summary>
        private static void WhileModal(Action<Form> onWindow, Action call)
        {
            HashSet<Form> seen = new HashSet<Form>();
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.Visible && !form.InvokeRequired && seen.Add(form))
                        {
                            onWindow(form);
                        }
                    }
                };
                timer.Start();
                call();
            }
        }

        private static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control child in parent.Controls)
            {
                if (match(child))
                {
                    return child;
                }
                Control found = Find(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static Control Named(Control parent, string name)
        {
            return Find(parent, c => c.Name == name);
        }

        private static Button Labelled(Control parent, string text)
        {
            return (Button)Find(parent, c => c is Button && c.Text == text);
        }

        private static CallBuildQuery Call(int nFormat, string strConnection, string strPrevQuery, string strTempPath, Action<Form> onWindow)
        {
            CallBuildQuery call = null;
            WhileModal(onWindow, () => call = new CallBuildQuery(nFormat, strConnection, strPrevQuery, "", strTempPath, () => { }, null, new Point(400, 300)));
            return call;
        }

        [Fact]
        public void BuildQueryOpensOnAFileAndReturnsTheQuery()
        {
            string strFile = NewCsv();
            int nFormat = DataWrapC.DWC_GetFileFormat2(strFile, true);
            string strTableError = null;
            CallBuildQuery call = Call(nFormat, strFile, "SELECT name FROM people", Path.GetTempPath(), form =>
            {
                Assert.IsType<BuildQuery>(form);
                // A file has no table list: the Tables tab shows why, and the query opens in the
                // SQL editor.
                strTableError = Named(form, "textBoxError").Text;
                Assert.Equal("SELECT name FROM people", Named(form, "richTextBox_SQL").Text);
                Labelled(form, "OK").PerformClick();
            });
            Assert.StartsWith("Get Table List Error: ", strTableError);
            Assert.Equal("SELECT name FROM people", call.m_strQuery);
            Assert.Equal(strFile + "|SELECT name FROM people", call.m_strResult);

            // A geodatabase query loses its "gdb:" in the dialog and gets it back in the result;
            // Cancel gives no result.
            call = Call(20, strFile, "gdb:roads", Path.GetTempPath(), form =>
            {
                Assert.Equal("roads", Named(form, "richTextBox_SQL").Text);
                Labelled(form, "OK").PerformClick();
            });
            Assert.Equal(strFile + "|gdb:roads", call.m_strResult);
            call = Call(nFormat, strFile, "", Path.GetTempPath(), form => Labelled(form, "Cancel").PerformClick());
            Assert.Equal("", call.m_strResult);
        }
    }
}
