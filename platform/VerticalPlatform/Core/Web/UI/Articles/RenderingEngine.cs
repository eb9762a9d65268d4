/*
 * Builds article HTML as strings. A section is written in three steps: the header opens a div, the
 * section's resources are rendered, and the footer closes the div. Because of that, each header
 * call needs a matching footer call. GetRenderedResource picks the output by the resource's kind:
 * a related-products list, a related-categories list, or the resource's own content. Both lists
 * read the article's links to other content on the site, load each linked item, skip items that
 * are missing or disabled, and return an empty string when nothing is left, so the caller can
 * leave the block out.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Dto.Articles;
using VerticalPlatform.Core.Web.UI.Articles.Parameters;

namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>Writes the HTML of article sections and of the resources that are not controls of the page.</summary>
	public static class RenderingEngine
	{
		/// <summary>Opens a section: div.section (id "section{id}"; in a popup also jqmWindow) with its title, when it has one.</summary>
		public static string GetRenderedSectionHeader(int articleId, Section section, int siteId, bool isPopup, string pageName, string pageTitle)
		{
			// For section 12 in a popup this gives <div id="section12" class="section jqmWindow">.
			// The div is left open on purpose; GetRenderedSectionFooter closes it.
			string html = "<div id=\"section" + section.Id + "\" class=\"section" + (isPopup ? " jqmWindow" : string.Empty) + "\">";
			// The title is HTML-encoded, and no h2 is written when the title is null or empty.
			return string.IsNullOrEmpty(section.Title) ? html : html + "<h2 class=\"sectionTitle\">" + HttpUtility.HtmlEncode(section.Title) + "</h2>";
		}

		/// <summary>The article's heading: its title (h1), subtitle and publishing date; empty when there is no such article on the site.</summary>
		public static string ComposeArticleHeading(int articleId, int siteId)
		{
			Data.Entities.Article article = ServiceFactory.CreateService<ArticleService>().GetArticle(articleId);
			// An article that belongs to another site gives an empty heading, the same as a
			// missing one.
			if (article == null || article.SiteId != siteId)
			{
				return string.Empty;
			}

			return "<div class=\"articleHeading\"><h1>" + HttpUtility.HtmlEncode(article.Title) + "</h1>"
				+ (string.IsNullOrEmpty(article.SubTitle) ? string.Empty : "<h2 class=\"subTitle\">" + HttpUtility.HtmlEncode(article.SubTitle) + "</h2>")
				+ "<span class=\"datePublished\">" + article.DatePublished.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture) + "</span></div>";
		}

		/// <summary>
		/// Closes the div opened by GetRenderedSectionHeader, so call it once for each header.
		/// </summary>
		public static string GetRenderedSectionFooter(Section section, bool isPopup)
		{
			return "</div>";
		}

		/// <summary>
		/// The resource's HTML: its text, or the list of the article's related products or categories; empty when
		/// there is nothing to show.
		/// </summary>
		public static string GetRenderedResource(int articleId, Resource resource, int siteId, bool isPopup, bool isPrintFriendly, RenderingParameters parameters, string pageName, string pageTitle)
		{
			// The type is checked before ResourceType, so any RelatedProductsResource becomes a
			// product list. The "as" cast gives null for other parameter types, and the list then
			// uses only linked products and their default URLs.
			if (resource is RelatedProductsResource)
			{
				return RenderRelatedProducts(articleId, (RelatedProductsResource)resource, siteId, parameters as RelatedProductRenderingParameters);
			}

			if (resource.ResourceType == ResourceType.RelatedCategories)
			{
				return RenderRelatedCategories(articleId, siteId);
			}

			// Any other resource is its Content wrapped in div.resource. Empty content gives an
			// empty string, not an empty div.
			return string.IsNullOrEmpty(resource.Content) ? string.Empty : "<div class=\"resource\">" + resource.Content + "</div>";
		}

		/// <summary>The video player of the resource's video (the account's player playerId), at the resource's size.</summary>
		public static string GetRenderedVideo(int articleId, VideoResource resource, int siteId, bool isPopup, string pageName, string pageTitle, string playerId)
		{
			// The video id and player id are attribute-encoded, and the account id comes from
			// configuration. The autoplay attribute is written only when IsAutoPlay is set.
			return "<video class=\"video-js\" data-video-id=\"" + HttpUtility.HtmlAttributeEncode(resource.VideoId) + "\" data-account=\"" + MelraDex.Web.Configuration.BrightcoveAccountId
				+ "\" data-player=\"" + HttpUtility.HtmlAttributeEncode(playerId) + "\" data-embed=\"default\" width=\"" + resource.Width + "\" height=\"" + resource.Height + "\""
				+ (resource.IsAutoPlay ? " autoplay" : string.Empty) + " controls></video>";
		}

		/// <summary>
		/// Gathers product ids from the article's product links plus FixedProductIds, then loads
		/// each distinct id and lists the enabled products.
		/// </summary>
		private static string RenderRelatedProducts(int articleId, RelatedProductsResource resource, int siteId, RelatedProductRenderingParameters parameters)
		{
			var productService = ServiceFactory.CreateService<ProductService>();
			List<int> productIds = ServiceFactory.CreateService<ContentService>().GetContentToContentByContentTypes(siteId, ContentType.Article, ContentType.Product, articleId)
				.Select(c => c.AssociatedContentId).ToList();
			if (parameters != null && !string.IsNullOrEmpty(parameters.FixedProductIds))
			{
				// FixedProductIds "7,9" appends 7 and 9 after the linked ids. An empty piece such
				// as "7,,9" makes int.Parse throw a FormatException.
				productIds.AddRange(parameters.FixedProductIds.Split(',').Select(id => int.Parse(id, CultureInfo.InvariantCulture)));
			}

			string items = string.Empty;
			// Distinct lists a product once even when it is both linked and fixed. Missing or
			// disabled products are skipped.
			foreach (Product product in productIds.Distinct().Select(productService.GetProduct).Where(p => p != null && p.Enabled))
			{
				// With ProductTitleLength 10, a 14-character name becomes its first 10 characters
				// plus "...". A length of 0 or less leaves the name whole.
				string name = resource.ProductTitleLength > 0 && product.Name.Length > resource.ProductTitleLength ? product.Name.Substring(0, resource.ProductTitleLength) + "..." : product.Name;
				string url = UrlProvider.GenerateNavigateUrl(ContentType.Product, product.Id, siteId);
				// When the resource names a lead-form page and parameters are given, the link goes
				// to that page with the product id in the query. StringDictionary lowercases its
				// keys, so a parameter name "ContentId" is written as "contentid=42".
				if (!string.IsNullOrEmpty(resource.NavigateUrl) && parameters != null)
				{
					var query = new StringDictionary { { parameters.ContentIdParameterName, product.Id.ToString(CultureInfo.InvariantCulture) } };
					url = UrlProvider.GenerateNavigateUrl(resource.NavigateUrl, query, siteId);
				}

				items += "<li><a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + HttpUtility.HtmlEncode(name) + "</a></li>";
			}

			// An empty string is returned when there are no items, so no empty ul is written.
			return items.Length == 0 ? string.Empty : "<ul class=\"relatedProducts\">" + items + "</ul>";
		}

		private static string RenderRelatedCategories(int articleId, int siteId)
		{
			var categoryService = ServiceFactory.CreateService<CategoryService>();
			string items = string.Empty;
			// The same pattern as the product list, but with no fixed ids, no deduplication and no
			// name truncation.
			foreach (var link in ServiceFactory.CreateService<ContentService>().GetContentToContentByContentTypes(siteId, ContentType.Article, ContentType.Category, articleId))
			{
				Category category = categoryService.GetById(link.AssociatedContentId);
				if (category != null && category.Enabled)
				{
					items += "<li><a href=\"" + HttpUtility.HtmlAttributeEncode(UrlProvider.GenerateNavigateUrl(ContentType.Category, category.Id, siteId)) + "\">" + HttpUtility.HtmlEncode(category.Name) + "</a></li>";
				}
			}

			return items.Length == 0 ? string.Empty : "<ul class=\"relatedCategories\">" + items + "</ul>";
		}
	}
}
