using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Test2;
using Xunit;

namespace Test2.Tests
{
    // One class, so the tests that set UCBIO_SCAN never run in parallel with each other
    public class UCBioIntegracaoTests
    {
        const int W = 64, H = 48;
        static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        // Escreve um PGM (P5) 8 bits e aponta UCBIO_SCAN para ele; devolve os pixels
        static byte[] Scan(Func<int, int, int> grey)
        {
            byte[] pixels = new byte[W * H];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    pixels[y * W + x] = (byte)Math.Max(0, Math.Min(255, grey(x, y)));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pgm");
            byte[] header = Encoding.ASCII.GetBytes("P5\n# finger\n" + W + " " + H + "\n255\n");
            using (FileStream f = File.Create(path))
            {
                f.Write(header, 0, header.Length);
                f.Write(pixels, 0, pixels.Length);
            }
            Environment.SetEnvironmentVariable("UCBIO_SCAN", path);
            return pixels;
        }

        static int Finger(int x, int y) { return (x * 7 + y * 13) % 256; }

        static byte[] Template()
        {
            return UCBioIntegracao.StringToByteArray(UCBioIntegracao.recebe());
        }

        [Fact]
        public void AddWrapsUnchecked()
        {
            Assert.Equal(5, UCBioIntegracao.add(2, 3));
            Assert.Equal(int.MinValue, UCBioIntegracao.add(int.MaxValue, 1));
        }

        [Fact]
        public void AddsTreatsNullAsEmpty()
        {
            Assert.Equal("ab", UCBioIntegracao.adds("a", "b"));
            Assert.Equal("a", UCBioIntegracao.adds(null, "a"));
        }

        [Fact]
        public void RecebeGivesTheTemplateAsHex()
        {
            Scan(Finger);
            string hex = UCBioIntegracao.recebe();
            Assert.Matches("^[0-9A-F]{800}$", hex);
            Assert.Equal(hex, UCBioIntegracao.recebeold());
            Assert.Equal(hex, UCBioIntegracao.recebe());     // each capture closes the reader
        }

        [Fact]
        public void CapturesWithoutAFingerGiveTheirFailureCode()
        {
            Environment.SetEnvironmentVariable("UCBIO_SCAN", null);
            Assert.Equal("0", UCBioIntegracao.recebe());
            Assert.Equal("0", UCBioIntegracao.recebeold());
            Assert.Equal("00", UCBioIntegracao.recebe2());
            Assert.Equal("00", UCBioIntegracao.recebe3());
            Assert.Equal("00", UCBioIntegracao.recebe4());
        }

        [Fact]
        public void Recebe2GivesTemplateThenImageText()
        {
            byte[] pixels = Scan(Finger);
            byte[] template = Template();
            string result = UCBioIntegracao.recebe2();
            Assert.Equal(template.Concat(pixels), Ansi.GetBytes(result));
            Assert.Equal(result, UCBioIntegracao.recebe2());
        }

        [Fact]
        public void Recebe3WritesTheBmpAndGivesTemplateThenBmpText()
        {
            Scan(Finger);
            byte[] template = Template();
            string bmp = Path.Combine(Environment.CurrentDirectory, "\\c.bmp");
            File.Delete(bmp);
            string result = UCBioIntegracao.recebe3();
            byte[] written = File.ReadAllBytes(bmp);
            Assert.Equal(1078 + W * H, written.Length);
            Assert.Equal(new Size(W, H), UCBioIntegracao.byteArrayToImage(written).Size);
            Assert.Equal(template.Concat(written), Ansi.GetBytes(result));
            Assert.Equal(result, UCBioIntegracao.recebe3());
        }

        [Fact]
        public void Recebe4GivesTemplateThenJpegLengthThenJpegText()
        {
            byte[] pixels = Scan(Finger);
            byte[] template = Template();
            byte[] bmp = UCBioIntegracao.SaveBMP(Path.Combine(Path.GetTempPath(), "recebe4.bmp"), pixels, W, H, W * H);
            byte[] jpeg = UCBioIntegracao.imageToByteArray(UCBioIntegracao.byteArrayToImage(bmp), ImageFormat.Jpeg);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
            string result = UCBioIntegracao.recebe4();
            Assert.Equal(template, Ansi.GetBytes(result.Substring(0, template.Length)));
            Assert.Equal(jpeg.Length.ToString("00000"), result.Substring(template.Length, 5));
            Assert.Equal(jpeg, Ansi.GetBytes(result.Substring(template.Length + 5)));
            Assert.Equal(result, UCBioIntegracao.recebe4());
        }

        [Fact]
        public void ComparaMatchesTheSameFingerOnly()
        {
            Scan(Finger);
            string first = UCBioIntegracao.recebe();
            Scan((x, y) => Finger(x, y) + (x * y) % 5 - 2);
            string again = UCBioIntegracao.recebe();
            Scan((x, y) => (x / 8 + y / 8) % 2 * 255);
            string other = UCBioIntegracao.recebe();
            Assert.NotEqual(first, again);
            Assert.Equal("True", UCBioIntegracao.compara(first, again));
            Assert.Equal("True", UCBioIntegracao.compara2(first, again));
            Assert.Equal("False", UCBioIntegracao.compara(first, other));
            Assert.Equal("False", UCBioIntegracao.compara2(first, other));
            foreach (string bad in new[] { "ABC", "ZZ", null })
            {
                string message = Record.Exception(() => UCBioIntegracao.StringToByteArray(bad)).Message;
                Assert.Equal(message, UCBioIntegracao.compara(bad, first));
                Assert.Equal(message, UCBioIntegracao.compara2(first, bad));
            }
        }

        [Fact]
        public void StringToByteArrayReadsTwoDigitsAByte()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF }, UCBioIntegracao.StringToByteArray("0aFF"));
            Assert.Empty(UCBioIntegracao.StringToByteArray(""));
            Assert.Throws<ArgumentOutOfRangeException>(() => UCBioIntegracao.StringToByteArray("ABC"));
            Assert.Throws<FormatException>(() => UCBioIntegracao.StringToByteArray("ZZ"));
            Assert.Throws<NullReferenceException>(() => UCBioIntegracao.StringToByteArray(null));
        }

        [Fact]
        public void SaveBMPWritesHeadersGreyPaletteAndBottomRowFirst()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
            byte[] bmp = UCBioIntegracao.SaveBMP(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 4, 2, 8);
            Assert.Equal(1086, bmp.Length);
            Assert.Equal("BM", Encoding.ASCII.GetString(bmp, 0, 2));
            Assert.Equal(1086, BitConverter.ToInt32(bmp, 2));
            Assert.Equal(1078, BitConverter.ToInt32(bmp, 10));
            Assert.Equal(40, BitConverter.ToInt32(bmp, 14));
            Assert.Equal(4, BitConverter.ToInt32(bmp, 18));
            Assert.Equal(2, BitConverter.ToInt32(bmp, 22));
            Assert.Equal(1, BitConverter.ToInt16(bmp, 26));
            Assert.Equal(8, BitConverter.ToInt16(bmp, 28));
            Assert.Equal(256, BitConverter.ToInt32(bmp, 46));
            for (int n = 0; n < 256; n++)
                Assert.Equal(new byte[] { (byte)n, (byte)n, (byte)n, 0 }, new ArraySegment<byte>(bmp, 54 + 4 * n, 4));
            Assert.Equal(new byte[] { 5, 6, 7, 8, 1, 2, 3, 4 }, new ArraySegment<byte>(bmp, 1078, 8));
            Assert.Equal(bmp, File.ReadAllBytes(path));
            Bitmap image = (Bitmap)UCBioIntegracao.byteArrayToImage(bmp);
            Assert.Equal(new Size(4, 2), image.Size);
            Assert.Equal(1, image.GetPixel(0, 0).R);            // raw[0] at the top left

            UCBioIntegracao.BITMAPINFOHEADER info = default(UCBioIntegracao.BITMAPINFOHEADER);
            info.Init();
            Assert.Equal(40u, info.biSize);
        }

        [Fact]
        public void SaveBMPSwallowsErrorsAndReturnsTheBuffer()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
            Assert.Equal(1086, UCBioIntegracao.SaveBMP(path, new byte[4], 4, 2, 8).Length);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ImageToBytesAndBackKeepsItsSize()
        {
            byte[] png = UCBioIntegracao.imageToByteArray(new Bitmap(5, 3), ImageFormat.Png);
            Assert.Equal(new Size(5, 3), UCBioIntegracao.byteArrayToImage(png).Size);
        }
    }
}
