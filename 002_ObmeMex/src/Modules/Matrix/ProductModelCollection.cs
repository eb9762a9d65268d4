using VerticalPlatform.Core.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data;


namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// A collection of ProductModels.
    /// </summary>
    public class ProductModelCollection : Collection<ProductModel>
    {
    }
}
