/*
 * Code-behind for the migrate page; its Page_Load handler is empty, so loading runs no page logic.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace ObmeMex
{
    public partial class migrate : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
