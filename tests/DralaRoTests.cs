using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Xunit;

public class DralaRoTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test writes into its own temporary
    /// directory.
    /// </summary>
    readonly string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dralaro-" + Path.GetRandomFileName())).FullName;
    readonly DralaRo.DralaRo dralaRo = new DralaRo.DralaRo();

    string MakeImage(int nWidth, int nHeight)
    {
        // Every call writes src.png, so a second call in one test overwrites the first image.
        string sFile = Path.Combine(sDir, "src.png");
        using (Bitmap bmp = new Bitmap(nWidth, nHeight))
        {
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.Green);
            bmp.Save(sFile, ImageFormat.Png);
        }
        return sFile;
    }

    [Fact]
    public void CreateGraphicalTitle_DrawsTextInVbColoursAtMeasuredSize()
    {
        string sFile = Path.Combine(sDir, "title.png");
        // VB RGB: red in the low byte. Text pure red (0x0000FF), background pure blue (0xFF0000).
        dralaRo.CreateGraphicalTitle(sFile, "Hello MultiMailer", "DejaVu Sans", 24, 1, 0, 0x0000FF, 0xFF0000);

        SizeF size;
        using (Bitmap one = new Bitmap(1, 1))
        using (Graphics g = Graphics.FromImage(one))
        using (Font fnt = new Font("DejaVu Sans", 24, FontStyle.Bold))
            size = g.MeasureString("Hello MultiMailer", fnt);

        using (Bitmap bmp = new Bitmap(sFile))
        {
            Assert.Equal(ImageFormat.Png, bmp.RawFormat);
            Assert.Equal((int)size.Width, bmp.Width);
            Assert.Equal((int)size.Height, bmp.Height);
            bool bText = false, bBack = false;
            // Every pixel is scanned, but the test only needs one exact text-red pixel and one
            // exact background-blue pixel. Antialiased edge pixels in other shades are allowed.
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color c = bmp.GetPixel(x, y);
                    bText |= c.R == 255 && c.G == 0 && c.B == 0;
                    bBack |= c.R == 0 && c.G == 0 && c.B == 255;
                }
            Assert.True(bText);
            Assert.True(bBack);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ConvertImageToPngOrJpeg_Resizes(bool bPng)
    {
        // A 40×30 source goes to exactly 20×10, so the proportions are not kept. Only the
        // requested size is checked.
        string sSrc = MakeImage(40, 30), sDest = Path.Combine(sDir, bPng ? "out.png" : "out.jpg");
        // These conversions report success with 0.
        Assert.Equal(0, bPng ? dralaRo.ConvertImageToPng(sSrc, sDest, 20, 10, 150) : dralaRo.ConvertImageToJpeg(sSrc, sDest, 20, 10, 150));
        using (Bitmap bmp = new Bitmap(sDest))
        {
            Assert.Equal(bPng ? ImageFormat.Png : ImageFormat.Jpeg, bmp.RawFormat);
            Assert.Equal(new Size(20, 10), bmp.Size);
        }
    }

    /// <summary>
    /// The resolution is held between 96 and 192. With these rows, 300 gives 192, 10 gives 96 and
    /// 150 stays 150.
    /// </summary>
    [Theory]
    [InlineData(300, 192)]
    [InlineData(10, 96)]
    [InlineData(150, 150)]
    public void ResizeImage_ClampsDpi(int nDPI, float fExpected)
    {
        // libgdiplus writes no resolution into PNG/JPEG files, so the clamp is checked on the resized image itself.
        MethodInfo resize = typeof(DralaRo.DralaRo).GetMethod("ResizeImage", BindingFlags.NonPublic | BindingFlags.Static);
        // The reflection lookup needs ResizeImage to stay private and static, with arguments in
        // the order image, width, height, resolution. Otherwise GetMethod gives null and the test
        // fails.
        using (Image src = new Bitmap(4, 4))
        using (Image img = (Image)resize.Invoke(null, new object[] { src, 2, 2, nDPI }))
            Assert.Equal(fExpected, img.HorizontalResolution);
    }

    [Fact]
    public void CreateBmpFile_AndPictureSize()
    {
        string sDest = Path.Combine(sDir, "out.bmp");
        // Width and height are read back from the written BMP, so they must match the 33×21
        // source.
        Assert.Equal(0, dralaRo.CreateBmpFile(MakeImage(33, 21), sDest));
        using (Bitmap bmp = new Bitmap(sDest))
            Assert.Equal(ImageFormat.Bmp, bmp.RawFormat);
        Assert.Equal(33, dralaRo.GetPictureWidth(sDest));
        Assert.Equal(21, dralaRo.GetPictureHeight(sDest));
    }
}
