/*
 * Builds request and element keys suffixed with a module instance id, keeping several matrices on
 * one page apart.
 */
namespace ObmeMex.Modules.Matrix
{
    public class MatrixKeys
    {
        private int _moduleInstanceId;
        public MatrixKeys(int moduleInstanceId)
        {
            _moduleInstanceId = moduleInstanceId;
        }
        public string SortByKey
        {
            // For module 9 this gives "sortby_9"; SortQueryStringKey returns the same string.
            get { return "sortby" + "_" + _moduleInstanceId; }
        }

        public string SortOrderKey
        {
            // For module 9 this gives "sob_9".
            get { return "sob" + "_" + _moduleInstanceId; }
        }

        public string MatrixContentId
        {
            get { return "matrixContent_" + _moduleInstanceId; }
        }

        public string SortQueryStringKey
        {
            get { return "sortby" + "_" + _moduleInstanceId; }
        }
    }
}
