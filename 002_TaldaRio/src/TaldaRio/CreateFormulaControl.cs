/*
 * A WinForms user control for building formula expressions. Variable and function trees feed text
 * into a rich text box by double-click or drag and drop. Each text change is checked through a
 * native handle from CreateFormulaDialog, and the result fills the red error box and the "Go"
 * link. The handle is created lazily by AddField or InitializeNoFields and released by Reset or
 * Dispose, and LoadFunctions fills the function tree only once. Recent and named saved expressions
 * persist under a key beneath HKEY_CURRENT_USER: SaveHistory writes them, LoadHistory reads them,
 * and Apply and Reset save before they load so the current text joins the history first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TaldaRio
{
    public partial class CreateFormulaControl : UserControl
    {
        /// <summary>
        /// Raised at the end of every TextChanged, whether the text was typed, inserted from a tree
        /// or set through Expression, after the error display and Save button have been refreshed.
        /// </summary>
        public delegate void ExpressionChangedDelegate();
        /// <summary>
        /// Each value is cast to int and passed to the native AddField call, so reordering the
        /// members changes the numbers the native side receives.
        /// </summary>
        public enum TFormulaVarType { FVT_DOUBLE, FVT_STRING, FVT_SPATIAL, FVT_INVALID, FVT_NULLFUNC }

        #region Member Data

        /// <summary>
        /// Registry path under the current user where history and saved expressions live;
        /// SetRegFolder must run before the first LoadHistory or SaveHistory to take effect for
        /// them.
        /// </summary>
        string m_StrRegFolder = "SOFTWARE\\TELBELOR\\TaldaRio\\";
        /// <summary>
        /// Native formula handle; zero means not created yet, and while it is zero no formula
        /// testing happens.
        /// </summary>
        IntPtr m_CFD_Handle = IntPtr.Zero;
        /// <summary>
        /// Running counter stored in each variable leaf's tag so SortOrig can restore insertion
        /// order; Reset does not rewind it.
        /// </summary>
        int m_nNextFieldNum = 1;
        /// <summary>
        /// Character index of the last reported error, or -1 when there is none; the Go link is
        /// enabled only for values of zero or more.
        /// </summary>
        private int m_nErrorPos = -1;
        /// <summary>
        /// Which variable-tree sort was last chosen; it only drives the check marks in the
        /// right-click menu.
        /// </summary>
        bool m_bSortOrig = true;

        #endregion

        // Gets or Creates a Tree Node with the highest matching node names specified in strCategories,
        // where strCategories are separated by ':'.
        private TreeNode GetTreeNode(TreeView tree, string strCategories)
        {
            // Example: "Roads:Width" splits into "Roads" and "Width", finds or adds "Roads" at the
            // root, then "Width" beneath it, and returns the Width node.
            string [] strParts = strCategories.Split(new char[] { ':' });

            TreeNode curNode = null;
            TreeNodeCollection curNodeCollection = tree.Nodes;

            foreach (string strPart in strParts)
            {
                // Cleared at each level so that a miss at this level is detected and a new node
                // added.
                curNode = null;
                foreach (TreeNode childNode in curNodeCollection)
                {
                    // Matching ignores case, so "roads" reuses an existing "Roads" node.
                    if (String.Compare(childNode.Text, strPart,true) == 0)
                    {
                        curNode = childNode;
                        break;
                    }
                }

                if (curNode == null)
                {
                    curNode = curNodeCollection.Add(strPart);
                    // The number stored is the collection count after the add, so the first child
                    // at a level gets 1, the second 2, and so on.
                    curNode.Tag = new TNameValuePair<int>(strPart, curNodeCollection.Count);
                }

                // Descend so the next part is looked up among this node's children.
                curNodeCollection = curNode.Nodes;
            }
            // Split always yields at least one part, so this is never null; an empty string
            // produces a node with empty text.
            return curNode;
        }

        public void SetRegFolder(string strRegFolder)
        {
            m_StrRegFolder = strRegFolder;
        }

        /// <summary>
        /// Tag object for function-tree leaves: the edit text is what gets inserted and the
        /// description is shown when the leaf is selected.
        /// </summary>
        class FunctionInfo
        {
            public string m_strCategory;
            public string m_strDisplayText;
            public string m_strEditText;
            public string m_strDescription;

            public FunctionInfo(string strCategory, string strDisplayText, string strEditText, string strDescription)
            {
                m_strCategory = strCategory;
                m_strDisplayText = strDisplayText;
                m_strEditText = strEditText;
                m_strDescription = strDescription;
            }
            public FunctionInfo()
            {
            }
        }
        

        public CreateFormulaControl()
        {
            InitializeComponent();
            treeView_Functions.Size = new Size(0, 0);
            treeView_Variables.Size = new Size(0, 0);
        }

        /// <summary>
        /// Overload that shows the variable name itself as the node text.
        /// </summary>
        public void AddField(string strCategories, string strVarName, string strConstName, TFormulaVarType varType)
        {
            AddField(strCategories, strVarName, strConstName, varType, strVarName);
        }
        /// <summary>
        /// Overload whose constant name equals the variable name, so only one native field is
        /// registered.
        /// </summary>
        public void AddField(string strCategories, string strVarName, TFormulaVarType varType, string strDescription)
        {
            AddField(strCategories, strVarName, strVarName, varType, strDescription);
        }
        public void AddField(string strCategories, string strVarName, TFormulaVarType varType)
        {
            AddField(strCategories, strVarName, strVarName, varType, strVarName);
        }
        /// <summary>
        /// Creates a category path with no field under it, left collapsed.
        /// </summary>
        public void AddCategories(string strCategories)
        {
            TreeNode fieldTreeNode = GetTreeNode(treeView_Variables, strCategories);
            fieldTreeNode.Collapse();
        }
        /// <summary>
        /// Sets up the function tree and native handle for callers that add no fields, so syntax
        /// checking still works.
        /// </summary>
        public void InitializeNoFields()
        {
            LoadFunctions();
            if (m_CFD_Handle == IntPtr.Zero)
            {
                m_CFD_Handle = CreateFormulaDialog.TELBELOR_CFD_Init();
            }
        }
        public void AddField(string strCategories, string strVarName, string strConstName, TFormulaVarType varType, string strDescription)
        {
            // Cheap after the first call because LoadFunctions guards itself with
            // bFunctionsLoaded.
            LoadFunctions();
            TreeNode fieldTreeNode = GetTreeNode(treeView_Variables, strCategories);
            // The visible text is the description, while the tag keeps the real variable name
            // together with its insertion number.
            TreeNode curNode = fieldTreeNode.Nodes.Add(strDescription);
            curNode.Tag = new TNameValuePair<int>(strVarName, m_nNextFieldNum++);

            if (m_CFD_Handle == IntPtr.Zero)
            {
                m_CFD_Handle = CreateFormulaDialog.TELBELOR_CFD_Init();
            }
            // A null or empty name still leaves a visible node in the tree but registers nothing
            // with the native handle.
            if (strVarName == null || strVarName == "")
            {
                return;
            }
            CreateFormulaDialog.TELBELOR_CFD_AddField(m_CFD_Handle, strVarName, "", "", "", "", "", (int)varType);
            if (strVarName != strConstName)
            {
                // The constant name is registered as a second field only when it differs from the
                // variable name.
                CreateFormulaDialog.TELBELOR_CFD_AddField(m_CFD_Handle, strConstName, "", "", "", "", "", (int)varType); // Add constant too
            }

        }

        public void Reset()
        {
            // Saving first lets the current expression join the recent list before the text is
            // cleared.
            SaveHistory();
            treeView_Variables.Nodes.Clear();
            // Raises TextChanged while the handle still exists, but the empty text takes the
            // branch that disables Save and the Go link.
            Expression = "";
            if (m_CFD_Handle != IntPtr.Zero)
            {
                CreateFormulaDialog.TELBELOR_CFD_Term(m_CFD_Handle);
                // After this, formula testing stays off until AddField or InitializeNoFields
                // creates a new handle; the function tree and its loaded flag are left alone.
                m_CFD_Handle = IntPtr.Zero;
            }
            treeView_Saved.Nodes.Clear();
            // The saved group was just cleared, so LoadHistory repopulates both groups from the
            // registry.
            LoadHistory();
        }

        /// <summary>
        /// Exposes the underlying box so hosts can work with selection or formatting directly.
        /// </summary>
        public RichTextBox ExpressionTextBox { get { return textBox_Expression; } }


        private void treeView_Functions_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Category nodes carry no FunctionInfo, so selecting one clears the description.
            String strDesc = "";
            if (e.Node.Tag is FunctionInfo)
            {
                strDesc = ((FunctionInfo)e.Node.Tag).m_strDescription;
            }
            textBox_FunctionDescription.Text = strDesc;
        }

        /// <summary>
        /// Only leaves tagged with FunctionInfo insert text; double-clicking a category does
        /// nothing here.
        /// </summary>
        private void treeView_Functions_DoubleClick(object sender, EventArgs e)
        {
            if (treeView_Functions.SelectedNode != null && treeView_Functions.SelectedNode.Tag is FunctionInfo)
            {
                string strExp = ((FunctionInfo)treeView_Functions.SelectedNode.Tag).m_strEditText;
                InsertFunction(strExp);
            }
        }

        private void InsertVariable(string strText)
        {
            // Brackets enclose the name and any ']' inside is doubled, so "a]b" becomes "[a]]b]".
            strText = '[' + strText.Replace("]", "]]") + ']';
            int textPos = textBox_Expression.SelectionStart;
            textBox_Expression.SelectedText = strText;
            // The caret is placed just after the inserted text, which replaced any selection.
            textBox_Expression.SelectionStart = textPos + strText.Length;
            textBox_Expression.Focus();
        }

        /// <summary>
        /// Inserts the text over the selection, then selects the first argument so the user can
        /// type over it.
        /// </summary>
        private void InsertFunction(string strText)
        {
            int textPos = textBox_Expression.SelectionStart;
            textBox_Expression.SelectedText = strText;
            int nFirstParenth = strText.IndexOf("(");   // Find first parenthesis
            // Example: "MAX(x, y)" inserted at 10 has '(' at 3, so the caret goes to 14; the comma
            // at 5 gives length 5-3-1 = 1, selecting "x".
            if (nFirstParenth > 0)
            {
                textBox_Expression.SelectionStart = textPos + nFirstParenth + 1;
                int nSel = strText.IndexOf(",");
                if (nSel < 0)
                {
                    // With no comma the closing parenthesis bounds the argument, so "ABS(x)"
                    // selects "x" and "IN ()" gives length 0, leaving only the caret inside.
                    nSel = strText.IndexOf(")");
                }
                if (nSel > nFirstParenth)
                {
                    textBox_Expression.SelectionLength = nSel - nFirstParenth - 1;
                }
            }
            else
            {
                // Text with no '(' or with '(' as its first character, such as "(" itself, just
                // leaves the caret after the insertion.
                textBox_Expression.SelectionStart = textPos + strText.Length;
            }
            textBox_Expression.Focus();
        }

        private void treeView_Variables_DoubleClick(object sender, EventArgs e)
        {
            // Only leaf nodes with a tag insert; the inserted text is whatever the tag's ToString
            // returns.
            if (treeView_Variables.SelectedNode != null && treeView_Variables.SelectedNode.Nodes.Count == 0 && treeView_Variables.SelectedNode.Tag != null)
            {
                string strText = treeView_Variables.SelectedNode.Tag.ToString();
                InsertVariable(strText);
            }
        }

        #region Drag and Drop stuff

        /// <summary>
        /// Drag payload; the drop handler reads the text from m_lastDragItem and uses the payload
        /// only to check its type.
        /// </summary>
        class DragItem
        {
            public string m_strText;
            public bool m_bIsFunction;
            public DragItem(string strText, bool bIsFunction)
            {
                m_strText = strText;
                m_bIsFunction = bIsFunction;
            }
        }
        /// <summary>
        /// Set when a drag starts and read on drop.
        /// </summary>
        DragItem m_lastDragItem;
        #endregion

        public event ExpressionChangedDelegate ExpressionChanged;

        private void textBox_Expression_TextChanged(object sender, EventArgs e)
        {
            // Without a handle, or with empty text, nothing is tested and the error box keeps its
            // old text.
            if (m_CFD_Handle != IntPtr.Zero && Expression.Length > 0)
            {
                textBox_Error.Text = CreateFormulaDialog.TELBELOR_CFD_TestFormula(m_CFD_Handle, Expression);
                if (textBox_Error.Text.Length != 0)
                {
                    // Asks the native side where the error it just reported lies, so the Go link
                    // can jump there.
                    m_nErrorPos = CreateFormulaDialog.TELBELOR_CFD_TestFormulaLastErrorPos(m_CFD_Handle);
                }
                else
                {
                    m_nErrorPos = -1;
                }

                linkLabel_GoError.Enabled = m_nErrorPos >= 0;
                // Save is enabled even when the formula has an error; only empty text or a missing
                // handle disables it.
                button_Save.Enabled = true;
                

            }
            else
            {
                linkLabel_GoError.Enabled = false;
                button_Save.Enabled = false;
            }

            if (ExpressionChanged != null)
                ExpressionChanged();
        }

        // Trying to handle typing when we have an error, but invaidating a keypress didn't work.
        private void textBox_Error_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every character typed into the error box is discarded.
            e.Handled = true;
        }

        private void treeView_Variables_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only leaf nodes with a tag can be dragged; category nodes are ignored.
            if (((TreeNode)e.Item).Tag != null && ((TreeNode)e.Item).Nodes.Count == 0)
            {
                string strText = ((TreeNode)e.Item).Tag.ToString();
                m_lastDragItem = new DragItem(strText, false);
                // Blocks until the drag ends, so the drop handler runs while m_lastDragItem still
                // refers to this item.
                DoDragDrop(m_lastDragItem, DragDropEffects.Copy);
            }
        }

        private void treeView_Functions_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only FunctionInfo leaves start a drag; category nodes have a different tag type.
            if (((TreeNode)e.Item).Tag is FunctionInfo)
            {
                string strText = ((FunctionInfo)((TreeNode)e.Item).Tag).m_strEditText;
                m_lastDragItem = new DragItem(strText, true);
                DoDragDrop(m_lastDragItem, DragDropEffects.Copy);
            }
        }

        private void textBox_Expression_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DragItem)))
            {
                // The mouse locations are relative to the screen, so they must be 
                // converted to client coordinates.
                Point MousePoint = textBox_Expression.PointToClient(new Point(e.X, e.Y));

                // Find insert locations
                int nTextPos = textBox_Expression.GetCharIndexFromPosition(MousePoint);
                // A drop that resolves to the last character inserts after it instead, so text
                // dropped past the end lands at the end; for "abc" an index of 2 becomes 3.
                if (nTextPos == textBox_Expression.Text.Length - 1)
                    nTextPos++;

                textBox_Expression.SelectionStart = nTextPos;
                // The selection is collapsed so the insert helpers add text without replacing
                // anything.
                textBox_Expression.SelectionLength = 0;

                string strText = m_lastDragItem.m_strText;
                if (m_lastDragItem.m_bIsFunction)
                {
                    InsertFunction(strText);
                }
                else
                {
                    InsertVariable(strText);
                }
            }
        }

        private void textBox_Expression_DragOver(object sender, DragEventArgs e)
        {
            // Only this control's own DragItem payload shows the copy cursor; other data gets no
            // effect and cannot be dropped.
            if (e.Data.GetDataPresent(typeof(DragItem)))
                e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Edit text is fetched once, so this must be called before the first LoadFunctions for the
        /// units choice to show in inserted functions.
        /// </summary>
        public void SetUseMetricUnits(bool bUseMetric)
        {
            bUseMetricUnits = bUseMetric;
        }

        bool bUseMetricUnits;
        bool bFunctionsLoaded;
        // Loads function information into our tree.
        public void LoadFunctions()
        {
            // The flag is set before the work starts, so later calls return at once even if
            // loading stopped early.
            if (!bFunctionsLoaded)
            {
                bFunctionsLoaded = true;

                Dictionary<string, FunctionInfo> mapDupFilter = new Dictionary<string, FunctionInfo>();

                // Function indexes run from 0 to the count reported by the native library.
                int nNumFuncs = CreateFormulaDialog.TELBELOR_CFD_GetNumFunctions();
                for (int i = 0; i < nNumFuncs; ++i)
                {
                    FunctionInfo finfo = new FunctionInfo();
                    finfo.m_strCategory = CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(i, CreateFormulaDialog.TELBELOR_CFD_FunctionInfoCategory);
                    finfo.m_strDisplayText = CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(i, CreateFormulaDialog.TELBELOR_CFD_FunctionInfoDisplayText);
                    finfo.m_strEditText = CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(i, CreateFormulaDialog.TELBELOR_CFD_FunctionInfoEditText, bUseMetricUnits);
                    finfo.m_strDescription = CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(i, CreateFormulaDialog.TELBELOR_CFD_FunctionInfoDescription);

                    String strName = CreateFormulaDialog.TELBELOR_CFD_GetFunctionInfo(i, CreateFormulaDialog.TELBELOR_CFD_FunctionInfoName);
                    // Entries are keyed by the function's name. A later entry with the
                    // same name replaces an earlier one. If that later entry is then filtered
                    // out, neither entry is shown.
                    if (mapDupFilter.ContainsKey(strName))
                    {
                        mapDupFilter.Remove(strName);
                    }
                    // The first five characters of the display text are compared with "Index"
                    // ignoring case, so any entry whose display text starts that way is dropped.
                    if (String.Compare(finfo.m_strDisplayText,0, "Index", 0, 5, true) != 0    // Filter out indexes
                        && finfo.m_strCategory.Length > 0                                   // Must have a category
                        )
                    {
                        mapDupFilter.Add(strName, finfo);
                    }
                }

                List<FunctionInfo> funcList = new List<FunctionInfo>();

                // Only entries that survived filtering and de-duplication reach the tree.
                foreach (FunctionInfo funcInfo in mapDupFilter.Values)
                {
                    funcList.Add(funcInfo);
                }

                // Built-in operators and conditionals are added after the native functions; the
                // function tree is sorted, so where they appear depends only on their text.
                funcList.Add(new FunctionInfo("Operators", "// Comment", "//", "Single Line Comment"));
                funcList.Add(new FunctionInfo("Operators", "/* Comment */", "/* */", "Block Comment"));
                funcList.Add(new FunctionInfo("Operators", "Addition +", "+", "Addition"));
                funcList.Add(new FunctionInfo("Operators", "Subtraction -", "-", "Subtraction"));
                funcList.Add(new FunctionInfo("Operators", "Multiplication *", "*", "Multiplication"));
                funcList.Add(new FunctionInfo("Operators", "Division /", "/", "Division"));
                funcList.Add(new FunctionInfo("Operators", "Open Parenthesis (", "(", "Open Parenthesis"));
                funcList.Add(new FunctionInfo("Operators", "Close Parenthesis )", ")", "Close Parenthesis"));
                funcList.Add(new FunctionInfo("Operators", "Boolean NOT !", "!", "Boolean NOT"));
                funcList.Add(new FunctionInfo("Operators", "Boolean AND &&", "&&", "Boolean AND"));
                funcList.Add(new FunctionInfo("Operators", "Boolean OR ||", "||", "Boolean OR"));
                funcList.Add(new FunctionInfo("Operators", "Equal To =", "=", "Equal To"));
                funcList.Add(new FunctionInfo("Operators", "Not Equal To !=", "!=", "Not Equal To"));
                funcList.Add(new FunctionInfo("Operators", "Less Than <", "<", "Less Than"));
                funcList.Add(new FunctionInfo("Operators", "Greater Than >", ">", "Greater Than"));
                funcList.Add(new FunctionInfo("Operators", "Less Than Or Equal <=", "<=", "Less Than Or Equal"));
                funcList.Add(new FunctionInfo("Operators", "Greater Than Or Equal >=", ">=", "Greater Than Or Equal"));
                funcList.Add(new FunctionInfo("Operators", "Boolean NOT - Keyword", "NOT", "Boolean NOT"));
                funcList.Add(new FunctionInfo("Operators", "Boolean AND - Keyword", "AND", "Boolean AND"));
                funcList.Add(new FunctionInfo("Operators", "Boolean OR - Keyword", "OR", "Boolean OR"));
                funcList.Add(new FunctionInfo("Operators", "value IN (...) - Keyword", "IN ()", "Test Value in List"));
                funcList.Add(new FunctionInfo("Operators", "value NOT IN (...) - Keyword", "NOT IN ()", "Test Value Not in List"));
                funcList.Add(new FunctionInfo("Conditional", "IF c THEN t ELSE f ENDIF", "IF c THEN t ELSE f ENDIF", "IF condition THEN true ELSE false ENDIF"));
                funcList.Add(new FunctionInfo("Conditional", "IF c THEN t ELSEIF c2 THEN t2 ELSE f ENDIF", "IF c THEN t ELSEIF c2 THEN t2 ELSE f ENDIF", "IF condition THEN true ELSEIF condition2 THEN true2 ELSE false ENDIF"));

                foreach (FunctionInfo funcInfo in funcList)
                {
                    // Categories use the same ':' path syntax as variables, but these nodes get no
                    // FunctionInfo tag.
                    TreeNode funcCatNode = GetTreeNode(treeView_Functions, funcInfo.m_strCategory);
                    TreeNode curNode = funcCatNode.Nodes.Add(funcInfo.m_strDisplayText);
                    curNode.Tag = funcInfo;
                }
            }
        }


        private void CreateFormulaControl_SizeChanged(object sender, EventArgs e)
        {
            // For some reason, if we set a minimum size for the panels, splitContainer1 flips orientation when
            // the user shrinks the control.
            // In order to disallow resizing that would make the Expression box too small, we keep track of the
            // size of panel_Exp.
            if (ClientRectangle.Height < panel_Exp.Size.Height)
            {
                // Example: a client height of 80 shrinks the panel to 80, while a client height of
                // 30 clamps it to 50.
                int nNewHeight = ClientRectangle.Height > 50 ? ClientRectangle.Height : 50;
                panel_Exp.Size = new Size(panel_Exp.Size.Width, nNewHeight);
            }
        }

        private void linkLabel_GoError_LinkClicked(object sender, 
			LinkLabelLinkClickedEventArgs e)
        {
            // Moves the caret to the reported error position without selecting anything.
            textBox_Expression.Select(m_nErrorPos, 0);
            textBox_Expression.Focus();
        }

        /// <summary>
        /// The caret position captured on the single click; a double-click selects around this
        /// position.
        /// </summary>
        int nLastClickedSelectionStart;
        private void textBox_Expression_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (e.Clicks == 1)
                {
                    // Only recorded here; the double-click branch uses it.
                    nLastClickedSelectionStart = textBox_Expression.SelectionStart;
                }
                else if (e.Clicks == 2)
                {
                    try
                    {
                        string s = textBox_Expression.Text;
                        int tempPos = nLastClickedSelectionStart;
                        // A caret at the very end of the text selects nothing.
                        if (tempPos < s.Length)
                        {
                            // Not on a variable character, single click
                            if (!Char.IsLetterOrDigit(s, tempPos) && s[tempPos] != '_' && s[tempPos] != '#' && s[tempPos] != '.')
                            {
                                // A click on an operator, space or bracket selects just that one
                                // character.
                                textBox_Expression.SelectionStart = tempPos;
                                textBox_Expression.SelectionLength = 1;
                            }
                            else
                            {
                                // Find first variable character
                                while (tempPos > 0 && (Char.IsLetterOrDigit(s, tempPos - 1) || s[tempPos - 1] == '_' || s[tempPos - 1] == '#' || s[tempPos - 1] == '.'))
                                    --tempPos;

                                // Find last variable character
                                int lastPos = tempPos;
                                // Name characters are letters, digits, '_', '#' and '.'; example:
                                // clicking at 3 in "[Road.Width]+2" walks back to 1 and forward to
                                // 11.
                                while (lastPos < s.Length && (Char.IsLetterOrDigit(s, lastPos) || s[lastPos] == '_' || s[lastPos] == '#' || s[lastPos] == '.'))
                                    ++lastPos;

                                if (tempPos > 0 && s[tempPos - 1] == '[')   --tempPos;
                                // An enclosing '[' and ']' join the selection, so the example
                                // above selects "[Road.Width]" from 0 with length 12.
                                if (lastPos < s.Length && s[lastPos] == ']')  ++lastPos;

                                textBox_Expression.SelectionStart = tempPos;
                                textBox_Expression.SelectionLength = lastPos - tempPos;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #region SavedExp
        /// <summary>
        /// Tag for entries in the saved tree; bRecent marks history entries, which cannot be
        /// deleted or renamed.
        /// </summary>
        private class SavedExpressionInfo
        {
            public string strExpression;
            public bool bRecent;
            public SavedExpressionInfo(string _strExpression, bool _bRecent)
            {
                strExpression = _strExpression;
                bRecent = _bRecent;
            }
        }

        /// <summary>
        /// Makes sure both group roots exist; the tree is sorted, and "Recent Expressions" sorts
        /// before "Saved Expressions", so index 1 is always the saved group.
        /// </summary>
        private TreeNode GetSavedTreeNode()
        {
            if (treeView_Saved.Nodes.Count == 0)
            {
                treeView_Saved.Nodes.Add("Recent Expressions");
            }
            if (treeView_Saved.Nodes.Count == 1)
            {
                treeView_Saved.Nodes.Add("Saved Expressions");
            }

            return treeView_Saved.Nodes[1];
        }

        /// <summary>
        /// Returns false only when the user declines to overwrite an existing entry with the same
        /// name; the name match is case-sensitive.
        /// </summary>
        private bool AddSavedNode(string strName, string strExp)
        {
            foreach (TreeNode node in GetSavedTreeNode().Nodes)
            {
                if (node.Text == strName)
                {
                    string strMsg = "There is already a saved expression named \"" + strName + "\". Do you want to overwrite it?";
                    if (DialogResult.Yes != MessageBox.Show(this, strMsg, "Create Formula", MessageBoxButtons.YesNo))
                        return false;
                    node.Remove();
                    break;
                }
            }
            // New entries exist only in the tree until SaveHistory writes them to the registry.
            TreeNode newNode = GetSavedTreeNode().Nodes.Add(strName);
            newNode.Tag = new SavedExpressionInfo(strExp, false);
            return true; ;
        }

        private void button_Save_Click(object sender, EventArgs e)
        {
            if (textBox_Expression.Text.Length > 0)
            {
                CreateFormulaControl_Name frmName = new CreateFormulaControl_Name();
                // NOTE: we currently need textBox_Expression because the resource files arent updated to use
                // a RichTextbox, so it doesn't know where "\n" is.
                frmName.textBox_Exp.Text = textBox_Expression.Text.Replace("\n", "\r\n");
                if (DialogResult.OK == frmName.ShowDialog(this))
                {
                    // The result is ignored, so declining the overwrite simply keeps the old
                    // entry.
                    AddSavedNode(frmName.textBox_Name.Text, textBox_Expression.Text);
                }
                frmName.Dispose();
            }
        }

        private void button_Delete_Click(object sender, EventArgs e)
        {
            if (treeView_Saved.SelectedNode != null)
            {
                SavedExpressionInfo exp = treeView_Saved.SelectedNode.Tag as SavedExpressionInfo;
                if (exp != null && !exp.bRecent)
                {
                    treeView_Saved.SelectedNode.Remove();
                }
            }
            // Button states follow whether any saved entries remain, not what is now selected.
            button_Delete.Enabled = GetSavedTreeNode().Nodes.Count != 0;
            button_Rename.Enabled = button_Delete.Enabled;
            button_Apply.Enabled = button_Delete.Enabled;
        }

        private void button_Rename_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView_Saved.SelectedNode;
            if (node != null)
            {
                SavedExpressionInfo exp = node.Tag as SavedExpressionInfo;
                if (exp != null && !exp.bRecent)
                {
                    CreateFormulaControl_Name frmName = new CreateFormulaControl_Name();
                    frmName.textBox_Exp.Text = exp.strExpression.Replace("\n", "\r\n");
                    frmName.textBox_Name.Text = node.Text;
                    if (DialogResult.OK == frmName.ShowDialog(this))
                    {
                        // An unchanged name does nothing; a new name adds a copy first and removes
                        // the old node only if that add was not declined.
                        if (frmName.textBox_Name.Text != node.Text &&
                            AddSavedNode(frmName.textBox_Name.Text, exp.strExpression))
                        {
                            node.Remove();
                        }
                    }
                    frmName.Dispose();
                }
            }
        }

        /// <summary>
        /// Also wired to double-clicking the saved tree; the current text goes into history first,
        /// then the chosen entry replaces it.
        /// </summary>
        private void button_Apply_Click(object sender, EventArgs e)
        {
            SaveHistory();
            if (treeView_Saved.SelectedNode != null)
            {
                SavedExpressionInfo exp = treeView_Saved.SelectedNode.Tag as SavedExpressionInfo;
                if (exp != null)
                {
                    textBox_Expression.Text = exp.strExpression;
                }
            }
            // Reloads the recent group so it reflects the history just written.
            LoadHistory();
        }

        // The last state the user was viewing
        private void LoadHistory()
        {
            ArrayList arrayHistory = new ArrayList();
            RegistryKey settings = Registry.CurrentUser.OpenSubKey(m_StrRegFolder);
            if (settings != null)
            {
                // Reads slots Exp0 to Exp9, skipping any that are missing or not strings; Exp0 is
                // the newest.
                for (int i = 0; i < 10; ++i)
                {
                    string strExp = settings.GetValue("Exp" + i.ToString()) as string;
                    if (strExp != null)
                    {
                        arrayHistory.Add(strExp);
                    }
                }
            }

            TreeNode recentNode;
            if (treeView_Saved.Nodes.Count == 0)
            {
                recentNode = treeView_Saved.Nodes.Add("Recent Expressions");
            }
            else
            {
                recentNode = treeView_Saved.Nodes[0];
            }

            // The recent group is rebuilt from scratch each time.
            recentNode.Nodes.Clear();

            // Add the recent items
            for (int i = 0; i < arrayHistory.Count; ++i)
            {
                // Entries are named by their position in the loaded history, so the names do not
                // stay with a given expression.
                TreeNode newNode = recentNode.Nodes.Add("Recent " + i.ToString());
                newNode.Tag = new SavedExpressionInfo(arrayHistory[i].ToString(), true);
            }

            // Saved entries load from the registry only when the saved group is empty, so entries
            // already in the tree are not added again on top.
            if (GetSavedTreeNode().Nodes.Count == 0 && settings != null)
            {
                // Add the saved items
                try
                {
                    // A missing SaveNum, or one that is not an int, makes this cast throw; the
                    // catch then keeps whatever was loaded before the failure.
                    int nSaveNum = (int)settings.GetValue("SaveNum");
                    for (int i = 0; i < nSaveNum; ++i)
                    {
                        TreeNode savedNode = GetSavedTreeNode().Nodes.Add(settings.GetValue("SaveName" + i.ToString()).ToString());
                        savedNode.Tag = new SavedExpressionInfo(settings.GetValue("SaveExp" + i.ToString()).ToString(), false);
                    }
                }
                catch (Exception)
                {
                    // Data structure probably changed.  Just ignore it.
                }
            }
            if (settings != null)
                settings.Close();
        }

        // Saves the recent and saved expressions
        public void SaveHistory()
        {
            // With empty text nothing is written, including changes to the saved entries.
            if (textBox_Expression.Text.Length > 0)
            {
                RegistryKey settings = Registry.CurrentUser.CreateSubKey(m_StrRegFolder);
                if (settings != null)
                {
                    // Back propagate everything else
                    ArrayList arrayHistory = new ArrayList();
                    // Any older slot equal to the current text is dropped before the current text
                    // goes to the front; example: history A, B, C with current text B becomes B,
                    // A, C.
                    for (int i = 0; i < 10; ++i)
                    {
                        string strExp = settings.GetValue("Exp" + i.ToString()) as string;
                        if (strExp != null && strExp != textBox_Expression.Text)
                        {
                            arrayHistory.Add(strExp);
                        }
                    }
                    arrayHistory.Insert(0, textBox_Expression.Text);

                    // At most ten slots are written.
                    for (int i = 0; i < 10 && i < arrayHistory.Count; ++i)
                    {
                        settings.SetValue("Exp" + i.ToString(), arrayHistory[i]);
                    }
                    // Saved entries are renumbered from 0 each time; leftover slots past SaveNum
                    // are not read back because LoadHistory stops at SaveNum.
                    int c = 0;
                    foreach (TreeNode node in GetSavedTreeNode().Nodes)
                    {
                        SavedExpressionInfo exp = node.Tag as SavedExpressionInfo;
                        settings.SetValue("SaveName" + c.ToString(), node.Text);
                        settings.SetValue("SaveExp" + c.ToString(), exp.strExpression);
                        c++;
                    }
                    settings.SetValue("SaveNum", GetSavedTreeNode().Nodes.Count);
                    settings.Close();
                }
            }
        }

        private void treeView_Saved_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selection can change with no node while items are added or removed.
            if (e.Node == null)
            {
                return; // Happens when we add/remove items
            }

            SavedExpressionInfo exp = e.Node.Tag as SavedExpressionInfo;
            if (exp != null)
            {
                // Line breaks are converted to "\r\n" so the multiline preview box shows them.
                textBox_Preview.Text = exp.strExpression.Replace("\n", "\r\n");
                button_Apply.Enabled = true;
                // History entries can be applied but not deleted or renamed.
                button_Delete.Enabled = !exp.bRecent;
                button_Rename.Enabled = !exp.bRecent;
            }
            else
            {
                // Group roots carry no SavedExpressionInfo, so selecting one disables all three
                // buttons.
                button_Apply.Enabled = false;
                button_Delete.Enabled = false;
                button_Rename.Enabled = false;
            }
        }

        #endregion

        public string Expression
        {
            get { return textBox_Expression.Text; }
            set
            {
                textBox_Expression.Text = value;
                // Setting the text also raises TextChanged, which recomputes the Save state again
                // from the handle and the text.
                button_Save.Enabled = value.Length > 0;
            }
        }


        public void ExpandVariableTree()
        {
            treeView_Variables.ExpandAll();
        }

        private void CreateFormulaControl_Load(object sender, EventArgs e)
        {
            // Runs the check once at load so the error box, Go link and Save button match the
            // initial text.
            textBox_Expression_TextChanged(null, null);


        }

        private void treeView_Variables_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A new menu is built on each right-click so the check marks reflect the current
                // sort.
                ContextMenuStrip mnu = new ContextMenuStrip();

                ToolStripMenuItem item = new ToolStripMenuItem("Sort by Name");
                item.Click += new EventHandler(menu_SortByName_Click);
                item.Checked = !m_bSortOrig;
                mnu.Items.Add(item);
                item = new ToolStripMenuItem("Sort by Original Order");
                item.Click += new EventHandler(menu_SortOrig_Click);
                item.Checked = m_bSortOrig;
                mnu.Items.Add(item);

                mnu.Show(((Control)sender).PointToScreen(new Point(e.X, e.Y)));
            }
        }

        /// <summary>
        /// Orders nodes by their text with a culture-sensitive, case-sensitive comparison.
        /// </summary>
        public class SortByName : IComparer
        {
            public int Compare(Object x, Object y)
            {
                // Compare
                TreeNode left = x as TreeNode;
                TreeNode right = y as TreeNode;
                return (String.Compare(left.Text, right.Text));
            }
        }
        /// <summary>
        /// Restores the stored order by subtracting the numbers kept in the tags; every node in the
        /// variable tree gets such a tag from GetTreeNode or AddField, so the cast holds there.
        /// </summary>
        public class SortOrig : IComparer
        {
            public int Compare(Object x, Object y)
            {
                // Compare
                TreeNode left = x as TreeNode;
                TreeNode right = y as TreeNode;
                TNameValuePair<int> leftValue = (TNameValuePair<int>)left.Tag;
                TNameValuePair<int> rightValue = (TNameValuePair<int>)right.Tag;
                return (leftValue.m_oValue - rightValue.m_oValue);
            }
        }

        void menu_SortByName_Click(object sender, EventArgs e)
        {
            m_bSortOrig = false;
            // Assigning a sorter and calling Sort reorders every level of the tree.
            treeView_Variables.TreeViewNodeSorter = new SortByName();
            treeView_Variables.Sort();
        }
        void menu_SortOrig_Click(object sender, EventArgs e)
        {
            m_bSortOrig = true;
            treeView_Variables.TreeViewNodeSorter = new SortOrig();
            treeView_Variables.Sort();
        }

        private void textBox_Expression_KeyDown(object sender, KeyEventArgs e)
        {
            // Copy and cut place only the selected plain text on the clipboard, so rich formatting
            // is not copied.
            if (e.Control && (e.KeyCode == Keys.C || e.KeyCode == Keys.X))
            {
                Clipboard.SetDataObject(textBox_Expression.SelectedText);
                if (e.KeyCode == Keys.X)
                    textBox_Expression.SelectedText = "";
                e.Handled = true;
            }
            else if (e.Control && e.KeyCode == Keys.V && Clipboard.ContainsText(TextDataFormat.Text))
            {
                // We do this so that the paste isn't bounced back to us.
                DataFormats.Format format = DataFormats.GetFormat(DataFormats.Text);
                // Pastes only the plain-text format, so rich content from other programs arrives
                // as plain text.
                textBox_Expression.Paste(format);
                e.Handled = true;
            }
        }
    }
}
