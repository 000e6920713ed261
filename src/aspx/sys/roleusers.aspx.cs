/*
 * Manages which people belong to one role, given by roleid and rolename in the request. Two grids
 * are shown: members in gv_groupuser, bound by BindData1, and non-members in gv_otheruser, bound
 * by BindData2. Each grid has its own Pager, search filter and sort handler. Add inserts the ids
 * from tbhSelectID into t_system_role_user, Delete removes those from hdnRecentKey, and both grids
 * are then rebound. Role and filter values live in ViewState. Page size and page number live in
 * Session, and the two pagers share them, as they share the sort keys.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using selraria.modules;

namespace selraria.aspx.sys
{
	/// <summary>
	/// roleusers 的摘要说明。
	/// </summary>
	public class roleusers : pagebase
	{
		protected selraria.modules.Pager Pager2;
		protected selraria.modules.Pager Pager1;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lblGroupName;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnRecentKey;
		protected System.Web.UI.WebControls.DropDownList dropListChosen;
		protected System.Web.UI.WebControls.TextBox txtChosen;
		protected System.Web.UI.WebControls.Button btnSearch;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.GridView gv_groupuser;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnOtherKey;
		protected System.Web.UI.WebControls.DropDownList dropListChoosing;
		protected System.Web.UI.WebControls.TextBox txtChoosing;
		protected System.Web.UI.WebControls.Button btnQuery;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.GridView gv_otheruser;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbhSelectID;
		/// <summary>
		/// Filter clause rebuilt by each BindData call just before it is used.
		/// </summary>
		string condition="";
		/// <summary>
		/// Role id; "-1" means none given, and Page_Load then stops the page.
		/// </summary>
		public string roleid
		{
			set
			{
				ViewState["roleid"]=value;
			}
			get
			{
				object o=ViewState["roleid"];
				if(o==null)
					return "-1";
				else
					return (string)o;
			}
		}
		public string rolename
		{
			set
			{
				ViewState["rolename"]=value;
			}
			get
			{
				object o=ViewState["rolename"];
				if(o==null)
					return "";
				else
					return (string)o;
			}
		}
		/// <summary>
		/// Column name for the member filter, taken from dropListChosen by btnSearch_Click and used
		/// as the LIKE column in BindData1.
		/// </summary>
		public string dropValue
		{
			set
			{
				ViewState["dropValue"]=value;
			}
			get
			{
				object o=ViewState["dropValue"];
				if(o==null)
					return "";
				else
					return (string)o;
			}
		}
		/// <summary>
		/// Search text for the member filter; empty means no filter.
		/// </summary>
		public string txtConVal
		{
			set
			{
				ViewState["txtConVal"]=value;
			}
			get
			{
				object o=ViewState["txtConVal"];
				if(o==null)
					return "";
				else
					return (string)o;
			}
		}
		/// <summary>
		/// Same pair of values for the non-member grid, set by btnQuery_Click and used by
		/// BindData2.
		/// </summary>
		public string dropValue2
		{
			set
			{
				ViewState["dropValue2"]=value;
			}
			get
			{
				object o=ViewState["dropValue2"];
				if(o==null)
					return "";
				else
					return (string)o;
			}
		}
		public string txtConVal2
		{
			set
			{
				ViewState["txtConVal2"]=value;
			}
			get
			{
				object o=ViewState["txtConVal2"];
				if(o==null)
					return "";
				else
					return (string)o;
			}
		}
		/// <summary>
		/// Page size as a string, default "5". It is stored in Session, so both pagers read the
		/// same value and it persists across requests.
		/// </summary>
		public string rownum
		{
			set
			{
				Session["rownum"]=value;
			}
			get
			{
				object o=Session["rownum"];
				if(o==null)
					return "5";
				else
					return (string)o;
			}
		}
		/// <summary>
		/// Current page number, default 1; also kept in Session and shared by both grids.
		/// </summary>
		public int currentPage
		{
			set
			{
				Session["currentPage"]=value;
			}
			get
			{
				object o=Session["currentPage"];
				if(o==null)
					return 1;
				else
					return (int)o;
			}
		}
		csqlcon con=new csqlcon();
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Pager handlers are attached on every request, since event wiring is not kept between
			// postbacks. Each pager's own add, delete and modify buttons and its count label are
			// hidden.
			Pager1.NavigationClick+=new EventHandler(Pager1_NavigationClick);
			Pager2.NavigationClick+=new EventHandler(Pager2_NavigationClick);
			Pager1.btn_add.Visible=false;
			Pager1.btn_del.Visible=false;
			Pager1.btn_modify.Visible=false;
			Pager1.lb_num.Visible=false;
			Pager2.btn_add.Visible=false;
			Pager2.btn_del.Visible=false;
			Pager2.btn_modify.Visible=false;
			Pager2.lb_num.Visible=false;
			

			if(!this.IsPostBack)
			{
				roleid=Request.Params["roleid"];
				int rid;
				// A missing roleid already reads back as "-1" from the getter. A value that is not
				// an integer is reset to "-1".
				if(roleid!="-1" && !int.TryParse(roleid,out rid))
					roleid="-1";
				rolename=Request.Params["rolename"];
				// Without a valid role, writes a prompt and ends the response, so nothing is
				// bound.
				if(roleid == "-1")
				{
					string msg = "<font size=2 Font-Bold=True><strong><center>请从左边列表选择角色</font>";
					this.Response.Write(msg);
					this.Response.End();
					return;
				}
				ViewState["SortOrder"] = "id";
				ViewState["OrderDire"] = "Desc" ;               
				// The role name is HTML-encoded before display.
				lblGroupName.Text =Server.HtmlEncode(rolename) ;
				BindData1();
				BindData2();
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
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
		//翻页
		private void Pager1_NavigationClick(object sender, EventArgs e)
		{
			// Stores this pager's page size and page number in Session and rebinds only the member
			// grid. Pager2 does the same for the other grid, so both grids share the stored
			// values.
			rownum=Pager1.listRowNum.SelectedValue;
			currentPage=Int32.Parse(Pager1.ddl_page.SelectedValue);
			Pager1.PageSize=Int32.Parse(rownum);
			Pager1.CurrentPageIndex=currentPage;
			BindData1();

		}
		private void Pager2_NavigationClick(object sender, EventArgs e)
		{
			rownum=Pager2.listRowNum.SelectedValue;
			currentPage=Int32.Parse(Pager2.ddl_page.SelectedValue);
			Pager2.PageSize=Int32.Parse(rownum);
			Pager2.CurrentPageIndex=currentPage;
			BindData2();

		}
		private void BindData1()
		{
			string strSql;
			DataView dv;
			string sortExpr;
			// Example: column per_name with text x'y gives " and per_name like '%x''y%'". Doubling
			// the quote keeps the text inside the literal.
			if(txtConVal=="" || txtConVal==null)
				condition="";
			else
				condition=" and "+ dropValue + " like '%"+ txtConVal.Replace("'","''") +"%'";

			// Members: people whose per_id appears in the role's rows of t_system_role_user,
			// joined to their department.
			strSql="select p.id,p.per_id,p.per_name,p.dept_id,p.duty,d.dept_name "+ 
				" from t_system_person p,t_system_department d"+
				" where p.dept_id=d.id and p.per_id in "+
				"(select per_id from t_system_role_user where role_id=" + roleid + ") " +condition;
			dv=new DataView();
			try
			{
				dv=con.getdataview(strSql,"a");
			}
			catch
			{
				ShowMessage("没有相关数据!");
				return;
			}

			
			// Sorting happens in memory on the DataView. The pager's count, size and page index
			// are set from this result and from Session before SetPageGridView is called with the
			// grid.
			sortExpr = ViewState["SortOrder"] + " " + ViewState["OrderDire"] ;
			dv.Sort = sortExpr;
			Pager1.RecordCount =dv.Count;
			Pager1.PageSize=Int32.Parse(rownum);
			Pager1.CurrentPageIndex=currentPage;
			Pager1.SetPageGridView(gv_groupuser);
			gv_groupuser.DataSource =dv;
			gv_groupuser.DataKeyNames =new string[]{"id"};
			gv_groupuser.DataBind();			

		}

		private void BindData2()
		{
			string strSql;
			DataView dv;
			string sortExpr;
			if(txtConVal2=="" || txtConVal2==null)
				condition="";
			else
				condition=" and "+ dropValue2 + " like '%"+ txtConVal2.Replace("'","''") +"%'";

			// Non-members: the same query with not in.
			strSql="select p.id,p.per_id,p.per_name,p.dept_id,p.duty,d.dept_name "+ 
				" from t_system_person p,t_system_department d"+
				" where p.dept_id=d.id and p.per_id not in "+
				"(select per_id from t_system_role_user where role_id=" + roleid + ") " +condition;
			dv=new DataView();
			try
			{
				dv=con.getdataview(strSql,"a");
			}
			catch
			{
				ShowMessage("没有相关数据!");
				return;
			}

			
			sortExpr = ViewState["SortOrder"] + " " + ViewState["OrderDire"] ;
			dv.Sort = sortExpr;
			Pager2.RecordCount =dv.Count;
			Pager2.PageSize=Int32.Parse(rownum);
			Pager2.CurrentPageIndex=currentPage;
			Pager2.SetPageGridView(gv_otheruser);
			gv_otheruser.DataSource =dv;
			gv_otheruser.DataKeyNames =new string[]{"id"};
			gv_otheruser.DataBind();	
		}

		protected void btnDelete_Click(object sender, System.EventArgs e)
		{
			string strSql=" " ;
				
			string ids=hdnRecentKey.Value;
			string [] draftids=ids.Split(new char[]{','});

			if(ids=="")
			{
				ShowMessage("请选择人员!");
				return ;
			}
			
			// Each id goes through sqlValue, so "12,ab" becomes 12,'ab'.
			string idList="";
			for(int i=0;i<draftids.Length;i++)
			{
				if(i>0)
					idList=idList + ",";
				idList=idList + sqlValue(draftids[i]);
			}
			strSql="delete from t_system_role_user where role_id=" +roleid + " and per_id in (" + idList + ") " ;
			
			try
			{
				con.executesql(strSql);
				ShowMessage("删除成功!");
			}
			catch
			{
				ShowMessage("删除失败!");
			}
			finally
			{
				// The connection is closed whether or not the delete worked; both grids are
				// rebound afterwards.
				con.sqlcon.Close();
			}

			BindData1();
			BindData2();

		}

		protected void btnAdd_Click(object sender, System.EventArgs e)
		{
			// All inserts run as one begin…end batch, one insert per selected id. On failure the
			// grids are not rebound.
			string strSql="begin ";
				
			string ids=tbhSelectID.Value;
			string [] draftids=ids.Split(new char[]{','});

			if(ids=="")
			{
				ShowMessage("请选择人员!");
				return ;
			}
			
			

			for(int i=0;i<draftids.Length;i++)
			{
				strSql=strSql + " insert into t_system_role_user(role_id,per_id) values(" +roleid + "," +sqlValue(draftids[i]) + ") " ;
			}
				
			try
			{
				con.executesql(strSql + " end ");
				ShowMessage("操作成功!");
			}
			catch
			{
				ShowMessage("操作失败!");
				return ;
			}

			BindData1();
			BindData2();


		

		}
		
		/// <summary>
		/// Numbers pass unchanged. Other text is trimmed, loses one pair of surrounding single
		/// quotes, has inner quotes doubled and is wrapped in quotes: " 'a'b' " becomes 'a''b'.
		/// </summary>
		private static string sqlValue(string s)
		{
			s=s.Trim();
			long n;
			if(long.TryParse(s,out n))
				return s;
			if(s.Length>=2 && s[0]=='\'' && s[s.Length-1]=='\'')
				s=s.Substring(1,s.Length-2);
			return "'" + s.Replace("'","''") + "'";
		}

		private void dgrdGroupUser_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
		}

		private void dgrdOtherUser_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
		}
		//查询Chosen列表
		protected void btnSearch_Click(object sender, System.EventArgs e)
		{
			dropValue=dropListChosen.SelectedValue;
			txtConVal=txtChosen.Text;
			// A chosen column needs search text; without it a message is shown and the grid is not
			// rebound.
			if((dropValue!="" && dropValue!=null))
			{
				if(txtConVal=="" || txtConVal==null)
				{
					ShowMessage("请输入条件!");
					return;
				}

			}

			BindData1();
		}
		//查询Choosing列表
		protected void btnQuery_Click(object sender, System.EventArgs e)
		{
			dropValue2=dropListChoosing.SelectedValue;
			txtConVal2=txtChoosing.Text;
			if((dropValue2!="" && dropValue2!=null))
			{
				if(txtConVal2=="" || txtConVal2==null)
				{
					ShowMessage("请输入条件!");
					return;
				}

			}
		
			BindData2();
		}

		protected void gv_groupuser_Sorting(object sender, GridViewSortEventArgs e)
		{
			string s = e.SortExpression;
			// Both grids share the SortOrder and OrderDire keys, so sorting one also changes the
			// order the other uses at its next bind. Sorting by the same column again flips the
			// direction.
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
			foreach (DataControlField field in gv_groupuser.Columns)
			{
				field.HeaderText = field.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
				if (field.SortExpression == e.SortExpression)
				{
					if (ViewState["OrderDire"].ToString() == "Desc")
						field.HeaderText = field.HeaderText + "▼";
					else
						field.HeaderText = field.HeaderText + "▲";
				}
			}
			BindData1();
		}

		protected void gv_otheruser_Sorting(object sender, GridViewSortEventArgs e)
		{
			string s = e.SortExpression;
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
			foreach (DataControlField field in gv_otheruser.Columns)
			{
				field.HeaderText = field.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
				if (field.SortExpression == e.SortExpression)
				{
					if (ViewState["OrderDire"].ToString() == "Desc")
						field.HeaderText = field.HeaderText + "▼";
					else
						field.HeaderText = field.HeaderText + "▲";
				}
			}
			BindData2();
		}

		
	}
}
