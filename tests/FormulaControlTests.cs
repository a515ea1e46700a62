/*
 * Drives a CreateFormulaControl hosted in a shown Form through its saved-expression and history
 * features, clicking its buttons as a user would and answering its modal name dialog from a timer.
 * Each run uses a new registry folder under the current user, named with a fresh GUID, and the
 * finally block deletes it. The first form saves, renames, deletes and applies expressions. The
 * test then reads the registry values that form left behind. A second control loads those values
 * back and is filled past the history limit.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using TaldaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The saved and recent expressions of CreateFormulaControl; none of this calls the formula
    /// engine, which is only started by AddField or InitializeNoFields.
    /// </summary>
    public class FormulaControlTests
    {
        private static T Find<T>(Control parent, string strName) where T : Control
        {
            // Searches every descendant, not only direct children; if no control has the name, the
            // indexer throws and fails the test rather than returning null.
            return (T)parent.Controls.Find(strName, true)[0];
        }

        /// <summary>
        /// Clicks a button whose click opens the name dialog, and answers the dialog with strName
        /// (null cancels it).
        /// </summary>
        private static void ClickAndName(Button button, string strName)
        {
            // The name dialog is modal, so PerformClick below blocks inside its message loop; a
            // WinForms Timer ticks on that same loop, which is how the test reaches the dialog
            // while it is open.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    CreateFormulaControl_Name dialog = form as CreateFormulaControl_Name;
                    if (dialog == null)
                        continue;
                    // Stopping before answering keeps a later tick from handling the same dialog
                    // again while it closes.
                    timer.Stop();
                    if (strName != null)
                        dialog.textBox_Name.Text = strName;
                    // Setting DialogResult on a modal form closes it and ends its ShowDialog,
                    // which lets PerformClick return.
                    dialog.DialogResult = strName != null ? DialogResult.OK : DialogResult.Cancel;
                    return;
                }
            };
            timer.Start();
            button.PerformClick();
            // If the click opened no dialog, the timer would still be running here; disposing it
            // stops further ticks.
            timer.Dispose();
        }

        private static TreeNode SavedNode(TreeView tree, string strName)
        {
            // Nodes[1] is the group of saved expressions and Nodes[0] the recent history, as the
            // asserts below use them; returns the first exact text match, or null.
            foreach (TreeNode node in tree.Nodes[1].Nodes)
                if (node.Text == strName)
                    return node;
            return null;
        }

        [Fact]
        public void SavesRenamesDeletesAndAppliesExpressionsAndKeepsHistory()
        {
            // GUID format N gives 32 hex digits with no dashes, so each run writes under its own
            // key.
            string strRegFolder = "SOFTWARE\\TELBELOR\\TaldaRioTests\\" + Guid.NewGuid().ToString("N");
            try
            {
                using (Form form = new Form())
                {
                    CreateFormulaControl control = new CreateFormulaControl();
                    control.SetRegFolder(strRegFolder);
                    form.Controls.Add(control);
                    form.Show();
                    TabControl tabs = Find<TabControl>(control, "tabControl1");
                    // The tab is selected before the saved tree and its buttons are used.
                    tabs.SelectedTab = (TabPage)Find<Control>(control, "tabPage1");
                    TreeView saved = Find<TreeView>(control, "treeView_Saved");
                    Button save = Find<Button>(control, "button_Save");

                    control.Expression = "[Sales] * 2";
                    ClickAndName(save, "Double");
                    control.Expression = "[Sales] + 1";
                    ClickAndName(save, "Plus");
                    // A null name cancels the dialog, so no node is added and the count stays at
                    // 2.
                    ClickAndName(save, null);
                    Assert.Equal(2, saved.Nodes[1].Nodes.Count);

                    saved.SelectedNode = SavedNode(saved, "Plus");
                    ClickAndName(Find<Button>(control, "button_Rename"), "PlusOne");
                    Assert.Null(SavedNode(saved, "Plus"));
                    Assert.NotNull(SavedNode(saved, "PlusOne"));

                    saved.SelectedNode = SavedNode(saved, "PlusOne");
                    Find<Button>(control, "button_Delete").PerformClick();
                    Assert.Null(SavedNode(saved, "PlusOne"));
                    // Another saved expression is left, so Delete stays available.
                    Assert.True(Find<Button>(control, "button_Delete").Enabled);

                    // Applying a saved expression puts the current one first in the history.
                    saved.SelectedNode = SavedNode(saved, "Double");
                    Find<Button>(control, "button_Apply").PerformClick();
                    Assert.Equal("[Sales] * 2", control.Expression);
                    Assert.Equal("Recent 0", saved.Nodes[0].Nodes[0].Text);
                    // Selecting a history node shows its expression in the preview, here the one
                    // Apply replaced.
                    saved.SelectedNode = saved.Nodes[0].Nodes[0];
                    Assert.Equal("[Sales] + 1", Find<TextBox>(control, "textBox_Preview").Text);
                    // Delete is disabled for a history entry, unlike for a saved one.
                    Assert.False(Find<Button>(control, "button_Delete").Enabled);

                    // Reset keeps the current expression in the history and clears the box.
                    control.Reset();
                    Assert.Equal("", control.Expression);
                    form.Close();
                }

                // ExpN are the history, newest first: Reset pushed [Sales] * 2 ahead of [Sales] +
                // 1 from Apply, and there is no third. SaveNum counts the saved expressions, one
                // after the delete, and SaveName0 names the one left.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(strRegFolder))
                {
                    Assert.Equal("[Sales] * 2", key.GetValue("Exp0"));
                    Assert.Equal("[Sales] + 1", key.GetValue("Exp1"));
                    Assert.Null(key.GetValue("Exp2"));
                    Assert.Equal(1, key.GetValue("SaveNum"));
                    Assert.Equal("Double", key.GetValue("SaveName0"));
                }

                // A new control reads the saved expressions back when reset with no expression;
                // the history keeps 10, newest first.
                using (Form form = new Form())
                {
                    CreateFormulaControl control = new CreateFormulaControl();
                    control.SetRegFolder(strRegFolder);
                    form.Controls.Add(control);
                    form.Show();
                    Find<TabControl>(control, "tabControl1").SelectedTab = (TabPage)Find<Control>(control, "tabPage1");
                    // Reset with an empty Expression reloads the saved tree from the registry
                    // folder, so Double is expected back.
                    control.Reset();
                    TreeView saved = Find<TreeView>(control, "treeView_Saved");
                    Assert.NotNull(SavedNode(saved, "Double"));
                    // Saves [A] + 1 through [A] + 12 as history entries, newest going first.
                    for (int i = 1; i <= 12; i++)
                    {
                        control.Expression = "[A] + " + i;
                        control.SaveHistory();
                    }
                    // Pushing [A] + 5 again puts it first and its older copy is expected gone, so
                    // the ten kept are 5, 12, 11, 10, 9, 8, 7, 6, 4, 3; this is why index 9 holds
                    // [A] + 3 and not [A] + 4.
                    control.Expression = "[A] + 5";
                    control.Reset();
                    Assert.Equal(10, saved.Nodes[0].Nodes.Count);
                    Assert.NotNull(SavedNode(saved, "Double"));
                    saved.SelectedNode = saved.Nodes[0].Nodes[0];
                    Assert.Equal("[A] + 5", Find<TextBox>(control, "textBox_Preview").Text);
                    saved.SelectedNode = saved.Nodes[0].Nodes[1];
                    Assert.Equal("[A] + 12", Find<TextBox>(control, "textBox_Preview").Text);
                    saved.SelectedNode = saved.Nodes[0].Nodes[9];
                    Assert.Equal("[A] + 3", Find<TextBox>(control, "textBox_Preview").Text);
                    form.Close();
                }
            }
            finally
            {
                // The false argument keeps DeleteSubKeyTree from throwing when the key was never
                // created, such as when the test failed early.
                Registry.CurrentUser.DeleteSubKeyTree(strRegFolder, false);
            }
        }
    }
}
