namespace TaldaRio
{
    partial class CreateFormulaControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_CFD_Handle != System.IntPtr.Zero)
                {
                    CreateFormulaDialog.TELBELOR_CFD_Term(m_CFD_Handle);
                    m_CFD_Handle = System.IntPtr.Zero;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage_Variables = new System.Windows.Forms.TabPage();
            this.treeView_Variables = new System.Windows.Forms.TreeView();
            this.tabPage_Functions = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.treeView_Functions = new System.Windows.Forms.TreeView();
            this.textBox_FunctionDescription = new System.Windows.Forms.TextBox();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel4 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.button_Rename = new System.Windows.Forms.Button();
            this.button_Delete = new System.Windows.Forms.Button();
            this.button_Apply = new System.Windows.Forms.Button();
            this.button_Save = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.treeView_Saved = new System.Windows.Forms.TreeView();
            this.textBox_Preview = new System.Windows.Forms.TextBox();
            this.textBox_Expression = new System.Windows.Forms.RichTextBox();
            this.textBox_Error = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel_Exp = new System.Windows.Forms.Panel();
            this.linkLabel_GoError = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl1.SuspendLayout();
            this.tabPage_Variables.SuspendLayout();
            this.tabPage_Functions.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel_Exp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage_Variables);
            this.tabControl1.Controls.Add(this.tabPage_Functions);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(400, 200);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage_Variables
            // 
            this.tabPage_Variables.Controls.Add(this.treeView_Variables);
            this.tabPage_Variables.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Variables.Name = "tabPage_Variables";
            this.tabPage_Variables.Size = new System.Drawing.Size(392, 174);
            this.tabPage_Variables.TabIndex = 0;
            this.tabPage_Variables.Text = "Variables";
            // 
            // treeView_Variables
            // 
            this.treeView_Variables.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView_Variables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView_Variables.Location = new System.Drawing.Point(0, 0);
            this.treeView_Variables.Name = "treeView_Variables";
            this.treeView_Variables.Size = new System.Drawing.Size(392, 174);
            this.treeView_Variables.TabIndex = 0;
            this.treeView_Variables.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_Variables_ItemDrag);
            this.treeView_Variables.DoubleClick += new System.EventHandler(this.treeView_Variables_DoubleClick);
            this.treeView_Variables.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_Variables_MouseDown);
            // 
            // tabPage_Functions
            // 
            this.tabPage_Functions.Controls.Add(this.panel3);
            this.tabPage_Functions.Controls.Add(this.textBox_FunctionDescription);
            this.tabPage_Functions.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Functions.Name = "tabPage_Functions";
            this.tabPage_Functions.Size = new System.Drawing.Size(392, 174);
            this.tabPage_Functions.TabIndex = 2;
            this.tabPage_Functions.Text = "Functions";
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Controls.Add(this.treeView_Functions);
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(392, 144);
            this.panel3.TabIndex = 2;
            // 
            // treeView_Functions
            // 
            this.treeView_Functions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView_Functions.Location = new System.Drawing.Point(0, 0);
            this.treeView_Functions.Name = "treeView_Functions";
            this.treeView_Functions.Size = new System.Drawing.Size(392, 144);
            this.treeView_Functions.Sorted = true;
            this.treeView_Functions.TabIndex = 0;
            this.treeView_Functions.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_Functions_ItemDrag);
            this.treeView_Functions.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_Functions_AfterSelect);
            this.treeView_Functions.DoubleClick += new System.EventHandler(this.treeView_Functions_DoubleClick);
            // 
            // textBox_FunctionDescription
            // 
            this.textBox_FunctionDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_FunctionDescription.Location = new System.Drawing.Point(0, 149);
            this.textBox_FunctionDescription.Name = "textBox_FunctionDescription";
            this.textBox_FunctionDescription.ReadOnly = true;
            this.textBox_FunctionDescription.Size = new System.Drawing.Size(392, 22);
            this.textBox_FunctionDescription.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.panel4);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(392, 174);
            this.tabPage1.TabIndex = 3;
            this.tabPage1.Text = "Saved Expressions";
            // 
            // panel4
            // 
            this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel4.AutoScroll = true;
            this.panel4.AutoScrollMinSize = new System.Drawing.Size(388, 167);
            this.panel4.Controls.Add(this.tableLayoutPanel1);
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(392, 171);
            this.panel4.TabIndex = 2;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.BackColor = System.Drawing.SystemColors.Window;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 68F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.treeView_Saved, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBox_Preview, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(392, 171);
            this.tableLayoutPanel1.TabIndex = 7;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.button_Rename, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.button_Delete, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.button_Apply, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.button_Save, 0, 1);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(327, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 4;
            this.tableLayoutPanel1.SetRowSpan(this.tableLayoutPanel2, 3);
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(62, 125);
            this.tableLayoutPanel2.TabIndex = 8;
            // 
            // button_Rename
            // 
            this.button_Rename.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button_Rename.AutoSize = true;
            this.button_Rename.Enabled = false;
            this.button_Rename.Location = new System.Drawing.Point(3, 97);
            this.button_Rename.Name = "button_Rename";
            this.button_Rename.Size = new System.Drawing.Size(56, 23);
            this.button_Rename.TabIndex = 4;
            this.button_Rename.Text = "Rename";
            this.button_Rename.Click += new System.EventHandler(this.button_Rename_Click);
            // 
            // button_Delete
            // 
            this.button_Delete.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button_Delete.AutoSize = true;
            this.button_Delete.Enabled = false;
            this.button_Delete.Location = new System.Drawing.Point(3, 66);
            this.button_Delete.Name = "button_Delete";
            this.button_Delete.Size = new System.Drawing.Size(56, 23);
            this.button_Delete.TabIndex = 3;
            this.button_Delete.Text = "Delete";
            this.button_Delete.Click += new System.EventHandler(this.button_Delete_Click);
            // 
            // button_Apply
            // 
            this.button_Apply.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button_Apply.AutoSize = true;
            this.button_Apply.Enabled = false;
            this.button_Apply.Location = new System.Drawing.Point(3, 4);
            this.button_Apply.Name = "button_Apply";
            this.button_Apply.Size = new System.Drawing.Size(56, 23);
            this.button_Apply.TabIndex = 1;
            this.button_Apply.Text = "Apply";
            this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
            // 
            // button_Save
            // 
            this.button_Save.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button_Save.AutoSize = true;
            this.button_Save.Enabled = false;
            this.button_Save.Location = new System.Drawing.Point(3, 35);
            this.button_Save.Name = "button_Save";
            this.button_Save.Size = new System.Drawing.Size(56, 23);
            this.button_Save.TabIndex = 2;
            this.button_Save.Text = "Save";
            this.button_Save.Click += new System.EventHandler(this.button_Save_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.Location = new System.Drawing.Point(3, 96);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(152, 16);
            this.label2.TabIndex = 5;
            this.label2.Text = "Preview Expression";
            // 
            // treeView_Saved
            // 
            this.treeView_Saved.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView_Saved.HideSelection = false;
            this.treeView_Saved.Location = new System.Drawing.Point(3, 3);
            this.treeView_Saved.Name = "treeView_Saved";
            this.treeView_Saved.Size = new System.Drawing.Size(318, 82);
            this.treeView_Saved.Sorted = true;
            this.treeView_Saved.TabIndex = 0;
            this.treeView_Saved.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_Saved_AfterSelect);
            this.treeView_Saved.DoubleClick += new System.EventHandler(this.button_Apply_Click);
            // 
            // textBox_Preview
            // 
            this.textBox_Preview.AcceptsReturn = true;
            this.textBox_Preview.AcceptsTab = true;
            this.textBox_Preview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_Preview.Location = new System.Drawing.Point(3, 115);
            this.textBox_Preview.Multiline = true;
            this.textBox_Preview.Name = "textBox_Preview";
            this.textBox_Preview.ReadOnly = true;
            this.textBox_Preview.Size = new System.Drawing.Size(318, 53);
            this.textBox_Preview.TabIndex = 6;
            // 
            // textBox_Expression
            // 
            this.textBox_Expression.AcceptsTab = true;
            this.textBox_Expression.AllowDrop = true;
            this.textBox_Expression.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Expression.DetectUrls = false;
            this.textBox_Expression.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_Expression.HideSelection = false;
            this.textBox_Expression.Location = new System.Drawing.Point(0, 16);
            this.textBox_Expression.Name = "textBox_Expression";
            this.textBox_Expression.Size = new System.Drawing.Size(400, 154);
            this.textBox_Expression.TabIndex = 1;
            this.textBox_Expression.Text = "";
            this.textBox_Expression.DragDrop += new System.Windows.Forms.DragEventHandler(this.textBox_Expression_DragDrop);
            this.textBox_Expression.DragOver += new System.Windows.Forms.DragEventHandler(this.textBox_Expression_DragOver);
            this.textBox_Expression.TextChanged += new System.EventHandler(this.textBox_Expression_TextChanged);
            this.textBox_Expression.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_Expression_KeyDown);
            this.textBox_Expression.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBox_Expression_MouseDown);
            // 
            // textBox_Error
            // 
            this.textBox_Error.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Error.BackColor = System.Drawing.SystemColors.Control;
            this.textBox_Error.ForeColor = System.Drawing.Color.Red;
            this.textBox_Error.Location = new System.Drawing.Point(2, 173);
            this.textBox_Error.Name = "textBox_Error";
            this.textBox_Error.Size = new System.Drawing.Size(362, 22);
            this.textBox_Error.TabIndex = 2;
            this.textBox_Error.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_Error_KeyPress);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(400, 200);
            this.panel1.TabIndex = 4;
            // 
            // panel_Exp
            // 
            this.panel_Exp.Controls.Add(this.linkLabel_GoError);
            this.panel_Exp.Controls.Add(this.textBox_Expression);
            this.panel_Exp.Controls.Add(this.textBox_Error);
            this.panel_Exp.Controls.Add(this.label1);
            this.panel_Exp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Exp.Location = new System.Drawing.Point(0, 0);
            this.panel_Exp.Name = "panel_Exp";
            this.panel_Exp.Size = new System.Drawing.Size(400, 196);
            this.panel_Exp.TabIndex = 5;
            // 
            // linkLabel_GoError
            // 
            this.linkLabel_GoError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel_GoError.Enabled = false;
            this.linkLabel_GoError.LinkColor = System.Drawing.Color.Red;
            this.linkLabel_GoError.Location = new System.Drawing.Point(372, 176);
            this.linkLabel_GoError.Name = "linkLabel_GoError";
            this.linkLabel_GoError.Size = new System.Drawing.Size(28, 16);
            this.linkLabel_GoError.TabIndex = 3;
            this.linkLabel_GoError.TabStop = true;
            this.linkLabel_GoError.Text = "Go";
            this.linkLabel_GoError.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.linkLabel_GoError.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_GoError_LinkClicked);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Expression:";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            this.splitContainer1.Panel1MinSize = 120;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel_Exp);
            this.splitContainer1.Panel2MinSize = 120;
            this.splitContainer1.Size = new System.Drawing.Size(400, 400);
            this.splitContainer1.SplitterDistance = 200;
            this.splitContainer1.TabIndex = 6;
            // 
            // CreateFormulaControl
            // 
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "CreateFormulaControl";
            this.Size = new System.Drawing.Size(400, 400);
            this.Load += new System.EventHandler(this.CreateFormulaControl_Load);
            this.SizeChanged += new System.EventHandler(this.CreateFormulaControl_SizeChanged);
            this.tabControl1.ResumeLayout(false);
            this.tabPage_Variables.ResumeLayout(false);
            this.tabPage_Functions.ResumeLayout(false);
            this.tabPage_Functions.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel_Exp.ResumeLayout(false);
            this.panel_Exp.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RichTextBox textBox_Expression;
        private System.Windows.Forms.TextBox textBox_FunctionDescription;
        private System.Windows.Forms.TreeView treeView_Functions;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage_Variables;
        private System.Windows.Forms.TabPage tabPage_Functions;
        private System.Windows.Forms.TreeView treeView_Variables;
        private System.Windows.Forms.TextBox textBox_Error;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel_Exp;
        private System.Windows.Forms.LinkLabel linkLabel_GoError;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button button_Save;
        private System.Windows.Forms.TreeView treeView_Saved;
        private System.Windows.Forms.Button button_Delete;
        private System.Windows.Forms.Button button_Rename;
        private System.Windows.Forms.Button button_Apply;
        private System.Windows.Forms.TextBox textBox_Preview;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    }
}
