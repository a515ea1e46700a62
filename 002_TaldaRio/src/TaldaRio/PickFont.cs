/*
 * A user control that shows a caption, a read-only summary of a chosen font and a button that
 * opens a font dialog. Every way of changing the font, whether by dialog, XML load or direct
 * assignment to TheFont, goes through the TheFont setter. That setter stores the font, copies it
 * into the dialog, rewrites the summary text and raises TheFontChanged. Saving and loading hand
 * the font to TelbelorNetXmlUtil under an element name the caller picks.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace TaldaRio
{
	/// <summary>
	/// Summary description for PickFont.
	/// </summary>
	public class PickFont : System.Windows.Forms.UserControl
	{
		public delegate void TheFontChangedDelgate(PickFont sender, System.Drawing.Font c);

		private System.Windows.Forms.Button button_Font;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox_Font;
		private System.Windows.Forms.FontDialog fontDialog1;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Backing delegate for the TheFontChanged event; it stays null until the first handler is
		/// added.
		/// </summary>
		private TheFontChangedDelgate TheFontChangedHandler = null;
		/// <summary>
		/// Writing this public field directly skips the setter, so the summary text is not updated
		/// and no event is raised.
		/// </summary>
		public Font m_Font = null;

		public PickFont()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button_Font = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox_Font = new System.Windows.Forms.TextBox();
			this.fontDialog1 = new System.Windows.Forms.FontDialog();
			this.SuspendLayout();
			// 
			// button_Font
			// 
			this.button_Font.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Font.Location = new System.Drawing.Point(296, 16);
			this.button_Font.Name = "button_Font";
			this.button_Font.Size = new System.Drawing.Size(24, 20);
			this.button_Font.TabIndex = 7;
			this.button_Font.Text = "...";
			this.button_Font.Click += new System.EventHandler(this.button_Font_Click);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(312, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "Font";
			// 
			// textBox_Font
			// 
			this.textBox_Font.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Font.Location = new System.Drawing.Point(0, 16);
			this.textBox_Font.Name = "textBox_Font";
			this.textBox_Font.ReadOnly = true;
			this.textBox_Font.Size = new System.Drawing.Size(296, 20);
			this.textBox_Font.TabIndex = 5;
			this.textBox_Font.Text = "";
			// 
			// PickFont
			// 
			this.Controls.Add(this.button_Font);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox_Font);
			this.Name = "PickFont";
			this.Size = new System.Drawing.Size(320, 40);
			this.ResumeLayout(false);

		}
		#endregion

		public string Caption
		{
			get { return label2.Text; }
			set { label2.Text = value; }
		}

		public void SaveAsXml(XmlElement eParent, string strElementName)
		{
			TelbelorNetXmlUtil.SaveAsXml(eParent, strElementName, this.TheFont);
		}
		
		public void InitFromXml(XmlElement eParent, string strElementName, Font cDefault)
		{
			// Assigning through the property means a loaded font that differs from the current one
			// updates the text and fires TheFontChanged.
			TheFont = TelbelorNetXmlUtil.GetFromXml(eParent, strElementName, cDefault);
		}
		
		public event TheFontChangedDelgate TheFontChanged
		{
			add { TheFontChangedHandler += value; }
			remove { TheFontChangedHandler -= value; }
		}

		public System.Drawing.Font TheFont
		{
			get { return m_Font; }
			set
			{
				// The first assignment always passes because m_Font starts null; later, an equal
				// font changes nothing and raises no event.
				if (m_Font == null || !m_Font.Equals(value))
				{
					m_Font = value;
					fontDialog1.Font = value;
					// The summary is built as name, size and "pt", plus the style when it is not
					// Regular; for example Arial 10 Bold gives "Arial, 10pt, Style =Bold".
					textBox_Font.Text = fontDialog1.Font.Name;
					textBox_Font.Text += ", ";
					textBox_Font.Text += fontDialog1.Font.Size;
					textBox_Font.Text += "pt";
					if (fontDialog1.Font.Style != System.Drawing.FontStyle.Regular)
					{
						textBox_Font.Text += ", Style =";
						textBox_Font.Text += fontDialog1.Font.Style.ToString();
					}
					// Raised only after the field, dialog and text are updated, so handlers see a
					// consistent control.
					if (TheFontChangedHandler != null)
						TheFontChangedHandler(this, m_Font);
				}
			}
		}

		private void button_Font_Click(object sender, System.EventArgs e)
		{
			// Only OK applies the choice. The dialog opens on the current font because the setter
			// copies each new font into it.
			if (fontDialog1.ShowDialog(this) == DialogResult.OK)
			{
				TheFont = fontDialog1.Font;
			}
		}
	}
}
