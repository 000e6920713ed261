/*
 * Lists the role types from t_system_baseinfo in a DataGrid and makes each row clickable.
 * Depending on the FromPage query value, a click loads either that role's menu page or its user
 * page into the parent's right frame. Each row's first cell also receives the row's one-based
 * number in a hidden input.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.sys
{
	/// <summary>
	/// role 的摘要说明。
	/// </summary>
	public class role : pagebase
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.GridView gdv;
		protected System.Web.UI.WebControls.DataGrid dgrdRole;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnItemIndex;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnEditMode;
		private csqlcon con=new csqlcon();
		

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if (!this.Page.IsPostBack)
				BindData();
		}

		private void BindData()
		{
			//取角色类型基本信息
			DataSet ds=con.getdataset("select * from t_system_baseinfo where info_type='角色类型' order by sort_id");
			dgrdRole.DataSource=ds;
			// Keying the grid on ID lets the ItemDataBound handler read each row's id through
			// DataKeys by item index.
			dgrdRole.DataKeyField="ID";
			dgrdRole.DataBind();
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
		/// 设计器支持所需的方法 - 不要使用代码编辑器 
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgrdRole.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgrdRole_ItemDataBound);

		}
		#endregion

		/// <summary>
		/// Runs for each grid item during DataBind. The role id and the url-encoded info_name go
		/// into the click url, so names with spaces or non-ASCII characters are percent-encoded and
		/// keep the query string intact. The hidden input is taken as the second control of the
		/// first cell and set to ItemIndex plus one, so the first data row gets 1.
		/// </summary>
		private void dgrdRole_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Header, footer and pager items have ItemIndex -1, so only data rows pass, and their
			// index is valid in DataKeys.
			if( e.Item.ItemType != ListItemType.Header && e.Item.ItemIndex >= 0)
			{
				//处理TR的显示格式
				if (Page.Request.QueryString["FromPage"]=="frm_role_menu.aspx")
					e.Item.Attributes.Add("onclick", "OnTRClick('dgrdRole','hdnItemIndex','hdnEditMode',parent.frames.rightFrame,'menu.aspx?FromPage=frm_role_menu.aspx&roleid=" + this.dgrdRole.DataKeys[e.Item.ItemIndex].ToString() + "&rolename=" + HttpUtility.UrlEncode(DataBinder.Eval(e.Item.DataItem, "info_name").ToString()) + "')");
				else
					e.Item.Attributes.Add("onclick", "OnTRClick('dgrdRole','hdnItemIndex','hdnEditMode',parent.frames.rightFrame,'roleusers.aspx?FromPage=frm_role_menu.aspx&roleid=" + this.dgrdRole.DataKeys[e.Item.ItemIndex].ToString() + "&rolename=" + HttpUtility.UrlEncode(DataBinder.Eval(e.Item.DataItem, "info_name").ToString()) + "')");
				
				((HtmlInputHidden) e.Item.Cells[0].Controls[1]).Value = (e.Item.ItemIndex + 1).ToString();
			}
		}

		protected void dgv_Sorting(object sender, GridViewSortEventArgs e)
		{
		}

	}
}
