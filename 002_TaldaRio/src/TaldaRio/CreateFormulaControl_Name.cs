/*
 * The public text boxes let a caller fill in the expression and read the entered name after the
 * dialog closes; OK and Cancel close it with their DialogResult.
 */
using System;
using System.Windows.Forms;

namespace TaldaRio
{
    /// <summary>
    /// Asks for the name under which an expression is saved (or to which it is renamed), showing
    /// the expression itself read-only.
    /// </summary>
    public class CreateFormulaControl_Name : Form
    {
        private Label label_Name;
        public TextBox textBox_Name;
        private Label label_Exp;
        public TextBox textBox_Exp;
        private Button button_OK;
        private Button button_Cancel;

        public CreateFormulaControl_Name()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label_Name = new System.Windows.Forms.Label();
            this.textBox_Name = new System.Windows.Forms.TextBox();
            this.label_Exp = new System.Windows.Forms.Label();
            this.textBox_Exp = new System.Windows.Forms.TextBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Name
            // 
            this.label_Name.Location = new System.Drawing.Point(8, 8);
            this.label_Name.Name = "label_Name";
            this.label_Name.Size = new System.Drawing.Size(304, 16);
            this.label_Name.Text = "Name";
            // 
            // textBox_Name
            // 
            this.textBox_Name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Name.Location = new System.Drawing.Point(8, 24);
            this.textBox_Name.Name = "textBox_Name";
            this.textBox_Name.Size = new System.Drawing.Size(304, 20);
            this.textBox_Name.TabIndex = 0;
            // 
            // label_Exp
            // 
            this.label_Exp.Location = new System.Drawing.Point(8, 52);
            this.label_Exp.Name = "label_Exp";
            this.label_Exp.Size = new System.Drawing.Size(304, 16);
            this.label_Exp.Text = "Expression";
            // 
            // textBox_Exp
            // 
            this.textBox_Exp.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Exp.Location = new System.Drawing.Point(8, 68);
            this.textBox_Exp.Multiline = true;
            this.textBox_Exp.Name = "textBox_Exp";
            this.textBox_Exp.ReadOnly = true;
            this.textBox_Exp.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_Exp.Size = new System.Drawing.Size(304, 100);
            this.textBox_Exp.TabIndex = 3;
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(156, 176);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(237, 176);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 2;
            this.button_Cancel.Text = "Cancel";
            // 
            // CreateFormulaControl_Name
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(320, 207);
            this.Controls.Add(this.label_Name);
            this.Controls.Add(this.textBox_Name);
            this.Controls.Add(this.label_Exp);
            this.Controls.Add(this.textBox_Exp);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateFormulaControl_Name";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Expression Name";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
