/*
 * Tests the formula dialog, the formula control and the static function table.
 * CreateFormulaDialog.ShowDialog gets its input through a pipe that temporarily replaces the
 * process's standard input. The control is shown in a Form, and its protected event methods are
 * invoked by reflection to simulate a double-click and a link click. The function table is read
 * directly to compare edit texts in metric and non-metric units. The libc imports tie the dialog
 * test to a platform that provides those C library calls.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using TaldaRio;
using Xunit;

namespace Tests
{
    public class FormulaTests
    {
        /// <summary>
        /// C library calls used only by WithStandardInput to swap file descriptor 0.
        /// </summary>
        [DllImport("libc")] private static extern int pipe(int[] fds);
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);

        /// <summary>
        /// Runs action with the process's standard input (fd 0, which the native dialog reads)
        /// reading strInput, then puts the old standard input back.
        /// </summary>
        private static T WithStandardInput<T>(string strInput, Func<T> action)
        {
            int[] fds = new int[2];
            // pipe puts the read end in fds[0] and the write end in fds[1], and returns 0 on
            // success.
            Assert.Equal(0, pipe(fds));
            byte[] bytes = Encoding.UTF8.GetBytes(strInput);
            // All input is written before anything reads it, so it must fit in the pipe buffer or
            // write would block; closing the write end lets the reader see end of input after the
            // text.
            write(fds[1], bytes, (IntPtr)bytes.Length);
            close(fds[1]);
            // dup keeps a copy of the current standard input for restoring; dup2 makes fd 0 the
            // pipe's read end, after which the original read descriptor is no longer needed.
            int nSaved = dup(0);
            dup2(fds[0], 0);
            close(fds[0]);
            try
            {
                return action();
            }
            finally
            {
                // Restores fd 0 even when action throws, then closes the saved copy.
                dup2(nSaved, 0);
                close(nSaved);
            }
        }

        [Fact]
        public void ShowDialogReturnsTheFormulaTypedOnlyOnce()
        {
            CreateFormulaDialog dialog = new CreateFormulaDialog();
            dialog.AddField("Population", "", "Census", "2020", "", "People", false);
            // Only the first line comes back, with its accented characters intact through UTF-8;
            // the second line is not part of the result.
            Assert.Equal("[Population] * 2 // d\u00e9j\u00e0", WithStandardInput("[Population] * 2 // d\u00e9j\u00e0\nnext line\n", dialog.ShowDialog));

            // A second ShowDialog on the same instance throws with this message, and AddField
            // after showing throws as well.
            Exception e = Assert.Throws<Exception>(() => dialog.ShowDialog());
            Assert.Equal("CreateFormulaDialog.ShowDialog can only be called once per instance.", e.Message);
            Assert.Throws<Exception>(() => dialog.AddField("Age", "", "", "", "", "", false));

            // With empty input, which is at end of file at once, a fresh dialog returns the empty
            // string.
            Assert.Equal("", WithStandardInput("", new CreateFormulaDialog().ShowDialog));
        }

        private static T Find<T>(Control parent, string strName) where T : Control
        {
            return (T)parent.Controls.Find(strName, true)[0];
        }

        /// <summary>
        /// Finds a non-public instance method by name whose single parameter is e's runtime type
        /// and calls it, firing the event without real input; a wrong name leaves GetMethod null
        /// and the call throws.
        /// </summary>
        private static void Raise(Control control, string strMethod, EventArgs e)
        {
            control.GetType().GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        [Fact]
        public void FormulaControlChecksTheExpressionAndGoesToTheError()
        {
            using (Form form = new Form())
            {
                CreateFormulaControl control = new CreateFormulaControl();
                control.SetRegFolder("SOFTWARE\\TELBELOR\\TaldaRioTests\\" + Guid.NewGuid().ToString("N"));
                control.SetUseMetricUnits(true);
                control.AddField("Shop:Money", "Sales", CreateFormulaControl.TFormulaVarType.FVT_DOUBLE);
                form.Controls.Add(control);
                form.Show();

                TreeView functions = Find<TreeView>(control, "treeView_Functions");
                // The categories are expected in alphabetical order.
                Assert.Equal(new[] { "Conditional", "Conversion", "Math", "Operators", "Spatial", "String", "Test" },
                    functions.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode operators = functions.Nodes.Cast<TreeNode>().Single(n => n.Text == "Operators");
                Assert.Contains(operators.Nodes.Cast<TreeNode>(), n => n.Text == "Boolean AND &&");
                TreeView variables = Find<TreeView>(control, "treeView_Variables");
                // The field added as Sales is expected at the third level of the variables tree.
                Assert.Equal("Sales", variables.Nodes[0].Nodes[0].Nodes[0].Text);

                // Double-clicking a function inserts its edit text, here in metric units.
                functions.SelectedNode = functions.Nodes.Cast<TreeNode>().Single(n => n.Text == "Spatial").Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("Distance"));
                Raise(functions, "OnDoubleClick", EventArgs.Empty);
                // Metric units were set on the control, hence Km. Inserting the text also checks
                // it, so the error box already names Point1 as the first unknown field.
                Assert.Equal("Distance(Point1, Point2, \"Km\")", control.Expression);

                TextBox error = Find<TextBox>(control, "textBox_Error");
                LinkLabel goError = Find<LinkLabel>(control, "linkLabel_GoError");
                Assert.Equal("Unknown field: Point1", error.Text);
                control.Expression = "[Sales] + Foo(1)";
                Assert.Equal("Unknown function: Foo", error.Text);
                Assert.True(goError.Enabled);
                // The link moves the caret to the error: in "[Sales] + Foo(1)", [Sales] spans
                // indexes 0 to 6 and " + " takes 7 to 9, so Foo starts at 10.
                Raise(goError, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(goError.Links[0]));
                Assert.Equal(10, control.ExpressionTextBox.SelectionStart);

                control.Expression = "IF [Sales] > 1 THEN Round([Sales], 10) ELSE 0 ENDIF";
                // A valid expression clears the error text and disables the link.
                Assert.Equal("", error.Text);
                Assert.False(goError.Enabled);
            }
        }

        [Fact]
        public void MetricSwitchRewritesOnlyQuotedUnits()
        {
            int nDistance = -1, nArea = -1;
            // Finds the table indexes of Distance and Area by name rather than assuming positions;
            // an index stays -1 if its name is absent.
            for (int i = 0; i < CreateFormulaDialog.TELBELOR_CFD_GetNumFunctions(); i++)
            {
                string strName = CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(i, CreateFormulaDialog.TELBELOR_CFD_FunctionInfoName);
                if (strName == "Distance") nDistance = i;
                if (strName == "Area") nArea = i;
            }
            int nEdit = CreateFormulaDialog.TELBELOR_CFD_FunctionInfoEditText;
            // The third argument selects metric units: false gives Mi, true gives Km, and Area
            // gets SqKm; the category lookup for Area returns Spatial.
            Assert.Equal("Distance(Point1, Point2, \"Mi\")", CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(nDistance, nEdit, false));
            Assert.Equal("Distance(Point1, Point2, \"Km\")", CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(nDistance, nEdit, true));
            Assert.Equal("Area(SpatialObj, \"SqKm\")", CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(nArea, nEdit, true));
            Assert.Equal("Spatial", CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(nArea, CreateFormulaDialog.TELBELOR_CFD_FunctionInfoCategory, true));
        }
    }
}
