/*
 * Shows an HTML snippet stored as the CategoryQuickLinks parameter of a category chosen from the
 * query string. OnLoad loads the parameter and writes its value as raw inner HTML. IsEmpty applies
 * the same null-or-blank test, so the module is empty whenever nothing was written.
 */
using System;
using System.Web.UI.HtmlControls;

using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

using MelraDex.Web.UI;


namespace ObmeMex.Modules.CategoryModules
{
    public partial class CategoryQuickLinks : ModuleBase
    {
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
      
        private int _categoryId;
        private int CategoryId
        {
            get
            {
                // Zero doubles as not-yet-resolved, and ncatid wins over catid. When neither is a
                // number the value stays 0 and is looked up again on the next read.
                if (_categoryId == 0)
                {
                    int tempCategoryId;
                    if (!string.IsNullOrEmpty(Request.QueryString["ncatid"]) && int.TryParse(Request.QueryString["ncatid"], out tempCategoryId))
                    {
                        _categoryId = tempCategoryId;
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out tempCategoryId))
                    {
                        _categoryId = tempCategoryId;
                    }
                }

                return _categoryId;
            }
        }

        private VerticalPlatform.Core.Data.Entities.Parameters.CategoryParameter _categoryQuickLinksParameter;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _categoryQuickLinksParameter = _categoryService.GetCategoryParameter(CategoryId, ParameterType.CategoryQuickLinks);

            if (_categoryQuickLinksParameter != null && !string.IsNullOrWhiteSpace(_categoryQuickLinksParameter.ParameterValue))
            {
                quickLinksHtml.InnerHtml = _categoryQuickLinksParameter.ParameterValue;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                return _categoryQuickLinksParameter == null || string.IsNullOrWhiteSpace(_categoryQuickLinksParameter.ParameterValue);
            }
        }
    }
}
