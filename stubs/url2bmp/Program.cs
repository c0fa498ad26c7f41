// Stand-in for url2bmp.exe (a web page renderer, not rebuilt here): takes the same
// arguments and writes a blank PNG of -bx by -by pixels to -file; the page is not rendered.
using System;
using System.Drawing;
using System.Drawing.Imaging;

class Url2Bmp
{
    static int Main(string[] args)
    {
        string file = null;
        int width = 1024, height = 768;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "-file") file = args[i + 1];
            if (args[i] == "-bx") width = Convert.ToInt32(args[i + 1]);
            if (args[i] == "-by") height = Convert.ToInt32(args[i + 1]);
        }
        if (file == null)
        {
            Console.Error.WriteLine("usage: url2bmp -file FILE [-bx W] [-by H] -url URL");
            return 1;
        }
        using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
            }
            bitmap.Save(file, ImageFormat.Png);
        }
        return 0;
    }
}
