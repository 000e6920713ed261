using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.kq
{
	/// <summary>
	/// frm_rule_define 的摘要说明。
	/// </summary>
	public class frm_rule_define : pagebase
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The page expects a menuId parameter. If it is absent, the indexer returns null and
			// ToString throws.
			this.menu_id = this.Request.Params["menuId"].ToString();
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}
