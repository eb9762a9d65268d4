/*
 * Collects the distinct vendor ids from every product's vendor list, in first-seen order, and
 * joins them with StringHelper.GetCommaSeparatedString. For example, vendors 3, 5, 3 give the list
 * [3, 5]; empty input passes an empty list.
 */
using System.Collections.Generic;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Helpers;

namespace ObmeMex.Modules.Matrix
{
    public static class MatrixHelper
    {
        public static string GetVendorIdString(ProductVendorsInformationCollection productVendorsInformationList)
        {
            List<int> vendorIds = new List<int>();
            foreach (var productVendor in productVendorsInformationList)
            {
                foreach (var vendorInformation in productVendor.VendorInformation)
                {
                    if (!vendorIds.Contains(vendorInformation.Vendor.Id))
                    {
                        vendorIds.Add(vendorInformation.Vendor.Id);
                    }
                }
            }

            // build vendor information string
            string vendorIdString = StringHelper.GetCommaSeparatedString(vendorIds, x => x);

            return vendorIdString;
        }
    }
}
