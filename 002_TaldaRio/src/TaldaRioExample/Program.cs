using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TaldaRio;
using TaldaRio.TreeEnumerator;

namespace TaldaRioExample
{
    /// <summary>
    /// Shows how a caller uses some of TaldaRio's controls: the tree picker over a folder (the
    /// folder given on the command line, else the current one), the font picker, the progress
    /// graph and the formula control.
    /// Run: xvfb-run -a mono TaldaRioExample.exe [folder]
    /// </summary>
    public class ExampleWindow : Form
    {
        private TreeEnumeratorGUI m_treePicker = new TreeEnumeratorGUI();
        private Label m_labelSelection = new Label();
        private PickFont m_pickFont = new PickFont();
        private ProgressGraph m_progressGraph = new ProgressGraph();
        private CreateFormulaControl m_formula = new CreateFormulaControl();
        private Timer m_timer = new Timer();
        private Random m_random = new Random();

        public ExampleWindow(string strFolder)
        {
            Text = "TaldaRio controls";
            ClientSize = new Size(900, 620);

            // Tree picker: any ITreeEnumerator; here the files of a folder. The selection comes
            // back as the enumerator's saved value (one path a line).
            m_treePicker.SetBounds(12, 12, 280, 500);
            m_treePicker.Init(new TreeEnumeratorDirectory(strFolder, "*.*"), false);
            Button buttonSelection = new Button();
            buttonSelection.SetBounds(12, 520, 120, 25);
            buttonSelection.Text = "Show selection";
            buttonSelection.Click += delegate { m_labelSelection.Text = m_treePicker.GetSelection(); };
            m_labelSelection.SetBounds(12, 550, 280, 60);

            // Font picker: TheFont sets it, TheFontChanged reports the user's choice.
            m_pickFont.Location = new Point(310, 12);
            m_pickFont.Caption = "Title font";
            m_pickFont.TheFont = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
            m_pickFont.TheFontChanged += delegate(PickFont sender, Font font) { m_labelSelection.Font = font; };

            // Progress graph: add a point whenever a value is known; it scales and repaints.
            m_progressGraph.SetBounds(310, 60, 570, 120);
            m_timer.Interval = 500;
            m_timer.Tick += delegate { m_progressGraph.AddDataPoint(50 + m_random.Next(50)); };
            m_timer.Start();

            // Formula control: fields under categories, then the expression the user edits.
            m_formula.SetBounds(310, 190, 570, 420);
            m_formula.SetRegFolder("Software\\TaldaRioExample");
            // Reset after SetRegFolder loads the saved and recent expressions.
            m_formula.Reset();
            m_formula.AddField("Fields", "Population", CreateFormulaControl.TFormulaVarType.FVT_DOUBLE);
            m_formula.AddField("Fields", "Name", CreateFormulaControl.TFormulaVarType.FVT_STRING);
            m_formula.ExpandVariableTree();
            m_formula.Expression = "[Population] * 2";

            Controls.AddRange(new Control[] { m_treePicker, buttonSelection, m_labelSelection, m_pickFont, m_progressGraph, m_formula });
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleWindow(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory()));
        }
    }
}
