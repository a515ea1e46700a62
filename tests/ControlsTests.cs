/*
 * These tests run three controls without a user. PickFont writes its font to an XML element, reads
 * it back and raises TheFontChanged only on a real change. ProgressGraph is painted into a bitmap,
 * and the result is measured by counting pixels of known colours. StandardIcons loads every enum
 * icon and every embedded icon resource at 16×16.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using TaldaRio;
using Xunit;

namespace Tests
{
    public class ControlsTests
    {
        [Fact]
        public void PickFontSavesItsFontToXmlAndReadsItBack()
        {
            using (PickFont pick = new PickFont())
            using (PickFont pickRead = new PickFont())
            {
                Font font = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold | FontStyle.Italic);
                int nChanged = 0;
                // Counts change events on the reading control only, so the setup of pick adds
                // nothing.
                pickRead.TheFontChanged += (sender, f) => nChanged++;
                pick.TheFont = font;

                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<Configuration/>");
                pick.SaveAsXml(doc.DocumentElement, "TitleFont");
                // InitFromXml reads the element saved under the given name and uses the default
                // font when there is none.
                pickRead.InitFromXml(doc.DocumentElement, "TitleFont", SystemFonts.DefaultFont);
                Assert.Equal(font, pickRead.TheFont);
                // The text box shows the name, the size in points and the styles, with the spacing
                // "Style =" just as the control writes it.
                Assert.Equal(font.Name + ", 11pt, Style =Bold, Italic", pickRead.Controls["textBox_Font"].Text);
                // The one event comes from InitFromXml putting in a different font.
                Assert.Equal(1, nChanged);
                // The same font again raises no event; a missing element gives the default.
                pickRead.TheFont = new Font(font, font.Style);
                Assert.Equal(1, nChanged);
                pickRead.InitFromXml(doc.DocumentElement, "Missing", SystemFonts.DefaultFont);
                Assert.Equal(SystemFonts.DefaultFont, pickRead.TheFont);
            }
        }

        /// <summary>
        /// Pixels are compared through ToArgb, because Color equality also compares named state,
        /// and GetPixel never returns a named colour.
        /// </summary>
        private static int CountPixels(Bitmap bitmap, Color color)
        {
            int n = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                        n++;
            return n;
        }

        [Fact]
        public void ProgressGraphDrawsItsPoints()
        {
            using (ProgressGraph graph = new ProgressGraph())
            using (Bitmap bitmap = new Bitmap(graph.Width, graph.Height))
            {
                // The graph is painted by its picture box.
                Control picture = graph.Controls["pictureBox1"];
                ((RadioButton)graph.Controls["ShowAll"]).Checked = true;
                graph.AddDataPoint(3);
                picture.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                // One point draws dark green and no light green; after three points more than 100
                // pixels are light green.
                Assert.True(CountPixels(bitmap, Color.DarkGreen) > 0);
                Assert.Equal(0, CountPixels(bitmap, Color.LightGreen));

                // The sleeps put time between the points the graph records.
                Thread.Sleep(30);
                graph.AddDataPoint(10);
                Thread.Sleep(30);
                graph.AddDataPoint(5);
                picture.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                Assert.True(CountPixels(bitmap, Color.LightGreen) > 100);

                // Cleared, the graph shows the grid only.
                graph.Clear();
                picture.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                Assert.Equal(0, CountPixels(bitmap, Color.LightGreen));
                Assert.Equal(1237.5, graph.SmartRound(1234));
            }
        }

        [Fact]
        public void StandardIconsLoadByIdAndByName()
        {
            foreach (StandardIcons.EImages eImage in Enum.GetValues(typeof(StandardIcons.EImages)))
                Assert.Equal(new Size(16, 16), StandardIcons.LoadIconByID(eImage).Size);
            Assert.Equal(Enum.GetValues(typeof(StandardIcons.EImages)).Length, StandardIcons.GetImageList().Images.Count);

            int nIcons = 0;
            foreach (string strResource in typeof(StandardIcons).Assembly.GetManifestResourceNames())
            {
                if (!strResource.StartsWith("TaldaRio.StandardIcons."))
                    continue;
                // 23 is the length of the "TaldaRio.StandardIcons." prefix and 4 the length of
                // ".ico", so what remains is the icon's name.
                string strName = strResource.Substring(23, strResource.Length - 23 - 4);
                Assert.Equal(new Size(16, 16), StandardIcons.LoadIconByName(strName).Size);
                nIcons++;
            }
            Assert.Equal(73, nIcons);
            Assert.NotNull(StandardIcons.LoadIconByName("bluecheck"));
            // Names must match the resource's case, and a bad name throws an Exception with this
            // exact message.
            Exception e = Assert.Throws<Exception>(() => StandardIcons.LoadIconByName("BlueCheck"));
            Assert.Equal("BlueCheck is not a valid TaldaRio.Icons.StandardIcon", e.Message);
        }
    }
}
