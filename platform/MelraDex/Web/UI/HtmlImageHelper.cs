/*
 * Writes img tags for thumbnails, taking width and height from the pixel figures at the end of the
 * size enum member's name.
 */
using System.Text.RegularExpressions;
using System.Web.UI;
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web.UI
{
	public static class HtmlImageHelper
	{
		/// <summary>Writes an img tag; a size named with its pixels (Size105, _125, _200X150) also gives its width and height.</summary>
		public static void RenderImageWithDimensions(HtmlTextWriter htmlWriter, string alternateText, string title, string imageUrl, string cssClass, ThumbImagesSize imageSize)
		{
			// Trailing digits give the width, and digits after an X give a separate height;
			// without an X the image is square. _200X150 gives 200 by 150. A name with no trailing
			// digits writes no size.
			Match pixels = Regex.Match(imageSize.ToString(), @"(\d+)(?:X(\d+))?$");
			if (pixels.Success)
			{
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Width, pixels.Groups[1].Value);
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Height, pixels.Groups[2].Success ? pixels.Groups[2].Value : pixels.Groups[1].Value);
			}

			// HtmlTextWriter applies queued attributes to the next RenderBeginTag, so every
			// attribute must be added before the img tag starts.
			htmlWriter.AddAttribute(HtmlTextWriterAttribute.Alt, alternateText);
			htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, title);
			htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, imageUrl);
			htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
			htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
			htmlWriter.RenderEndTag();
		}
	}
}
