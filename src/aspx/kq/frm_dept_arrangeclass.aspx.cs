/*
 * A page that derives directly from Page and has an empty load handler, so it does no server-side
 * work of its own.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.kq
{
	/// <summary>
    /// frm_dept_arrangeclass 的摘要说明。
	/// </summary>
    public class frm_dept_arrangeclass : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
