using System;
using System.Drawing;
using System.Windows.Forms;
using TaldaRio.TreeEnumerator;

namespace TaldaRio.Hdfs
{
	/// <summary>
	/// Dialog that picks one file on an HDFS server. The connection can be edited and listed
	/// again with Connect; on OK, selectedFullPath holds the checked file's full path and
	/// getUpdatedConnectionString the connection as it was last edited.
	/// </summary>
	public class HDFS_BrowserGUI : Form
	{
		public string selectedFullPath = "";

		private Label m_labelConnection;
		private TextBox m_textConnection;
		private Button m_buttonConnect;
		private TreeEnumeratorGUI m_treePicker;
		private Button m_buttonOK;
		private Button m_buttonCancel;

		/// <summary>
		/// Lists the server's root folder and checks previousPath when it is found.
		/// </summary>
		public HDFS_BrowserGUI(Icon icon, string connection, string previousPath)
		{
			m_labelConnection = new Label();
			m_textConnection = new TextBox();
			m_buttonConnect = new Button();
			m_treePicker = new TreeEnumeratorGUI();
			m_buttonOK = new Button();
			m_buttonCancel = new Button();

			// Set before the anchored controls are added, so they keep their places in it.
			ClientSize = new Size(420, 427);
			m_labelConnection.SetBounds(12, 15, 70, 20);
			m_labelConnection.Text = "Connection:";
			m_textConnection.Name = "textBox_Connection";
			m_textConnection.SetBounds(85, 12, 242, 20);
			m_textConnection.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_textConnection.Text = connection;
			m_buttonConnect.SetBounds(333, 10, 75, 23);
			m_buttonConnect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_buttonConnect.Text = "Connect";
			m_buttonConnect.Click += new EventHandler(buttonConnect_Click);
			m_treePicker.SetBounds(12, 42, 396, 340);
			m_treePicker.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_buttonOK.SetBounds(252, 392, 75, 23);
			m_buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_buttonOK.Text = "OK";
			m_buttonOK.Click += new EventHandler(buttonOK_Click);
			m_buttonCancel.SetBounds(333, 392, 75, 23);
			m_buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_buttonCancel.Text = "Cancel";
			m_buttonCancel.DialogResult = DialogResult.Cancel;

			Controls.AddRange(new Control[] { m_labelConnection, m_textConnection, m_buttonConnect, m_treePicker, m_buttonOK, m_buttonCancel });
			AcceptButton = m_buttonOK;
			CancelButton = m_buttonCancel;
			MinimumSize = new Size(300, 250);
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Choose HDFS File";
			Icon = icon;

			ListServer();
			if (!string.IsNullOrEmpty(previousPath))
			{
				int nFound, nNotFound;
				m_treePicker.SetSelection(new string[] { previousPath }, out nFound, out nNotFound);
			}
		}

		private void ListServer()
		{
			m_treePicker.Init(new TreeEnumeratorHDFS("/", m_textConnection.Text), true);
		}

		private void buttonConnect_Click(object sender, EventArgs e)
		{
			ListServer();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			selectedFullPath = m_treePicker.GetSelection();
			DialogResult = DialogResult.OK;
			Close();
		}

		public string getUpdatedConnectionString()
		{
			return m_textConnection.Text;
		}
	}
}
