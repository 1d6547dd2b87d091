/*
 * Shows an image in a fixed-size dialog placed at screen coordinates the caller gives. The
 * designer fills the form with an auto-sizing picture box. DrawImage swaps in an image and takes
 * ownership of it, disposing the previous one. Closing the form disposes the last image and the
 * picture box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxriZa
{
    public partial class ElravioImagePreview : Form
    {
        /// <summary>
        /// The parameters put height before width. Setting StartPosition to Manual makes the form
        /// keep the Location given here when it is shown.
        /// </summary>
        public ElravioImagePreview(int originX, int originY, int height, int width)
        {
            InitializeComponent();
            Location = new Point(originX, originY);
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(width, height);
        }

        public void DrawImage(Image myImage)
        {
            // The old image is disposed before it is replaced, so a caller must not use an image
            // again after passing a newer one.
            if (pictureBox1.Image != null) pictureBox1.Image.Dispose();
            pictureBox1.Image = myImage;
            pictureBox1.Height = myImage.Height;
            pictureBox1.Width = myImage.Width;
        }

        //--------------------------------------------------------------------------------------------------------------------
        // FUNCTION         : ElravioImagePreview_FormClosing          
        //
        //  PARAMETERS      :  
        //      IN          :   
        //          sender  :   Object not used in this function   
        //          e       :   Event Handler not used in this function
        //
        //      OUT         : NONE
        //
        //  RETURNS         : NONE
        //
        // REMARKS          : NONE
        //--------------------------------------------------------------------------------------------------------------------
        private void ElravioImagePreview_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (pictureBox1.Image != null) pictureBox1.Image.Dispose();
            pictureBox1.Dispose();
        }
    }
}
