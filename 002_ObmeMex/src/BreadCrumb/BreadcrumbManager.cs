/*
 * Builds the breadcrumb trail for a request and can write it back for the next one. It reads an
 * earlier trail from the "Breadcrumb" cookie and keeps the part that still fits the current page.
 * If none fits, it derives a path from the category hierarchy through CategoryService. It then
 * appends the crumb for the current category, product, vendor, search option or forum page. Every
 * populate method appends to the shared Items collection, so a second populate call on the same
 * manager adds to the first one's result. GetNavigationLinks turns Items into display links, and
 * SetBreadcrumbCookie writes them to the response.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Dto.GuidedBrowser;
using MelraDex.Web;
using MelraDex.Web.Helpers;

namespace ObmeMex.BreadCrumb
{
    public class BreadcrumbManager
    {
        #region Constants

        /// <summary>
        /// The cookie name used for both reading and writing; the two must match for a trail to
        /// carry from one request to the next.
        /// </summary>
        private const string BreadcrumbCookieKey = "Breadcrumb";
  
        #endregion

        private HttpRequest _request;
        private HttpResponse _response;
        public ItemCollection Items { get { return _items; } }
        /// <summary>
        /// Holds the trail for this request in display order. Populate methods append to it, and
        /// SetBreadcrumbCookie serializes it in the same order.
        /// </summary>
        private ItemCollection _items = new ItemCollection();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        /// <summary>
        /// A single parser serves two jobs: it reads cookie values into an ItemCollection and
        /// creates the category, product, vendor and search-option items appended below.
        /// </summary>
        private Parser _parser = new Parser();

        public BreadcrumbManager(HttpRequest request, HttpResponse response)
        {
            _request = request;
            _response = response;
        }

        /// <summary>
        /// Writes the current Items, serialized by ItemCollection.GetItems, as a fresh cookie. No
        /// Expires value is set, so browsers keep it only for the session.
        /// </summary>
        public void SetBreadcrumbCookie()
        {
            HttpCookie c = new HttpCookie(BreadcrumbCookieKey);
            c.Value = Items.GetItems();
            _response.Cookies.Add(c);
        }

        /// <summary>
        /// Maps items to links one for one and in order. Text and URL come straight from each item,
        /// so crumbs restored from the cookie show whatever the parser put in them.
        /// </summary>
        public List<NavigationLink> GetNavigationLinks()
        {
            List<NavigationLink> navigationLinks = new List<NavigationLink>();

            foreach (Item item in Items)
            {
                NavigationLink link = new NavigationLink
                {
                    DisplayName = item.DisplayText,
                    NavigateUrl = item.NavigationUrl
                };

                navigationLinks.Add(link);
            }

            return navigationLinks;
        }

        /// <summary>
        /// Returns null when the request carries no breadcrumb cookie, and callers read null as "no
        /// earlier trail".
        /// </summary>
        public HttpCookie GetBreadcrumbCookie()
        {
            return _request.Cookies.Get(BreadcrumbCookieKey);
        }

        /// <summary>
        /// Returns null for a null, empty or non-numeric id such as "abc" without calling the
        /// service. For "42" it returns whatever GetById gives for 42.
        /// </summary>
        private Category GetCategory(string categoryId)
        {
            Category category = null;

            if (!String.IsNullOrEmpty(categoryId))
            {
                int id = 0;

                if (Int32.TryParse(categoryId, out id))
                {
                    category = _categoryService.GetById(id);
                }
            }

            return category;
        }

        /// <summary>
        /// Restores the whole saved trail except category-listing entries. For example, a cookie
        /// holding category, listing and product gives category then product.
        /// </summary>
        public void PopulateBreadcrumbItems()
        {
            HttpCookie c = GetBreadcrumbCookie();

            if (c != null)
            {
                ItemCollection items = _parser.Parse(c.Value);

                foreach (Item item in items)
                {
                    if (item.ItemType != ContentType.CategoryListing)
                    {
                        Items.Add(item);
                    }
                }
            }
        }
        /// <summary>
        /// Returns without adding anything when catid is missing or unresolvable. gpcatid is looked
        /// up only after pcatid resolves, so a grandparent without a parent is ignored.
        /// </summary>
        public void PopulateBreadcrumbItemsUsingQueryString()
        {
            Category category = GetCategory(_request.QueryString["catid"]);

            if (category == null)
            {
                return;
            }

            Category parentCategory = GetCategory(_request.QueryString["pcatid"]);
            Category grandparentCategory = null;

            if (parentCategory != null)
            {
                grandparentCategory = GetCategory(_request.QueryString["gpcatid"]);
            }

            PopulateBreadcrumbItems(category, parentCategory, grandparentCategory);
        }

        /// <summary>
        /// Uses the same lookups as the parameterless overload but first renames the leaf category,
        /// so the last crumb shows the given name.
        /// </summary>
        public void PopulateBreadcrumbItemsUsingQueryString(string leafCategoryName)
        {
            Category category = GetCategory(_request.QueryString["catid"]);
            category.Name = leafCategoryName;
            Category parentCategory = GetCategory(_request.QueryString["pcatid"]);
            Category grandparentCategory = null;

            if (parentCategory != null)
            {
                grandparentCategory = GetCategory(_request.QueryString["gpcatid"]);
            }

            PopulateBreadcrumbItems(category, parentCategory, grandparentCategory);
        }

        /// <summary>
        /// Picks one of three strategies. A trunk category gets a single crumb. With a known
        /// parent, a saved cookie trail is cut to end at that parent; without a cookie, a trunk
        /// parent is followed by the category. Anything else falls back to the first parent path
        /// found in the hierarchy. Only the current category's crumb gets the current query string;
        /// parent crumbs get an empty one.
        /// </summary>
        public void PopulateBreadcrumbItems(Category category, Category parentCategory, Category grandparentCategory)
        {
            bool success = false;

            if (category.IsTrunk())
            {
                success = true;
                Items.Add(_parser.GetCategoryItem(category, parentCategory, SiteContext.Current.QueryString));
            }
            else if (parentCategory != null)
            {
                HttpCookie c = GetBreadcrumbCookie();

                if (c != null)
                {
                    ItemCollection items = _parser.Parse(c.Value);
                    success = PopulateBreadcrumbItems(items, category, parentCategory, grandparentCategory);
                }
                else if (parentCategory.IsTrunk())
                {
                    Items.Add(_parser.GetCategoryItem(parentCategory, grandparentCategory, string.Empty));
                    Items.Add(_parser.GetCategoryItem(category, parentCategory, SiteContext.Current.QueryString));
                    success = true;
                }
            }

            // success is still false when the cookie trail could not be matched to the parent, or
            // when there is no cookie and the parent is not a trunk. In those cases the hierarchy
            // supplies the whole trail.
            if (!success)
            {
                PopulateFirstParentBreadCrumbItems(category);
            }
        }

        /// <summary>
        /// Copies category items from the saved trail up to and including the parent, skipping all
        /// other item types. For example, saved A, B, C with parent B gives A, B and then the
        /// current category. Nothing reaches Items unless a parent position is settled, which lets
        /// the caller fall back cleanly on false.
        /// </summary>
        private bool PopulateBreadcrumbItems(ItemCollection items, Category category, Category parentCategory, Category grandparentCategory)
        {
            ItemCollection itemsToAdd = new ItemCollection();
            bool success = false;
            bool parentCategoryFound = false;

            foreach (Item item in items)
            {
                if (item.ItemType == ContentType.Category)
                {
                    itemsToAdd.Add(item);

                    if (item.ItemId == parentCategory.Id)
                    {
                        parentCategoryFound = true;
                        break;
                    }
                }
            }

            // When the loop never broke, itemsToAdd holds every saved category, so its last entry
            // is the deepest one. FixParents decides whether that entry may sit directly above the
            // parent, in which case the parent crumb is appended after it.
            if (!parentCategoryFound && grandparentCategory != null
                && itemsToAdd.Count > 0 && FixParents(category, parentCategory, grandparentCategory, itemsToAdd[itemsToAdd.Count - 1].ItemId))
            {
                parentCategoryFound = true;
                itemsToAdd.Add(_parser.GetCategoryItem(parentCategory, grandparentCategory, string.Empty));
            }

            if (parentCategoryFound)
            {
                Items.AddRange(itemsToAdd);
                Items.Add(_parser.GetCategoryItem(category, parentCategory, SiteContext.Current.QueryString));
                success = true;
            }

            return success;
        }


        /// <summary>
        /// If the saved trail contains this category, its category items are kept up to and
        /// including it. For example, saved A, B, C, D for C gives A, B, C, and the saved C crumb
        /// is reused as the last crumb.
        /// </summary>
        public void PopulateBreadcrumbItems(Category category)
        {
            HttpCookie c = GetBreadcrumbCookie();

            if (c != null)
            {
                ItemCollection items = _parser.Parse(c.Value);
                Item existingCategory = items.FirstOrDefault(i => i.ItemType == ContentType.Category &&
                    i.ItemId == category.Id);

                if (existingCategory != null)
                {
                    foreach (Item item in items)
                    {
                        if (item.ItemType == ContentType.Category)
                        {
                            Items.Add(item);

                            if (item.ItemId == category.Id)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // The test is on Items as a whole, so anything added before this call also stops the
            // hierarchy fallback.
            if (Items.Count == 0)
            {
                PopulateFirstParentBreadCrumbItems(category);
            }
        }

        /// <summary>
        /// Builds the trail by the same rules as the single-category overload, then appends the
        /// product as the last crumb when one is given. A null product leaves just the category
        /// trail.
        /// </summary>
        public void PopulateBreadcrumbItems(Product product, Category category)
        {
            HttpCookie c = GetBreadcrumbCookie();

            if (c != null)
            {
                ItemCollection items = _parser.Parse(c.Value);
                Item existingCategory = items.FirstOrDefault(i => i.ItemType == ContentType.Category &&
                    i.ItemId == category.Id);

                if (existingCategory != null)
                {
                    foreach (Item item in items)
                    {
                        if (item.ItemType == ContentType.Category)
                        {
                            Items.Add(item);

                            if (item.ItemId == category.Id)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            if (Items.Count == 0)
            {
                PopulateFirstParentBreadCrumbItems(category);
            }

            if (product != null)
            {
                Items.Add(_parser.GetProductItem(product));
            }
        }

        /// <summary>
        /// Keeps the saved trail minus category listings, like PopulateBreadcrumbItems(), then
        /// appends the vendor crumb whether or not a cookie existed.
        /// </summary>
        public void PopulateBreadcrumbItems(Vendor vendor)
        {
            HttpCookie c = GetBreadcrumbCookie();

            if (c != null)
            {
                ItemCollection items = _parser.Parse(c.Value);

                foreach (Item item in items)
                {
                    if (item.ItemType != ContentType.CategoryListing)
                    {
                        Items.Add(item);
                    }
                }
            }

            Items.Add(_parser.GetVendorItem(vendor));
        }

        /// <summary>
        /// Builds the category trail as in the single-category overload. A search-option crumb
        /// follows only when OptionSegmentKey is positive; zero or negative keys add nothing.
        /// </summary>
        public void PopulateBreadcrumbItems(Category category, SearchOptionSegmentInformation segmentInformation)
        {
            HttpCookie c = GetBreadcrumbCookie();

            if (c != null)
            {
                ItemCollection items = _parser.Parse(c.Value);
                Item existingCategory = items.FirstOrDefault(i => i.ItemType == ContentType.Category &&
                    i.ItemId == category.Id);

                if (existingCategory != null)
                {
                    foreach (Item item in items)
                    {
                        if (item.ItemType == ContentType.Category)
                        {
                            Items.Add(item);

                            if (item.ItemId == category.Id)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            if (Items.Count == 0)
            {
                PopulateFirstParentBreadCrumbItems(category);
            }

            if (segmentInformation.OptionSegmentKey > 0)
            {
                Items.Add(_parser.GetSearchOptionItem(segmentInformation));
            }
        }

        /// <summary>
        /// Decides whether the deepest saved category, lastCategoryItemInList, can stand directly
        /// above the parent. The first test passes when that id is one of the category's parents
        /// according to the service. Otherwise, when the given parent and its branch to the
        /// category are both enabled, it succeeds only if the grandparent has that id. When they
        /// are not both enabled, it tries the first listed parent and succeeds if that id is among
        /// that parent's own parents.
        /// </summary>
        private bool FixParents(Category category, Category parentCategory, Category grandParentCategory, int lastCategoryItemInList)
        {
            bool success = false;
            CategoryCollection parents = _categoryService.GetParentCategories(category.Id);

            Category parent = parents.FirstOrDefault(c => c.Id == lastCategoryItemInList);

            if (parent != null)
            {
                parentCategory = parent;
                success = true;
            }

            if (!success)
            {
                bool fixParent = true;

                // A null or disabled parent, or a missing or disabled branch between parent and
                // category, marks the parent for replacement.
                if (parentCategory != null && parentCategory.Enabled)
                {
                    CategoryBranch branch = _categoryService.GetCategoryBranch(parentCategory, category);

                    if (branch != null && branch.Enabled)
                    {
                        fixParent = false;
                    }
                }

                if (fixParent)
                {
                    // This code is attempting to set the parent categories
                    // with the first available parent, it's not an optimal solution
                    
                    if (parents.Count > 0)
                    {
                        parent = parents[0];

                        // The only caller passes a non-null grandparent, so this check passes
                        // there.
                        if (grandParentCategory != null)
                        {
                            Category grandparent = _categoryService.GetParentCategories(parent.Id).FirstOrDefault(c => c.Id == lastCategoryItemInList);

                            if (grandparent != null)
                            {
                                success = true;
                                parentCategory = parent;
                                grandParentCategory = grandparent;
                            }
                        }
                    }
                }
                else if (grandParentCategory != null && grandParentCategory.Id == lastCategoryItemInList)
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Adds one crumb per ancestor from the top down, each linked to its own parent id. The
        /// category comes last, linked to the last ancestor added. With no ancestors it gets a null
        /// parent id. For example, the path P, Q gives P, Q, category, with Q as the category's
        /// parent.
        /// </summary>
        private void PopulateFirstParentBreadCrumbItems(Category category)
        {
            CategoryParentCollection parents = GetFirstParentCategories(category);
            int? lastAddedItemId = null;

            if (parents != null)
            {
                for (int i = 0; i < parents.Count; i++)
                {
                    Items.Add(_parser.GetCategoryItem(parents[i].CategoryId, parents[i].ParentCategoryId, string.Empty));
                    lastAddedItemId = parents[i].CategoryId;
                }
            }

            Items.Add(_parser.GetCategoryItem(category, lastAddedItemId, SiteContext.Current.QueryString));
        }

        /// <summary>
        /// Walks upward from the category through the records from
        /// GetAllPathsCategoriesByCategoryId, pushing each chosen parent onto a stack until a
        /// ProductCategory record is reached. A category with no usable parent above it is popped
        /// and its id added to invalidParents, so later lookups try other branches. Example: C's
        /// record names B, and B's names A, a product category; B then A are pushed, and popping
        /// yields A, B.
        /// </summary>
        private CategoryParentCollection GetFirstParentCategories(Category category)
        {
            CategoryParentCollection allPaths = _categoryService.GetAllPathsCategoriesByCategoryId(category.Id);
            List<int> invalidParents = new List<int>();
            Stack<CategoryParent> stackStartCategory = new Stack<CategoryParent>();
            // Only the first record naming the category as a subcategory is used to start. With
            // none, the result is empty and the category stands alone.
            CategoryParent parent = allPaths.FirstOrDefault(c => c.SubcategoryId == category.Id);

            if (parent != null)
            {
                // A direct parent that is already a product category ends the path at once, as the
                // else branch shows.
                if (parent.CategoryType != CategoryType.ProductCategory)
                {
                    CategoryParent possibleParent = allPaths.FirstOrDefault(c => c.SubcategoryId == parent.CategoryId && !invalidParents.Contains(c.CategoryId));

                    if (possibleParent != null)
                    {
                        parent.ParentCategoryId = possibleParent.CategoryId;
                    }

                    stackStartCategory.Push(parent);

                    // Find successive parents until the product category is found
                    while (true)
                    {
                        CategoryParent newParent = null;

                        // An empty stack means every branch above the chosen parent failed. The
                        // search restarts from another direct parent of the category that is not
                        // yet invalid, and stops when none remain.
                        if (stackStartCategory.Count == 0)
                        {
                            newParent = allPaths.FirstOrDefault(c => c.SubcategoryId == category.Id && !invalidParents.Contains(c.CategoryId));

                            if (newParent == null)
                            {
                                break;
                            }
                        }
                        else
                        {
                            CategoryParent top = stackStartCategory.Peek();
                            newParent = allPaths.FirstOrDefault(c => c.SubcategoryId == top.CategoryId && !invalidParents.Contains(c.CategoryId));
                            
                            // Dead end: drop this category and blacklist its id so that neither
                            // the next lookup nor a restart picks it again.
                            if (newParent == null)
                            {
                                top = stackStartCategory.Pop();
                                invalidParents.Add(top.CategoryId);
                            }
                        }
                            
                        if (newParent != null)
                        {
                            // Sets the record's ParentCategoryId to the next parent above it, so
                            // the crumb built later links to that parent.
                            CategoryParent grandParent = allPaths.FirstOrDefault(c => c.SubcategoryId == newParent.CategoryId && !invalidParents.Contains(c.CategoryId));
                            
                            if (grandParent != null)
                            {
                                newParent.ParentCategoryId = grandParent.CategoryId;
                            }

                            stackStartCategory.Push(newParent);

                            if (newParent.CategoryType == CategoryType.ProductCategory)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    stackStartCategory.Push(parent);
                }
            }

            // Popping reverses push order, so the collection runs from the topmost ancestor down
            // to the nearest parent.
            CategoryParentCollection items = new CategoryParentCollection();

            while (stackStartCategory.Count > 0)
            {
                items.Add(stackStartCategory.Pop());
            }

            return items;
        }

        /// <summary>
        /// Adds up to three forum crumbs in the order topic, thread, post. Topic and thread each
        /// need a positive id; the post needs only a value. The post link is built from threadId,
        /// so a post crumb needs threadId supplied too.
        /// </summary>
        public void PopulateBreadcrumbItemsUsingForumIds(int topicId, int? threadId = null, int? postId = null)
        {
            ForumService forumService = ServiceFactory.CreateService<ForumService>();
            var item = new ForumItem();
            if (topicId > 0)
            {
                var topic = forumService.GetForumTopic(topicId);
                item.ItemId = topic.Id;
                item.DisplayText = topic.Title;
                item.NavigationUrl = UrlBuilder.GetForumThreadPageUrl(topic.Id);
                Items.Add(item);
            }
            
            if (threadId.HasValue && threadId > 0)
            {
                var thread = forumService.GetForumThread(int.Parse(threadId.ToString(), CultureInfo.InvariantCulture));
                item = new ForumItem();
                item.ItemId = thread.Id;
                item.DisplayText = thread.Title;
                item.NavigationUrl = UrlBuilder.GetForumThreadPostListPageUrl(thread.Id);
                Items.Add(item);
            }

            if (postId.HasValue)
            {
                var threadPost = forumService.GetForumThreadPost(int.Parse(postId.ToString(), CultureInfo.InvariantCulture));
                item = new ForumItem();
                item.ItemId = threadPost.Id;
                item.DisplayText = threadPost.Subject;

                item.NavigationUrl = UrlBuilder.GetForumThreadPostDetailPageUrl(int.Parse(threadId.ToString(), CultureInfo.InvariantCulture), threadPost.Id);
                Items.Add(item);
            }
        }

        /// <summary>
        /// Adds one fixed "New Thread" crumb with item id 1 that points at the forum topic page.
        /// </summary>
        public void PopulateBreadcrumbItemsForForum()
        {
            var item = new ForumItem();
            item.ItemId = 1;
            item.DisplayText = "New Thread";
            item.NavigationUrl = UrlBuilder.GetForumTopicPageUrl();
            Items.Add(item);
        }
    }
}
