/*
 * The static Show builds the dialog through the private constructor, shows it modally over owner
 * and returns the DialogResult of the Yes or No button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PortfolioDataManager
{
    /// <summary>
    /// Yes/No question with a scrollable list below it, used to confirm which data sets will be
    /// removed. Closing the window counts as No.
    /// </summary>
    class ConfirmMessageBox : Form
    {
        private Label label_Message;
        private TextBox textBox_List;
        private Button button_Yes;
        private Button button_No;

        private ConfirmMessageBox(string msg, string list, string title)
        {
            InitializeComponent();
            this.Text = title;
            label_Message.Text = msg;
            textBox_List.Text = list;
        }

        public static DialogResult Show(IWin32Window owner, string msg, string list, string title)
        {
            // Disposing here matters because a form shown with ShowDialog is only hidden when it
            // closes.
            using (ConfirmMessageBox box = new ConfirmMessageBox(msg, list, title))
            {
                return box.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Enter picks Yes and Escape picks No through AcceptButton and CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_Message = new Label();
            this.textBox_List = new TextBox();
            this.button_Yes = new Button();
            this.button_No = new Button();
            this.SuspendLayout();
            // 
            // label_Message
            // 
            this.label_Message.Location = new Point(12, 12);
            this.label_Message.Name = "label_Message";
            this.label_Message.Size = new Size(376, 32);
            this.label_Message.TabIndex = 0;
            // 
            // textBox_List
            // 
            this.textBox_List.Location = new Point(12, 48);
            this.textBox_List.Multiline = true;
            this.textBox_List.Name = "textBox_List";
            this.textBox_List.ReadOnly = true;
            this.textBox_List.ScrollBars = ScrollBars.Both;
            this.textBox_List.Size = new Size(376, 160);
            this.textBox_List.TabIndex = 1;
            this.textBox_List.TabStop = false;
            // 
            // button_Yes
            // 
            this.button_Yes.DialogResult = DialogResult.Yes;
            this.button_Yes.Location = new Point(232, 220);
            this.button_Yes.Name = "button_Yes";
            this.button_Yes.Size = new Size(75, 23);
            this.button_Yes.TabIndex = 2;
            this.button_Yes.Text = "&Yes";
            this.button_Yes.UseVisualStyleBackColor = true;
            // 
            // button_No
            // 
            this.button_No.DialogResult = DialogResult.No;
            this.button_No.Location = new Point(313, 220);
            this.button_No.Name = "button_No";
            this.button_No.Size = new Size(75, 23);
            this.button_No.TabIndex = 3;
            this.button_No.Text = "&No";
            this.button_No.UseVisualStyleBackColor = true;
            // 
            // ConfirmMessageBox
            // 
            this.AcceptButton = this.button_Yes;
            this.CancelButton = this.button_No;
            this.ClientSize = new Size(400, 255);
            this.Controls.Add(this.label_Message);
            this.Controls.Add(this.textBox_List);
            this.Controls.Add(this.button_Yes);
            this.Controls.Add(this.button_No);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
