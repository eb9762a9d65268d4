// Namespaces the project's files import but take no type from (an empty namespace exists only in source).
namespace VerticalPlatform.Extensibility
{
}
namespace VerticalPlatform.Core.Common
{
}
namespace VerticalPlatform.Core.Data.Entities.Pages
{
}
namespace VerticalPlatform.Core.ExceptionHandling
{
}
namespace VerticalPlatform.Core.Configuration
{
}
namespace MelraDex.Web.Tracking.ECommerce
{
}
namespace VerticalPlatform.Core.Caching
{
}
namespace VerticalPlatform.Core.Util
{
}
namespace VerticalPlatform.Core.Search
{
}
namespace VerticalPlatform.Core.Utilities
{
}
namespace VerticalPlatform.Core.Extensibility.Models
{
}
namespace MelraDex.Web.Forms
{
}
namespace MelraDex.Web.Routing
{
}
namespace MelraDex.Web.Services
{
}
namespace MelraDex.Web.UI.Pages
{
}
namespace VerticalPlatform.Caching
{
}
namespace VerticalPlatform.UI.Forms.Core.Data
{
}
namespace VerticalPlatform.Messaging.Services
{
}
namespace VerticalPlatform.Core.Security
{
}
namespace VerticalPlatform.UI.Forms.Controls
{
}
namespace VerticalPlatform.UI.Forms.Controls.Components
{
}
namespace VerticalPlatform.UI.Forms.FormComponents
{
}
namespace VerticalPlatform.Core.Constants
{
}
namespace VerticalPlatform.Core.Controls
{
}
namespace MelraDex.Web.Data.Entities
{
}
namespace MelraDex.Web.Data.CompositeEntities
{
}
namespace MelraDex.Web.UI.Controls
{
}
namespace VerticalPlatform.Core.Logging
{
}
namespace VerticalPlatform.Core.Web.Dto.Navigation
{
}
namespace VerticalPlatform.Elastic.Core.Facets
{
}
namespace VerticalPlatform.Core.Data.Daos
{
}
namespace VerticalPlatform.Core.Data.Enumerators
{
}
namespace VerticalPlatform.Core.Data.SqlServer
{
}
namespace VerticalPlatform.Core.Services.Entities
{
}
namespace VerticalPlatform.Core.Web.UI.Ratings
{
}
namespace VerticalPlatform.Extensions
{
}
namespace VerticalPlatform.Core.Extensions.Services
{
}
namespace ObmeMex.Helpers
{
}
namespace ObmeMex.Modules.UI.Controls
{
}
namespace ObmeMex.Modules.UI.Controls.Comparison
{
}
namespace ObmeMex.Modules.UI.Controls.Tip
{
}
namespace ObmeMex.Modules.ProductSorting.Base
{
}
namespace VerticalPlatform.Core.ParameterManagement.Parameters
{
}
namespace MelraDex.Web.Helpers.Filter
{
}
namespace VerticalPlatform.Core.Helpers.WindowsConfiguration
{
}
namespace VerticalPlatform.Core.Wcag.WcagXhtml
{
}
namespace VerticalPlatform.Core.Data.Entities.Enumerations
{
}
namespace VerticalPlatform.Core.Data.SqlClient
{
}
namespace MelraDex.Web.BreadCrumb
{
}
namespace MelraDex.Web.Setting
{
}
namespace MelraDex.Web.Site.Configuration
{
}
namespace MelraDex.Web.Security
{
}
namespace VerticalPlatform.Core.Data.Entities.Providers
{
}
namespace VerticalPlatform.Core.Data.Helpers
{
}
namespace VerticalPlatform.Core.Enums

{
}
namespace VerticalPlatform.Core.Data.Specification
{
}
namespace MelraDex.Web.SmartOrganizer
{
}
namespace VerticalPlatform.Core.Databases
{
}
namespace ObmeMex.Modules.Forms
{
}
namespace MelraDex.Web.Services.Common
{
}
namespace VerticalPlatform.Core.Business
{
}
namespace VerticalPlatform.Core.Context
{
}
namespace VerticalPlatform.Core.Data.Parameters
{
}
namespace VerticalPlatform.Core.Processing
{
}
namespace VerticalPlatform.Core.Processing.EntityActions
{
}
namespace VerticalPlatform.Core.Processing.FormSubmit
{
}
namespace VerticalPlatform.Core.Processing.Search
{
}
namespace ObmeMex.Modules.StaticHtml.Code
{
}
namespace MelraDex.Web.Data.Entities.Parameters
{
}
namespace VerticalPlatform.ElasticSearch.NEST
{
}
namespace VerticalPlatform.Core.Data.DataHelper
{
}
