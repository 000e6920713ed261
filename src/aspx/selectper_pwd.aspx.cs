/*
 * Shows the people of one department in a sortable grid and lets the user pick one and confirm by
 * password. Page_Load reads deptid from the request once and keeps it, with the sort column and
 * direction, in ViewState, then binds. Each row's click runs the client function onclk with that
 * row's per_id and name. btnOK_Click reads the choice from hd_id and hd_name, compares the typed
 * password with the stored one, and puts script text in msg: either an alert, or one that hands
 * the id and name back and closes the window.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx
{
	/// <summary>
	/// selectper_pwd 的摘要说明。
	/// </summary>
	public class selectper_pwd : pagebase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		public string msg;
		/// <summary>
		/// Department id kept in ViewState across postbacks; it reads "-1" until a numeric deptid
		/// is stored.
		/// </summary>
		public string deptid
		{
			get
			{
				Object o=ViewState["id"];
				if(o==null)
					return "-1";
				else
					return (string)o;
			}
			set
			{
				ViewState["id"]=value;
			}
		}
		private csqlcon con =new csqlcon();
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				if(Request.Params["deptid"] != null && Request.Params["deptid"].ToString() !="")
				{
					int dept;
					// Only a value that parses as an int is stored, because deptid is joined into
					// the SQL text of bindgv. Anything else leaves "-1".
					if(int.TryParse(Request.Params["deptid"].ToString(),out dept))
						deptid=Request.Params["deptid"].ToString();
				}
			
				// Initial sort is per_id descending; gv_Sorting changes these keys later.
				this.ViewState["SortOrder"]="per_id";
				this.ViewState["OrderDire"]="Desc";
				bindgv();

			}

		}

		/// <summary>
		/// Fetches the department's people and shows the row count in lblNumber. It then sorts the
		/// DataView in memory by the ViewState column and direction before binding. A failed query
		/// shows a message and returns without rebinding.
		/// </summary>
		private void bindgv()
		{
			string sql="select p.id,p.per_id,p.per_name,d.dept_name "+ 
				" from t_system_person p,t_system_department d"+
				" where p.dept_id=d.id and d.id=" + deptid;
			DataView dv=new DataView();
			try
			{
				dv=con.getdataview(sql,"a");
			}
			catch
			{
				ShowMessage("没有相关数据!");
				return;
			}

			lblNumber.Text=dv.Count.ToString();
			string sortstring=ViewState["SortOrder"] + " " + ViewState["OrderDire"] ;
			dv.Sort=sortstring;
			gv.DataSource=dv;
			gv.DataKeyNames=new string[]{"id"};
			gv.DataBind();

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


		protected void gv_Sorting(object sender, GridViewSortEventArgs e)
		{
			
			string s = e.SortExpression;
			// Clicking the current sort column flips the direction; a new column keeps the
			// previous direction.
			if (ViewState["SortOrder"].ToString()==s)	//相同
			{
				if ((string)ViewState["OrderDire"]=="Desc")
					ViewState["OrderDire"] ="ASC";
				else
					ViewState["OrderDire"] ="Desc";
			}
			else
			{
				ViewState["SortOrder"] = e.SortExpression;
			}
			foreach (DataControlField field in gv.Columns)
			{
				// Strips old arrows from every header, then marks only the sorted column: ▼ for
				// descending, ▲ otherwise.
				field.HeaderText = field.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
				if (field.SortExpression == e.SortExpression)
				{
					if (ViewState["OrderDire"].ToString() == "Desc")
						field.HeaderText = field.HeaderText + "▼";
					else
						field.HeaderText = field.HeaderText + "▲";
				}
			}
			bindgv();

		}

		protected void gv_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			// Cell 2 is hidden in every row, header included. Cells 0 and 1 supply per_id and
			// per_name to the client click handler.
			e.Row.Cells[2].Visible=false;
			if(e.Row.RowType==DataControlRowType.DataRow)
			{
				string per_id=e.Row.Cells[0].Text;
				string per_name=e.Row.Cells[1].Text;
				e.Row.Attributes.Add("onclick","onclk('gv','"+ per_id +"','"+ per_name +"')");
			}
		}

		protected System.Web.UI.WebControls.Panel Panel2;
		protected System.Web.UI.WebControls.GridView gv;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd_id;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd_name;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd_pwd;
		protected System.Web.UI.WebControls.Label lblDepartmentNumber;
		protected System.Web.UI.WebControls.Label lblNumber;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lb_pwd;
		protected System.Web.UI.WebControls.TextBox tb_pwd;

		protected void btnOK_Click(object sender, System.EventArgs e)
		{
			string userpwd=tb_pwd.Text;
			string id=hd_id.Value;
			DataTable dt=con.getdatatable("select pwd from t_system_person where per_id=@id","a",new SqlParameter("@id",id));
			// No matching person gives null, which never equals the typed text, so an unknown id
			// takes the wrong-password path.
			string pwd=dt.Rows.Count>0?dt.Rows[0]["pwd"].ToString():null;
			string name=hd_name.Value;

			if(pwd!=userpwd)
			{
				msg="alert('密码错误,请重输!')";
				tb_pwd.Focus();
				return;
			}
			else
			{
				// On success, the script hands an object with ID and Name to the opener through
				// window.returnValue and closes the top window.
				msg="var ret = new Object();ret.ID='"+id +"';ret.Name='" + name +"'; window.returnValue =ret;window.top.close();";
			}
		
		}
	}
}
