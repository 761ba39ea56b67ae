/*
 * Writes resized copies of one source image at a range of widths, keeping its aspect ratio, into
 * the source file's folder under names built from a mask. Main prints usage and the source size,
 * then checks the numeric arguments and puts the bounds in order. It picks the output format once
 * from the mask's extension through GetImageFormat and then loops over the widths. Each width is
 * drawn and saved on its own, so a failure at one width is logged and the loop goes on.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace SizeGenerator
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("SizeGenerator.exe original_file_name start_width end_width interval <mask>");
            Console.WriteLine("Mask examples: logo{res}.jpg, {res}.png, wap_logo{res}.png, where {res} will be replaced by the resolution");

            // With only a file name, the tool just reports the image size; the return below stops
            // it when fewer than four arguments are given.
            if (args.Length >= 1)
            {
				try
				{
					using (Image image = Image.FromFile(args[0]))
					{
						Console.WriteLine("Width: " + image.Width);
						Console.WriteLine("Height: " + image.Height);
					}
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("Cannot get information of file: " + args[0] + ", details: " + ex);
				}
			}

			if (args.Length < 4)
				return;

            var mask = "{res}.jpg";
            var fileName = args[0];
            var start = int.Parse(args[1]);
            var end = int.Parse(args[2]);
            var interval = int.Parse(args[3]);
            // A zero or negative step would never move width past end, so the loop would not
            // finish.
            if (interval <= 0)
            {
                Console.Error.WriteLine("Interval must be greater than zero: " + args[3]);
                return;
            }
            // Bounds given in reverse, e.g. 800 then 200, are swapped so the loop runs from 200 up
            // to 800.
            if (start > end)
            {
                var tmp = end;
                end = start;
                start = tmp;
            }
			if (args.Length >= 5) 
				mask = args [4];

			var imageFormat = GetImageFormat(mask);

			try
			{
				var dir = Path.GetDirectoryName(fileName);
				using (var fullImage = Image.FromFile(fileName))
				{
					var originalWidth = fullImage.Width;
					var originalHeight = fullImage.Height;
					// Width is a float so ratio keeps fractions; each copy's height is truncated,
					// e.g. 1000x750 source at width 300 gives 225.
					for (float width = start; width <= end; width += interval)
					{
						Image img = null;
						Bitmap bmp = null;
						Graphics gfx = null;
						try
						{
							// The source is reloaded per width; fullImage only supplies dimensions
							// and pixel format, which is full colour for an indexed source, as
							// Graphics cannot draw on an indexed bitmap.
							img = Image.FromFile(fileName);
							var ratio = width/originalWidth;
							var height = (int) (originalHeight*ratio);
							bmp = new Bitmap((int) width, height, (fullImage.PixelFormat & PixelFormat.Indexed) != 0
								? PixelFormat.Format32bppArgb : fullImage.PixelFormat);
							gfx = Graphics.FromImage(bmp);
							gfx.SmoothingMode = SmoothingMode.AntiAlias;
							gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;
							gfx.PixelOffsetMode = PixelOffsetMode.HighQuality;
							// The whole source rectangle, in pixels, is scaled into the target
							// size.
							gfx.DrawImage(img, new Rectangle(0, 0, (int) width, height),0, 0, originalWidth, originalHeight,
								GraphicsUnit.Pixel);

							// For a whole-number width, e.g. 300, mask logo{res}.png gives
							// logo300.png.
							var saveFile = Path.Combine(dir, mask.Replace("{res}", width.ToString()));
							Console.WriteLine("Generating file " + saveFile + " with " + width + " X " + height + " pixels");
							if (imageFormat != null)
								bmp.Save(saveFile, imageFormat);
							else
								bmp.Save(saveFile);
						}
						catch (Exception ex)
						{
							Console.Error.WriteLine("Error generating width of " + width + " pixels, " + ex);
						}
						finally
						{
							// The Graphics is released before the bitmap it draws on.
							if (gfx != null)
								gfx.Dispose();
							if (bmp != null)
								bmp.Dispose();
							if (img != null)
								img.Dispose();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Oooops. Cannot complete your operation: " + ex);
			}
			
		}

		/// <summary>
		/// Matches the mask's extension to an ImageFormat; jpg, jpeg and tif are mapped by hand,
		/// and other extensions are matched to a public static property name regardless of case,
		/// e.g. png to ImageFormat.Png. Returns null when nothing matches.
		/// </summary>
		private static ImageFormat GetImageFormat(string mask)
		{
			var ext = Path.GetExtension(mask).ToLower().Replace(".", "");
			if (ext.Equals("jpg") || ext.Equals("jpeg"))
				return ImageFormat.Jpeg;
			if (ext.Equals("tif"))
				return ImageFormat.Tiff;

			var property = typeof (ImageFormat).GetProperty(ext,
				BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			return property != null ? property.GetValue(null, null) as ImageFormat : null;
		}

    }
}
