/*
 * Edits one row of t_system_menu. On first load it fills the parent list with top-level menus plus
 * a root entry valued 0, stores the id query parameter in view state and loads that row into the
 * form. Saving runs an update keyed on that stored id and puts a script string in msg: on success
 * it reloads the menu frame, and on failure it alerts.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;


namespace selraria.aspx.sys
{
	/// <summary>
	/// system_menu_edit 的摘要说明。
	/// </summary>
	public class system_menu_edit : pagebase
	{
		private csqlcon con=new csqlcon();
		private string sql;
		public string msg;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.DropDownList ddl_parent;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lbl_child;
		protected System.Web.UI.WebControls.TextBox txt_menu_name;
		protected System.Web.UI.WebControls.Label lbl_address;
		protected System.Web.UI.WebControls.TextBox txt_url;
		protected System.Web.UI.WebControls.Label lbl_sort;
		protected System.Web.UI.WebControls.TextBox txt_sort_id;
		protected System.Web.UI.WebControls.Button btnsave;
		public string menuid
        {
            get
            {
                object o = ViewState["menuid"];
                if (o == null)
                    return string.Empty;
                return (string) o;
            }
            set
            {
                ViewState["menuid"] = value;
            }
        }
        /// <summary>
        /// Returns true while view state holds no entry.
        /// </summary>
        public bool isnew
        {
            get
            {
                object o = ViewState["isnew"];
                if (o == null)
                    return true;
                return (bool) o;
            }
            set
            {
                ViewState["isnew"] = value;
            }
        }

		private static string sqlstr(string s)
		{
			if (s==null) return "";
			return s.Replace("'","''");
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面
			if(!this.Page.IsPostBack)
			{
				bind_ddl();
				// Without an id parameter, menuid keeps its view-state value, which is empty on
				// first load, and the query below still runs with it.
				if (Request.QueryString["id"] !=null && Request.QueryString["id"].ToString() !="")
				menuid=Page.Request.QueryString["id"].ToString(); 
				SqlDataReader dr=con.getdatareader("select * from t_system_menu where id='"+sqlstr(menuid)+"'");
				if(dr.Read())
				{
					txt_menu_name.Text=dr["menu_name"].ToString();
					txt_url.Text=dr["url"].ToString();
					txt_sort_id.Text=dr["sort_id"].ToString();
					// The stored parent_id must be one of the bound values, either a top-level id
					// or 0, or setting SelectedValue throws.
					ddl_parent.SelectedValue=dr["parent_id"].ToString();
				}
				dr.Close();
				con.sqlcon.Close();
			}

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
		}
		#endregion

		protected void btnsave_Click(object sender, System.EventArgs e)
		{			
			string menuname=txt_menu_name.Text;
			string url=txt_url.Text;
			string sortid=txt_sort_id.Text;
			string parentid=ddl_parent.SelectedValue.ToString();
			// The save is always an update. With an empty menuid the where clause compares id with
			// an empty string, so this page creates no new menu.
			sql="update t_system_menu set menu_name='"+sqlstr(menuname)+"',url='"+sqlstr(url)+"',sort_id='"+sqlstr(sortid)+"',parent_id='"+sqlstr(parentid)+"' where id='"+sqlstr(menuid)+"'";
			try
			{
				con.executesql(sql);
                ShowMessage("保存成功！");
				// On success msg reloads the menu list in the sibling frame; the failure path sets
				// an alert instead.
				msg = "parent.frames.system_menu.location='system_menu.aspx'";
 
			}
			catch
			{
				msg = "alert('保存失败！')";

			}
		}


		private void bind_ddl()
		{	
			// Only rows with parent_id 0 are offered as parents, and the inserted item valued 0
			// makes a menu top-level. Menus therefore nest one level deep through this page.
			DataView dv=con.getdataview("select * from t_system_menu where parent_id=0","a");
			ddl_parent.DataSource=dv;
			ddl_parent.DataTextField="menu_name";
			ddl_parent.DataValueField="id";
			ddl_parent.DataBind();
			ddl_parent.Items.Insert(0,new ListItem("菜单管理","0"));
		}
	}
}
