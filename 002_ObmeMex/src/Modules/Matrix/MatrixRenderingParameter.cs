/*
 * A mutable bag of per-row inputs for the static matrix rendering methods. RenderActions
 * overwrites ActionIndex before each action, and lead rendering sets a flag on the shared
 * MatrixSettings, so one instance should not be shared across rows being rendered at the same
 * time.
 */
using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.Modules.Matrix
{
    public class MatrixRenderingParameter
    {
        public int ModuleInstanceId { get; set; }

        public ProductModel ProductModel { get; set; }

        public Vendor Manufacturer { get; set; }

        /// <summary>
        /// Joined with the product id into the lead tracking key and passed to click-through
        /// tracking.
        /// </summary>
        public int MatrixPosition { get; set; }
        
        public MatrixAction MatrixAction { get; set; }

        public int VendorGroupPosition { get; set; }

        /// <summary>
        /// Set by RenderActions; read to build the "action-N" CSS class.
        /// </summary>
        public int ActionIndex { get; set; }

        public int RowIndex { get; set; }

        public DataManager DataManager { get; set; }

        public MatrixSettings MatrixSettings { get; set; }

        public string ProductUrl { get; set; }

        public bool DisplayImage { get; set; }

        public string SearchOptionIds { get; set; }

        public bool RenderVendorStartRow { get; set; }

        public bool RenderVendorEndRow { get; set; }

        public bool Alternate { get; set; }

        public int MatrixVendorPosition { get; set; }
    }
}
