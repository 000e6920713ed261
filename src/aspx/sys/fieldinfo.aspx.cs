/*
 * Lists the t_system_baseinfo rows of one info_type in a paged, sortable and searchable GridView,
 * with batch edit and delete. The filter values and the sort column and direction live in
 * ViewState, while page size and current page live in Session, so those two persist across
 * requests in the same session. Each action updates that state and then calls DataGridDataBind,
 * which builds the query, sorts a DataView and hands it to Pager1 and gdv. Rows with id 8 or less
 * are disabled in the grid, and the id>8 condition leaves them out of updates and deletes.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using selraria.modules;
namespace selraria.aspx.sys
{
	/// <summary>
	/// fieldinfo 的摘要说明。
	/// </summary>
	public class fieldinfo : pagebase
	{
		csqlcon con=new csqlcon();
		public string url="";
		public string msg="";
		protected System.Web.UI.HtmlControls.HtmlForm Form2;
		protected System.Web.UI.WebControls.Label lblShowMsg;
		protected System.Web.UI.WebControls.DropDownList ddl_tj;
		protected System.Web.UI.WebControls.TextBox tb_value;
		protected System.Web.UI.WebControls.Button btnSearch;
		protected System.Web.UI.WebControls.Button btn_export;
		protected System.Web.UI.WebControls.Button btn_modify;
		protected System.Web.UI.WebControls.GridView gdv;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd1;
		protected System.Web.UI.WebControls.DropDownList DDLDEPT;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.DropDownList DDLSEX;
		protected System.Web.UI.WebControls.Label Label1;
		protected selraria.modules.Pager Pager1;
		
		public string tj
        {
            // Convert.ToString turns a missing entry into an empty string.
            get{ return Convert.ToString(this.ViewState["tj"]); }
            set{this.ViewState["tj"]=value;}
        }
		
		public string txtvalue
        {
            get{ 
				object O=this.ViewState["txtvalue"];
				if(O==null)
					return "";
				else
					return this.ViewState["txtvalue"].ToString(); }
            set{this.ViewState["txtvalue"]=value;}
        }
		public string type_id
        {
            get{
				object O=this.ViewState["type_id"];
				if(O==null)
					return "";
				return (string)O; 
			}
            set{this.ViewState["type_id"]=value;}
        }
		public string sid
        {
            get{ 
				object O=this.ViewState["sid"];
				if(O==null)
					return string.Empty;
				return (string)O; }
            set{this.ViewState["sid"]=value;}
        }
		/// <summary>
		/// Kept as text and parsed with int.Parse when binding; "10" rows per page until the pager
		/// sets it.
		/// </summary>
		public string rownum
		{
			get{ 
				object O=Session["rownum"];
				if(O==null)
					return "10";
				return (string)O; }
            set{Session["rownum"]=value;}

		}
		/// <summary>
		/// One-based page number; the row numbering in gdv_RowDataBound relies on page 1 being the
		/// first.
		/// </summary>
		public int currentPage
		{
			get{ 
				object O=Session["currentPage"];
				if(O==null)
					return 1;
				return (int)O; }
            set{Session["currentPage"]=value;}

		}
		public string sql;
	

		#region 页面加载
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Attached on every request, postbacks included, and before postback events fire, so
			// pager clicks reach the handler.
			Pager1.NavigationClick +=new EventHandler(Pager1_NavigationClick); 
			if(!this.Page.IsPostBack)
			{
				
				// typeId is read only on first load; after that, type_id comes from ViewState, and
				// hd1 gives the page a copy of the same value.
				if (Request.Params["typeId"] != null && Request.Params["typeId"].ToString()!="")
				{
					type_id=Request.Params["typeId"].ToString();
					hd1.Value=type_id;
				}
				if(type_id=="")
					lblShowMsg.Text="";
				else
					lblShowMsg.Text=type_id;
				// A value query parameter prefills the search box; tj must then be one of ddl_tj's
				// values, or setting SelectedValue throws.
				this.tj =Request.Params["tj"];
				txtvalue=Request.Params["value"];
				if(txtvalue!="" && txtvalue!=null)
				{
					tb_value.Text=txtvalue;
					this.ddl_tj.SelectedValue=this.tj;
				}
				this.ViewState["SortOrder"] = "sort_id";
				this.ViewState["OrderDire"] = "asc";
				DataGridDataBind();
			}
	}
		#endregion 

		/// <summary>
		/// Pager1.msg selects the action. "add" and "modify" only set url for the modal page, "del"
		/// deletes the row whose id is held in hd, and any other value applies the pager's page
		/// size and page number.
		/// </summary>
		private void Pager1_NavigationClick(object sender, System.EventArgs e)
		{
			if(Pager1.msg == "add") 
			{
				string id = "";
				// The inner parameters are joined with ~ rather than &, so they stay inside the
				// single url parameter of ShowModal.aspx.
				url="../ShowModal.aspx?url=sys/fieldinfo_modify.aspx?id="+ id + "~typeid=" + type_id ;
			} 
			else if (Pager1.msg=="del")
			{
				string str=hd.Value;
				if(str=="")
				{
					ShowMessage("请选择一条记录!");
				}
				else
				{
					delrecord(str);
				}
				DataGridDataBind();
				// Clearing hd means the next delete or modify needs a fresh row click.
				hd.Value="";
			}
			else if (Pager1.msg=="modify")
			{
				string str=hd.Value;
				if(str=="")
				{
					ShowMessage("请选择一条记录!");
				}
				else
				{
					url="../ShowModal.aspx?url=sys/fieldinfo_modify.aspx?id="+str;
					hd.Value="";
				}
			}
			else
			{
				// Saves the chosen page size and page to Session before rebinding, so later binds
				// use them.
				rownum=Pager1.listRowNum.SelectedValue;
				currentPage=int.Parse(Pager1.ddl_page.SelectedValue);
				Pager1.PageSize= int.Parse(rownum);
				Pager1.CurrentPageIndex=currentPage;
				DataGridDataBind();
			}

		}

		private void delrecord(string str)
		{
			try
			{
				// Rows with id 8 or less match nothing here, yet the success message is still
				// shown.
				con.executesql("delete from t_system_baseinfo where id='"+str.Replace("'","''")+"' and id>8");
				ShowMessage("删除成功!");
				msg="parent.frames.base.location='baseinfo.aspx'";
			}
			catch
			{
				ShowMessage("删除失败!");
			}
		}
		
		private bool isSearchField(string field)
		{
			// The field is placed into the SQL text as a column name, so only values listed in
			// ddl_tj are accepted.
			return field!=null && ddl_tj.Items.FindByValue(field)!=null;
		}

		private void DataGridDataBind()
		{
			#region 组织查询语句
			string swhere;
			if(txtvalue!="" && txtvalue!=null && isSearchField(this.tj))
			{
				// With tj "info_name" and txtvalue "ab", this yields " and info_name like '%ab%'".
				swhere=" and "+this.tj+" like '%"+txtvalue.Replace("'","''")+"%'" ;
			}
			else
				swhere="";
			
            sql="select * from t_system_baseinfo where info_type='"+type_id.Replace("'","''")+"' "+swhere+" "; 				

			#endregion
			DataView dv=new DataView();
			try
			{
				dv=con.getdataview(sql,"a");
			}
			catch
			{
				ShowMessage("没有相关数据!");
				// Returning here leaves the grid as it was bound before.
				return;
			}	
			// For example "sort_id asc" on first load, or "info_code Desc" after sorting that
			// column twice.
			string SortExpression=(string)ViewState["SortOrder"]+" "+(string)ViewState["OrderDire"];
			dv.Sort=SortExpression;
			Pager1.RecordCount=dv.Count;
			// The pager gets the total count, page size and page before gdv is bound, so it can
			// page the grid.
			Pager1.PageSize=int.Parse(rownum);
			Pager1.CurrentPageIndex=currentPage;
			Pager1.SetPageGridView(gdv);	
			gdv.DataSource=dv;
			gdv.DataKeyNames=new string[]{"id"};
			gdv.DataBind();
		}

		#region Web 窗体设计器生成的代码
		protected override void OnInit(EventArgs e)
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

		protected void btnSearch_Click(object sender, System.EventArgs e)
		{
			// The page number is not reset, so a search stays on the current page index.
			tj=ddl_tj.SelectedValue;
			txtvalue=tb_value.Text;
			DataGridDataBind();
			
		}


		/// <summary>
		/// Issues one update per grid row, with apostrophes stripped from every value, and counts
		/// failures by their one-based row position. If rows 2 and 5 of 6 fail, sMsg is ",2,5", and
		/// the message reports 4 saved and 2 failed. Rows with id 8 or less match nothing, yet they
		/// are counted as saved.
		/// </summary>
		protected void btn_modify_Click(object sender, System.EventArgs e)
		{
			int   irecord=0,ifailed=0,iSucced=0;
			string sMsg="";
			string sMainSql="";
			string sMsg2;
		
			for(int i=0; i < gdv.Rows.Count; i++)
			{
				GridViewRow dg=gdv.Rows[i];
				
				string    mainID=((HiddenField)dg.Cells[0].FindControl("id")).Value.Replace("'","");
				string    sort_id=((TextBox)dg.Cells[0].FindControl("tb_sort_id")).Text.Replace("'","");
				string    info_code=((TextBox)dg.Cells[0].FindControl("tb_info_code")).Text.Replace("'","");
				string    info_desc=((TextBox)dg.Cells[0].FindControl("tb_info_desc")).Text.Replace("'","");
				string    info_name=((TextBox)dg.Cells[0].FindControl("tb_info_name")).Text.Replace("'","");
				 
				
				sMainSql= "update t_system_baseinfo set sort_id='"+sort_id+"'"
					+",info_code='"+info_code+"'"
					+",info_desc='"+info_desc+"'"
					+",info_name='"+info_name+"'"
					+" where id='"+mainID+"'"
					+" and id>8" ;
				
				irecord= irecord+1;	
					
				try
				{
					con.executesql(sMainSql);
				}
				catch
				{
					ifailed=ifailed+1;
					sMsg=sMsg +","+ irecord.ToString();
				}
			}
			if(ifailed==0)
			{
				sMsg2="全部更新成功!";
				
			}
			else
			{
				sMsg2= "保存成功"+ (irecord- ifailed).ToString() + "条,有" + ifailed.ToString()
					+ "条失败！分别在第" + sMsg + "行,请修改后再保存！";
			}
			ShowMessage(sMsg2);
			
			gdv.EditIndex = -1;
			DataGridDataBind();
			
		}	


		protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if(e.Row.RowType==DataControlRowType.DataRow)
			{
				// Numbers rows across pages: RowIndex 2 on page 3 with 10 rows per page gives 3 +
				// 20 = 23.
				int rowNum=(e.Row.RowIndex)+1+(Pager1.CurrentPageIndex-1)*Pager1.PageSize;
				e.Row.Cells[0].Text=(rowNum).ToString();	
				DataRowView rowv = (DataRowView) e.Row.DataItem;
				int info_id=System.Convert.ToInt32(rowv["id"].ToString());
				
				if(info_id<=8)
				{
					e.Row.Enabled=false;
				}
				string id=gdv.DataKeys[e.Row.RowIndex].Value.ToString();
				// A single click stores the row id in hd for delete or modify; a double click
				// opens the edit dialog at 450 by 250 pixels and then returns to this type's list.
				e.Row.Attributes.Add("onclick","OnRowClick('gdv','hd','"+id+"')");
				e.Row.Attributes.Add("ondblclick","Ondbclk('sys/fieldinfo_modify.aspx','"+id+"','450px','250px','fieldinfo.aspx?typeId="+type_id+"')");
				
			}
		}

		protected void gdv_Sorting(object sender, GridViewSortEventArgs e)
		{
			//用户倒序和降序 
			string columName = e.SortExpression;
			// Clicking the current column flips the direction; a new column keeps the current
			// direction. "asc" is not equal to "Desc", so the first click on sort_id after load
			// switches it to "Desc".
			if (this.ViewState["SortOrder"].ToString() == columName)
			{
				if ((string)this.ViewState["OrderDire"] == "Desc")
				    this.ViewState["OrderDire"] = "ASC";
				else
				    this.ViewState["OrderDire"] = "Desc";
			}
			else
			{
			     this.ViewState["SortOrder"] = e.SortExpression;
			}
			
			//清除原有的箭头 
			foreach (DataControlField column in gdv.Columns)
			{
				// Arrows are removed from every header, and one is then added back only on the
				// sorted column.
				column.HeaderText = column.HeaderText.Replace("▼", string.Empty)
				                                .Replace("▲", string.Empty);
				//添加倒序和降序图标 
				if (column.SortExpression == e.SortExpression)
				{
					if (this.ViewState["OrderDire"].ToString() == "Desc")
					    column.HeaderText += "▼" ;
				    else
				        column.HeaderText += "▲";
				}
			}
			DataGridDataBind();
			
		}
	}
}
