/*
 * Serves a PNG from the Images folder by name, optionally with a red round badge of white text in
 * the bottom-right corner. Returns 404 for an invalid name or a missing file.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace Rallatro.Web
{
	/// <summary>
	/// Изображение из папки /Images с наложенным текстом (например, числом уведомлений на значке меню).
	/// </summary>
	/// <remarks>
	/// Параметры: image — имя изображения без расширения, overlaytext — текст в правом нижнем углу.
	/// </remarks>
	public class GetImage : Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			string name = Request.QueryString["image"] ?? "";
			// Only names made entirely of word characters are mapped; a slash, a dot or any other
			// sign leaves the path null and leads to 404.
			string path = Regex.IsMatch(name, @"^\w+$") ? Server.MapPath("~/Images/" + name + ".png") : null;
			if (path == null || !File.Exists(path))
			{
				Response.StatusCode = 404;
				Response.End();
				return;
			}

			using (var image = new Bitmap(path))
			using (var graphics = Graphics.FromImage(image))
			using (var stream = new MemoryStream())
			{
				string text = Request.QueryString["overlaytext"] ?? "";
				if (text.Length > 0)
				{
					graphics.SmoothingMode = SmoothingMode.AntiAlias;
					// The font height is a third of the image height in pixels, so a 24-pixel icon
					// gets 8-pixel text.
					using (var font = new Font(FontFamily.GenericSansSerif, image.Height / 3f, FontStyle.Bold, GraphicsUnit.Pixel))
					{
						SizeF size = graphics.MeasureString(text, font);
						// Width is at least the text height, so a single digit gives a circle. The
						// badge sits 1 pixel in from the right and bottom edges.
						float width = Math.Max(size.Width, size.Height);
						var badge = new RectangleF(image.Width - width - 1, image.Height - size.Height - 1, width, size.Height);
						graphics.FillEllipse(Brushes.Firebrick, badge);
						graphics.DrawString(text, font, Brushes.White, badge.X + (width - size.Width) / 2, badge.Y);
					}
				}
				image.Save(stream, ImageFormat.Png);
				Response.ContentType = "image/png";
				Response.BinaryWrite(stream.ToArray());
			}
		}
	}
}
