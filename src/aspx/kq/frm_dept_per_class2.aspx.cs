/*
 * Page that only copies the menuId request value into the inherited menu_id field on load; without
 * menuId the ToString call throws.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace selraria.aspx.kq
{
	/// <summary>
	/// frm_dept_per_class2 的摘要说明。
	/// </summary>
	public class frm_dept_per_class2 : pagebase
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.menu_id = this.Request.Params["menuId"].ToString();
		}
	}
}
