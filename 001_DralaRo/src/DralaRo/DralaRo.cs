/*
 * Exposes image helpers to a COM host through System.Drawing: it renders a line of text to a PNG,
 * rescales images to PNG or JPEG, re-encodes images as BMP, and reads pixel dimensions. Every
 * public method takes file paths, loads or builds an image in memory, and writes or reads the
 * result. The methods keep no state between calls, so they can be called in any order. The int
 * result is a fixed 0 for the writers, so failures reach the caller only as exceptions.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DralaRo
{
    // Note: class is designed to be exposed to COM, so rename cannot be done later by um application in VBA
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    [Guid("A77C0FE8-C8BE-4B88-AB66-36F67513FE1F")]
    public class DralaRo
    {
        /// <summary>
        /// Only the exact values 1 and 0 act as flags, so any other value, such as 2 or -1, in
        /// either argument yields Regular.
        /// </summary>
        private static FontStyle GetFontStyle(int fontBold, int fontItalic)
        {
            if (fontBold == 1 && fontItalic == 0)
            {
                return FontStyle.Bold;
            }
            else if (fontBold == 0 && fontItalic == 1)
            {
                return FontStyle.Italic;
            }
            else if (fontBold == 1 && fontItalic == 1)
            {
                return FontStyle.Bold | FontStyle.Italic;
            }

            return FontStyle.Regular;
        }

        private static Image ResizeImage(
            Image imgToResize,
            int width, int height, int nDPI)
        {
            float fDPI = nDPI;
            // Clamps the DPI to 96..192, so 300 becomes 192 and 72 becomes 96; this changes only
            // the resolution stored with the image, not its pixel count.
            if (fDPI < 96f) fDPI = 96f;
            if (fDPI > 192f) fDPI = 192f;
            Size size = new(width, height);
            // Scales the source to exactly width by height pixels, whatever the source's aspect
            // ratio.
            Bitmap b = new(imgToResize, size);
            b.SetResolution(fDPI, fDPI);
            return b;
        }

        [ComVisible(true)]
        public int CreateGraphicalTitle(string filename, string titleText,
            string fontName, int fontSize, int fontBold, int fontItalic,
            int textColor, int backColor)
        {
            bool bSizeKnown = false;
            // Colours arrive with red in the low byte, then green, then blue, as in 0xFF8000,
            // which gives red 0, green 128, blue 255.
            int redt = ((textColor & 0x0000FF)) % 256;
            int greent = ((textColor & 0x00FF00) / 256) % 256;
            int bluet = ((textColor & 0xFF0000) / 65536) % 256;

            int redb = ((backColor & 0x0000FF)) % 256;
            int greenb = ((backColor & 0x00FF00) / 256) % 256;
            int blueb = ((backColor & 0xFF0000) / 65536) % 256;

            Font fnt = new(fontName, fontSize, DralaRo.GetFontStyle(fontBold, fontItalic));

            Color ctext = Color.FromArgb(255, redt, greent, bluet);
            Color cbackground = Color.FromArgb(255, redb, greenb, blueb);

            SizeF stringSize = new();
            // A throwaway 1x1 bitmap supplies a Graphics for measuring, because the output size is
            // not known until the text has been measured.
            using (Image img = new Bitmap(1, 1))
            {
                using Graphics draw = Graphics.FromImage(img);
                stringSize = draw.MeasureString(titleText, fnt);
                bSizeKnown = true;
            }
            if (bSizeKnown)
            {
                // Sizes are truncated, so a measurement below one pixel in either direction writes
                // no file but still returns 0.
                if ((int)stringSize.Width > 0 && (int)stringSize.Height > 0)
                {
                    Image img = new Bitmap((int)stringSize.Width, (int)stringSize.Height);
                    using (Graphics draw = Graphics.FromImage(img))
                    {
                        draw.Clear(cbackground);
                        using Brush textBrush = new SolidBrush(ctext);
                        draw.DrawString(titleText, fnt, textBrush, 0f, 0f);
                    }
                    // Saves as PNG whatever extension the filename has.
                    img.Save(filename, ImageFormat.Png);
                }
            }

            return 0;
        }

        [ComVisible(true)]
        public int ConvertImageToPng(string srcFilename, string destFilename, int newWidth, int newHeight, int nDPI)
        {
            int iRc = 0;
            // The source file stays locked until the image is disposed, which is why it is
            // disposed before returning.
            Image imgToResize = Image.FromFile(srcFilename);
            Image resultImage = DralaRo.ResizeImage(imgToResize, newWidth, newHeight, nDPI);
            resultImage.Save(destFilename, ImageFormat.Png);
            imgToResize.Dispose();
            resultImage.Dispose();

            return iRc;
        }

        [ComVisible(true)]
        public int ConvertImageToJpeg(string srcFilename, string destFilename, int newWidth, int newHeight, int nDPI)
        {
            int iRc = 0;
            Image imgToResize = Image.FromFile(srcFilename);
            Image resultImage = DralaRo.ResizeImage(imgToResize, newWidth, newHeight, nDPI);
            // Uses the default JPEG encoder settings, since no quality parameter is passed.
            resultImage.Save(destFilename, ImageFormat.Jpeg);
            imgToResize.Dispose();
            resultImage.Dispose();

            return iRc;
        }

        [ComVisible(true)]
        public int CreateBmpFile(string srcFilename, string destFilename)
        {
            int iRc = 0;
            Image imgToConvert = Image.FromFile(srcFilename);
            // Re-encodes without resizing, so the BMP keeps the source's pixel dimensions.
            imgToConvert.Save(destFilename, ImageFormat.Bmp);
            imgToConvert.Dispose();
            return iRc;
        }

        [ComVisible(true)]
        public int GetPictureWidth(string filename)
        {
            int iRc;
            Image img;
            img = Image.FromFile(filename);
            // Each call loads the whole file, so reading both width and height decodes it twice.
            iRc = img.Width;
            img.Dispose();
            return iRc;
        }

        [ComVisible(true)]
        public int GetPictureHeight(string filename)
        {
            int iRc;
            Image img;
            img = Image.FromFile(filename);
            iRc = img.Height;
            img.Dispose();
            return iRc;
        }
    }
}
