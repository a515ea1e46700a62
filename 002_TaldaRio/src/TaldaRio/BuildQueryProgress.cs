using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaldaRio
{
    /// <summary>
    /// Modal dialog shown while DoWork loads the query builder's metadata on its thread. The
    /// worker reports through setStatus and setErrored and ends the dialog with RunComplete;
    /// Cancel sets bCancelled, which the worker checks between tables.
    /// </summary>
    public class BuildQueryProgress : Form
    {
        public volatile bool bCancelled;
        public volatile bool bErrored;

        private Label m_labelStatus;
        private Button m_buttonCancel;
        private bool m_bComplete;
        private readonly object m_lock = new object();

        /// <summary>
        /// The dialog is centred on pt.
        /// </summary>
        public BuildQueryProgress(Point pt)
        {
            m_labelStatus = new Label();
            m_buttonCancel = new Button();
            m_labelStatus.SetBounds(12, 12, 320, 20);
            m_labelStatus.AutoEllipsis = true;
            m_labelStatus.Text = "Loading Metadata";
            m_buttonCancel.SetBounds(257, 42, 75, 23);
            m_buttonCancel.Text = "Cancel";
            m_buttonCancel.Click += new EventHandler(buttonCancel_Click);
            Controls.AddRange(new Control[] { m_labelStatus, m_buttonCancel });
            ClientSize = new Size(344, 77);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            Text = "Loading Metadata";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(pt.X - Width / 2, pt.Y - Height / 2);
            Shown += delegate { lock (m_lock) { if (m_bComplete) Close(); } };
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            bCancelled = true;
            m_buttonCancel.Enabled = false;
            m_labelStatus.Text = "Cancelling...";
        }

        /// <summary>
        /// Runs the action on the dialog's thread once it has a handle; before that the values
        /// are set directly.
        /// </summary>
        private void OnUiThread(Action action)
        {
            lock (m_lock)
            {
                if (IsHandleCreated && InvokeRequired)
                    BeginInvoke(action);
                else
                    action();
            }
        }

        public void setErrored()
        {
            bErrored = true;
        }

        public void setStatus(string strStatus)
        {
            OnUiThread(() => m_labelStatus.Text = strStatus);
        }

        /// <summary>
        /// Closes the dialog from the worker thread; when it has not been shown yet it closes as
        /// soon as it is.
        /// </summary>
        public void RunComplete()
        {
            lock (m_lock)
            {
                m_bComplete = true;
                if (IsHandleCreated)
                    BeginInvoke(new Action(Close));
            }
        }
    }
}
