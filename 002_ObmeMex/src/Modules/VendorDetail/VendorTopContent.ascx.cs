/*
 * Renders a vendor's "Top Content" list on a vendor detail page. OnLoad reads and checks the
 * vendor id from the query string and loads the vendor. If the vendor's profile rules allow this
 * module on the current page, LoadVendorParameters fills the shared contentToContent collection
 * and _truncateLength, and only then does RenderTopContent turn those items into HTML placed in
 * vendorTopContentLiteral. RenderContent sorts the items and hands each one to the article,
 * category or product renderer, and each renderer silently skips items it cannot show. _isEmpty
 * records whether anything was rendered, and IsEmpty reports it.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelraDex.Web;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Entities;
using MelraDex.Web.Services;
using MelraDex.Web.UI.Pages;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Data.Collections;

namespace ObmeMex.Modules.VendorDetail
{
	public partial class VendorTopContent : ModuleBase
	{
		/// <summary>
		/// Fallback title length, used when the truncate setting is missing or 0.
		/// </summary>
		private int _defaultTruncateLength = 75;
		private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
		private ProductService _productService = ServiceFactory.CreateService<ProductService>();
		/// <summary>
		/// Filled by LoadVendorParameters with one entry per well-formed parameter item, then read
		/// by RenderTopContent and RenderContent.
		/// </summary>
		ContentToContentCollection contentToContent = new ContentToContentCollection();
		private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
		private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
		private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();


		private Vendor _vendor;
		private int _vendorId;
		/// <summary>
		/// Set when the profile rules hide the module or no items parse; otherwise it stays false.
		/// </summary>
		private bool _isEmpty;
		private int _truncateLength;
		/// <summary>
		/// Returns _isEmpty, so the initial true is always overwritten.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				bool isemp = true;
					isemp = _isEmpty;
				return isemp;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// A missing or empty value throws, and so does a non-numeric one such as "abc",
			// because TryParse fails.
			var vendorIdString = Request.QueryString["vendor"];

			if (!string.IsNullOrEmpty(vendorIdString))
			{
				if (!int.TryParse(vendorIdString, out _vendorId))
				{
					throw new ModuleException("Invalid vendor id");
				}
			}
			else
			{
				throw new ModuleException("Vendor id not specified");
			}

			_vendor = _productService.GetVendor(_vendorId);
			// A vendor that is missing or disabled throws rather than rendering empty.
			if (_vendor == null || !_vendor.Enabled)
			{
				throw new ModuleException("Vendor is not available.");
			}

			// When the rules refuse the module, nothing is parsed or rendered and the module
			// reports empty.
			if (_productService.ShouldRenderVendorProfileModule(_vendor.Id, VendorProfileDisplaySettings.CustomVendorPage, SiteContext.Current.CurrentPage.Name))
			{
				LoadVendorParameters();
				RenderTopContent();
			}
			else
			{
				_isEmpty = true;
			}

			// Runs on both branches, after _isEmpty has been settled.
			UpdateDependentModules();
		}

		private void LoadVendorParameters()
		{
			var vendorParameter = _productService.GetVendorParameter(_vendor.Id, ParameterType.VendorTopContent);
			// Parsed with int.Parse, so a non-numeric setting throws. A 0 or missing setting
			// becomes 75. A negative value is kept and turns off truncation, because every
			// truncate check also needs the length to be above 0.
			_truncateLength = int.Parse(GetSetting("VendorTopContentTitleTruncateLength", "0"), CultureInfo.InvariantCulture);
			if (_truncateLength == 0)
			{
			  _truncateLength = _defaultTruncateLength;
			}

			if (vendorParameter != null && !string.IsNullOrEmpty(vendorParameter.ParameterValue))
			{
				// The value holds '|'-separated items of the form
				// "contentId,typeNumber,sortOrder"; for example, "12,5,2" gives content id 12,
				// type value 5 and sort order 2. An item with fewer than three comma parts throws
				// when it is indexed.
				var arrVdContent = vendorParameter.ParameterValue.Split('|');
				foreach (string vendorContent in arrVdContent)
				{
					int categoryId, productId;
					int contentId;
					var productIdString = vendorContent.Split(',')[0];
					var contentType = vendorContent.Split(',')[1];
					var sortOrderString = vendorContent.Split(',')[2];

					// The local names do not match their roles: categoryId holds the content id,
					// productId holds the numeric content type, and contentId holds the sort
					// order. An item with any non-numeric part is skipped.
					if (int.TryParse(productIdString, out categoryId) && int.TryParse(contentType, out productId) && int.TryParse(sortOrderString, out contentId))
					{
						var content = new ContentToContent();
						content.ContentId = categoryId;
						content.SortOrder = contentId;
						content.ContentType = (ContentType)productId;
						contentToContent.Add(content);
					}
				}
			}
		}

		private void RenderTopContent()
		{
			// This checks only that items were parsed. If every item is later skipped, the heading
			// and an empty list still render and the module is not flagged empty.
			if (contentToContent.Any())
			{
				var stringWriter = new StringWriter(CultureInfo.CurrentCulture);
				var writer = new HtmlTextWriter(stringWriter);

			  writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorTopContent module");
			  writer.RenderBeginTag(HtmlTextWriterTag.Div);
			  writer.RenderBeginTag(HtmlTextWriterTag.H3);
			  writer.Write("Top Content");
			  writer.RenderEndTag();//H3 Tag End

			  writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorContent");
			  writer.RenderBeginTag(HtmlTextWriterTag.Div);
			  RenderContent(writer);
			  writer.RenderEndTag();//Div Tag End
			  writer.RenderEndTag();//Div Tag End

			  vendorTopContentLiteral.Text = stringWriter.ToString();
		}
			else
				_isEmpty = true;
		}

		private void RenderContent(HtmlTextWriter writer)
		{
			var parameters = new StringDictionary();
			// Passed to GenerateNavigateUrl for categories and products, so the generated links
			// carry the vendor id.
			parameters.Add("vids", _vendorId.ToString(CultureInfo.InvariantCulture));
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorTopContentList");
			
			//Render HTML Ul Tag
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			// Ascending sort order. Content types other than article, category and product are
			// ignored.
			foreach (var cntToCnt in contentToContent.OrderBy(ctc=>ctc.SortOrder))
			{
				switch (cntToCnt.ContentType)
				{
					case ContentType.Article:
						RenderArticleContent(cntToCnt, writer);
			break;
					case ContentType.Category:
						RenderCategoryContent(cntToCnt, writer, parameters);
						break;
					case ContentType.Product:
						RenderProductContent(cntToCnt, writer, parameters);
						break;
				}
			}
			//Render HTML Ul Tag End
			writer.RenderEndTag();
		}

		private void RenderArticleContent(ContentToContent articleContent, HtmlTextWriter writer)
		{
			var url = string.Empty;
			var classContent = string.Empty;

			var article = _articleService.GetArticle(articleContent.ContentId);
			// Shown only when the article exists, is published and is localized for the current
			// user's location; the link also needs a non-empty url and title.
			if (article != null && article.Published == true && _articleService.IsLocalizedArticle(article, SiteContext.Current.CurrentUser.Location))
			{
		url = _articleService.GetArticleUrl(article);
				if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(article.Title))
		{
					var articleType = _articleService.GetArticleType(article.TypeId);
					classContent = "vendorTopContentType articles";
			if (articleType != null)
			{
						// The camel-cased type name is added as a second class after "articles".
						classContent = string.Format("{0} {1}", classContent, StringHelper.GetCamelCaseText(articleType.ArticleTypeName));
			}

					writer.AddAttribute(HtmlTextWriterAttribute.Class, classContent);
			writer.RenderBeginTag(HtmlTextWriterTag.Li);

					writer.AddAttribute(HtmlTextWriterAttribute.Class, "articleType");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			if (articleType != null)
			{
				writer.WriteEncodedText(articleType.ArticleTypeName);
			}

			writer.RenderEndTag();
				
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorTopContentTitle");
			writer.RenderBeginTag(HtmlTextWriterTag.H6);

					writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
					// Longer titles are cut to _truncateLength through StringHelper.Truncate and
					// "..." is appended. The new title is written back onto the fetched article
					// object.
					if (article.Title.Length > _truncateLength && _truncateLength > 0)
					{
					  article.Title = StringHelper.Truncate(article.Title, _truncateLength) + "...";
					}
					writer.WriteEncodedText(article.Title);
			writer.RenderEndTag();

			writer.RenderEndTag();
			writer.RenderEndTag();
				}
			}
		}

		private void RenderCategoryContent(ContentToContent categoryContent, HtmlTextWriter writer, StringDictionary parameters)
		{
			var classContent = "vendorTopContentType category";
			var url = string.Empty;
			var newWindow = false;
			var category = _categoryService.GetCategory(categoryContent.ContentId);
			if (category != null && category.Enabled)
			{
			// A category with a UrlId uses the stored url and its NewWindow flag. If that url
			// lookup returns null, url stays empty and the category is skipped. A category without
			// a UrlId gets a generated url that opens in the same window.
			if (category.UrlId != null)
			{
					var urlDetail = _urlService.GetUrlByUrlId(category.UrlId.Value);
				if (urlDetail != null)
				{
						url = urlDetail.UrlText;
						newWindow = urlDetail.NewWindow;
					}
				}
				else
					{
						url = base.GenerateNavigateUrl(categoryContent.ContentType, categoryContent.ContentId, parameters);
						newWindow = false;
					}
	
				if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(category.Name))
		{
						writer.AddAttribute(HtmlTextWriterAttribute.Class, classContent);
			writer.RenderBeginTag(HtmlTextWriterTag.Li);

						writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorTopContentTitle");
			writer.RenderBeginTag(HtmlTextWriterTag.H6);

						writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
			// Target must be added before the anchor's RenderBeginTag, because attributes apply to
			// the next tag that begins.
			if (newWindow)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
			}
			writer.RenderBeginTag(HtmlTextWriterTag.A);

						if (category.Name.Length > _truncateLength && _truncateLength > 0)
						{
							category.Name = StringHelper.Truncate(category.Name, _truncateLength) + "...";
						}
						writer.WriteEncodedText(category.Name);
			writer.RenderEndTag();
						
			writer.RenderEndTag();
			writer.RenderEndTag();
				}
			}
		}

		private void RenderProductContent(ContentToContent productContent, HtmlTextWriter writer, StringDictionary parameters)
		{
			var classContent = "vendorTopContentType product";
			var url = string.Empty;
			var product = _productService.GetProduct(productContent.ContentId);
			// Products must exist, be enabled and be localized for the user's location. Their url
			// is always generated and never opens a new window.
			if (product != null && product.Enabled && _productService.IsLocalizedProduct(product, SiteContext.Current.CurrentUser.Location))
			{
				url = base.GenerateNavigateUrl(productContent.ContentType, productContent.ContentId, parameters);
				if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(product.Name))
			{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, classContent);
			writer.RenderBeginTag(HtmlTextWriterTag.Li);

					writer.AddAttribute(HtmlTextWriterAttribute.Class, "vendorTopContentTitle");
			writer.RenderBeginTag(HtmlTextWriterTag.H6);

					writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
					if (product.Name.Length > _truncateLength && _truncateLength > 0)
					{
					  product.Name = StringHelper.Truncate(product.Name, _truncateLength) + "...";
					}
					writer.WriteEncodedText(product.Name);
			writer.RenderEndTag();
						
			writer.RenderEndTag();
			writer.RenderEndTag();
				}
			}
		}
	}
}
