/*
 * On every request, postbacks included, the load handler copies the menuId request parameter into
 * the inherited menu_id field; a request without menuId throws.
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
	/// frm_dept_man_class 的摘要说明。
	/// </summary>
	public class frm_dept_man_class : pagebase
	{		
		protected void Page_Load(object sender, System.EventArgs e)
		{			
            menu_id = Request.Params["menuId"].ToString();			
		}		
	}
}
