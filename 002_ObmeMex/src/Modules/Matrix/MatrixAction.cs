using System.Web;

using VerticalPlatform.Core.Data.Entities;
using MelraDex.Web.Data.Entities;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// Holds the lead and action rules for a product shown in the matrix.
    /// </summary>
    public class MatrixAction
    {
        #region Default Constructor

        public MatrixAction()
        {
        }

        #endregion

        public bool LeadEnabled { get; set; }

        public bool PrimaryLeadEnabled { get; set; }

        public bool AllActionsDisabled { get; set; }

        public bool AllActionsDisabledForProduct { get; set; }

        public bool AllActionsDisabledForManufacturer { get; set; }

        /// <summary>
        /// Set only when direct click-through is on; otherwise left null.
        /// </summary>
        public string ProductWebsiteUrl { get; set; }
    }
}
