/*
 * Supplies small icons that are embedded as manifest resources in the assembly. Callers can get
 * one icon by resource name, or use one shared 16x16, 32-bit ImageList that is indexed by the
 * EImages enum. Both paths go through LoadIcon, which reads the resource stream and tries to make
 * the bitmap's default transparent colour transparent. The ImageList is built on the first
 * GetImageList call and reused after that. LoadIconByID depends on that list, so the enum's order
 * and the order of the Add calls must stay in step.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace TaldaRio
{
    /// <summary>
    /// Has only static members and no instance state; the cached ImageList lives in a static field
    /// that all callers share.
    /// </summary>
    public class StandardIcons
    {
        /// <summary>
        /// Each member's numeric value is its index in the ImageList. A new member must be appended
        /// here and get an Add at the matching position in GetImageList; inserting one in the
        /// middle shifts every later index, and LoadIconByID then returns the wrong picture.
        /// </summary>
        public enum EImages
        {
            DalladexIcon,
            Chart,
            DataTable,
            OpenFile,
            SaveFile,
            DataTable2,
            CircleArrow,
            LeftArrow,
            RightArrow,
            Output,
            Toolbox,
            ZoomIn,
            ZoomOut,
            NewFile,
            Cut,
            Copy,
            Paste,
            Undo,
            Redo,
            Play,
            Help,
            Overview,
            Properties,
            Delete,
            Print,
            BlueCheck,
            GreenCheck,
            Composer,
            Wizard,
            WizardClear,
            Add,
            Arrow_Down,
            Arrow_Up,
            Picture,
            Font,
            Color,
            AlignLeft,
            AlignCenter,
            AlignRight,
            /// <summary>
            /// FillColor is loaded from paintcan.ico, so a member name is not always the name
            /// LoadIconByName expects; several other members also load a resource with a different
            /// name.
            /// </summary>
            FillColor,
            Stop,
            Server,
            User,
            WorldLink,
            Arrow_Out,
            Point,
            Line,
            Polygon,
            Layers,
            Locked,
            Pictures,
            Brackets,
            Braces,
            Key,
            /// <summary>
            /// AddSchedule is loaded from clock.ico; in the same way Locked uses lock.ico and
            /// Polygon uses poly.ico.
            /// </summary>
            AddSchedule,
            Info,
            Warning,
            ConvError,
            Error,
            Home,
            Refresh,
            EditPencil,
            Clear,
            Update, 
            FirstRecord,
            PreviousRecord,
            NextRecord,
            LastRecord,
            NewWindow,
            LRView,
            OnTop,
            SingleView,
            TBView
        };
        /// <summary>
        /// Null until the first GetImageList call, then the single list returned to every caller.
        /// </summary>
        static private System.Windows.Forms.ImageList m_imageList;

        /// <summary>
        /// Takes the full manifest resource name, including the namespace prefix and the .ico
        /// extension.
        /// </summary>
        static private System.Drawing.Image LoadIcon(string strIcon)
        {
            // The stream is left open because Image.FromStream needs its source stream to stay
            // open as long as the image is used. An unknown resource name gives no stream, and the
            // load on the next line then throws.
            Stream fin = typeof(StandardIcons).Assembly.GetManifestResourceStream(strIcon);
            System.Drawing.Image img = Image.FromStream(fin);
            // If the image is not a Bitmap, the cast fails and the exception is ignored, so the
            // image is returned without transparency instead of failing the load.
            try
            {
                ((Bitmap)img).MakeTransparent();
            }
            catch (Exception)
            {

            }
            return img;
        }
        /// <summary>
        /// Builds the resource name from the bare icon name, so strName "Cut" loads
        /// TaldaRio.StandardIcons.Cut.ico. Any failure is rethrown as a plain Exception that names
        /// strName and carries the original as its inner exception.
        /// </summary>
        static public System.Drawing.Image LoadIconByName(string strName)
        {
            try
            {
                return LoadIcon("TaldaRio.StandardIcons."+strName + ".ico");
            }
            catch (Exception e )
            {
                throw new Exception(strName + " is not a valid TaldaRio.Icons.StandardIcon",e);
            }
        }
        

        /// <summary>
        /// The first caller pays for loading every icon; later calls skip the block and return the
        /// same instance.
        /// </summary>
        static public ImageList GetImageList()
        {
            if (m_imageList == null)
            {
                // The field is assigned before any icon is loaded. If one LoadIcon call throws,
                // later calls skip this block and return a list holding only the icons added
                // before the failure.
                m_imageList = new ImageList();
                // Icons are shown at 16x16, and 32-bit depth keeps their alpha channel.
                m_imageList.ImageSize = new System.Drawing.Size(16, 16);
                m_imageList.ColorDepth = ColorDepth.Depth32Bit;
                m_imageList.TransparentColor = Color.Transparent;
                // One Add per enum member, in enum order. The index of each Add is the enum value
                // that retrieves it, so DalladexIcon is 0, Chart is 1 and so on up to TBView.
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.DalladexIcon.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Chart.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.DataTable.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.OpenFile.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.SaveFile.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.DataTable2.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.CircleArrow.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.LeftArrow.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.RightArrow.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Output.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Toolbox.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.ZoomIn.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.ZoomOut.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.NewFile.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Cut.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Copy.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Paste.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Undo.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Redo.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Play.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Help.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Overview.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Properties.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Delete.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Print.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.bluecheck.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.GreenCheck.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Composer.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Wizard.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.WizardClear.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Add.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.arrow_down.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.arrow_up.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.picture.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.font.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.color_wheel.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.text_align_left.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.text_align_center.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.text_align_right.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.paintcan.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.stop.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Server.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.User.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.world_link.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.arrow_out.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.point.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.line.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.poly.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.layers.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.lock.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.pictures.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.brackets.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.braces.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.key.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.clock.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Info.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Warning.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.ConvError.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Error.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Home.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Refresh.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Edit_Pencil.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Clear.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.Update.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.FirstRecord.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.PreviousRecord.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.NextRecord.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.LastRecord.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.NewWindow.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.LRView.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.OnTop.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.SingleView.ico"));
                m_imageList.Images.Add(LoadIcon("TaldaRio.StandardIcons.TBView.ico"));
            }
            // This is the cached instance, so a change one caller makes to the list is seen by
            // every other caller.
            return m_imageList;
        }

        /// <summary>
        /// Casts the enum to its index in the shared list, so EImages.Cut (value 14) returns the
        /// fifteenth image added. The first call also builds the list.
        /// </summary>
        static public System.Drawing.Image LoadIconByID(EImages eIcon)
        {
            return StandardIcons.GetImageList().Images[(int)eIcon];
        }
    
    }

}
