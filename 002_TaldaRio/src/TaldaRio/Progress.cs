using System;
using System.Drawing;
using System.Windows.Forms;
using TaldaRio._7ZipClient;

namespace TaldaRio
{
    /// <summary>
    /// Modal progress window shown while a worker thread runs. The worker reports through
    /// IProgress and ends the dialog with SafeClose; Cancel makes RequestCancel and SetProgress
    /// answer true.
    /// </summary>
    public class Progress : Form, IProgress
    {
        private Label m_labelText;
        private ProgressBar m_progressBar;
        private Button m_buttonCancel;
        private volatile bool m_bCancel;
        private volatile bool m_bClose;
        private readonly object m_lock = new object();

        public Progress()
        {
            m_labelText = new Label();
            m_progressBar = new ProgressBar();
            m_buttonCancel = new Button();
            m_labelText.SetBounds(12, 12, 360, 20);
            m_labelText.AutoEllipsis = true;
            m_progressBar.SetBounds(12, 38, 360, 20);
            m_progressBar.Maximum = 1000;
            m_buttonCancel.SetBounds(297, 68, 75, 23);
            m_buttonCancel.Text = "Cancel";
            m_buttonCancel.Click += (s, e) => { m_bCancel = true; m_buttonCancel.Enabled = false; };
            Controls.AddRange(new Control[] { m_labelText, m_progressBar, m_buttonCancel });
            ClientSize = new Size(384, 102);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Progress";
            Shown += (s, e) => { lock (m_lock) { if (m_bClose) Close(); } };
        }

        /// <summary>
        /// Runs the action on the window's thread once it has a handle; before that the values
        /// are set directly, as no message loop owns the controls yet.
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

        public bool SetText(string strText, bool bForce)
        {
            OnUiThread(() => m_labelText.Text = strText);
            return m_bCancel;
        }

        public bool SetText(string strText)
        {
            return SetText(strText, false);
        }

        public bool SetProgress(double dProgress)
        {
            int nValue = (int)(Math.Max(0.0, Math.Min(1.0, dProgress)) * 1000);
            OnUiThread(() => m_progressBar.Value = nValue);
            return m_bCancel;
        }

        public bool RequestCancel()
        {
            return m_bCancel;
        }

        /// <summary>
        /// Closes the dialog from any thread; when it has not been shown yet it closes as soon
        /// as it is.
        /// </summary>
        public void SafeClose()
        {
            lock (m_lock)
            {
                m_bClose = true;
                if (IsHandleCreated)
                    BeginInvoke(new Action(Close));
            }
        }
    }
}
