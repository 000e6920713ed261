/*
 * Lists the steps of one approval flow, whose id and name come from the request, in a paged,
 * sortable GridView where each row's role, approval state, next step, condition and sort order can
 * be edited in place and saved together. Page_Load fills two flow drop-downs and the grid once.
 * After that, the pager's NavigationClick event routes add, delete, modify and paging. Row binding
 * wires client clicks to write the row id into the hidden field hd, which delete and modify read
 * back. Paging state lives in Session and flow and sort state in ViewState, and DataGridDataBind
 * reapplies both on every rebind.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.jq
{
	public class flow_grid : pagebase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Label lb;
		protected System.Web.UI.WebControls.Button btn_modify;
		protected System.Web.UI.WebControls.GridView gdv;
		protected selraria.modules.Pager Pager1;
		/// <summary>
		/// Holds the id of the row last clicked, written by the client OnRowClick handler. Delete
		/// and modify read it and then clear it.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdid;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdname;
		protected System.Web.UI.WebControls.DropDownList ddl_s_flow;
		protected System.Web.UI.WebControls.DropDownList ddl_d_flow;
		protected System.Web.UI.WebControls.Button btn_copy;
		/// <summary>
		/// Database helper used by every query on this page, including those run during row
		/// binding.
		/// </summary>
		csqlcon con=new csqlcon();
		/// <summary>
		/// Set only by the add and modify branches of Pager1_NavigationClick to an editor address.
		/// Because the page object is new on each request, it is empty on every other postback.
		/// </summary>
		public string url,swhere="";
		public string msg="";
		public string sid="";
		public ArrayList lst_role;
		
		
		
        public string rownum
        {
            get
            {
				// Page size is kept in Session under "page" as a string and defaults to "10".
				// DataGridDataBind and the pager handler call int.Parse on it, so it must stay
				// numeric.
				object o = Session["page"];
				if (o == null)
					return "10";
				else
					return (string)o;
			}
			set
			{
                Session["page"] = value;
			}
        }

		public int currentPage
        {
            get
            {
				// The page index is unboxed straight to int and defaults to 1 when the Session key
				// is absent.
				object o = Session["CurrentPageIndex"];
				if (o == null)
					return 1;
				else
					return (int)o;
			}
			set
			{
                Session["CurrentPageIndex"] = value;
			}
        }
		/// <summary>
		/// 流程号
		/// </summary>
		public string flowid
        {
            get
            {
				// Kept in ViewState so it survives postbacks. It defaults to "0", which still
				// parses, so the grid binds with no rows rather than showing an error.
				object o = this.ViewState["flowid"];
				if ( o == null )
					return "0";
				else
					return (string)o;
            }
            set {this.ViewState["flowid"] = value;}
        }
		/// <summary>
		/// 流程名称
		/// </summary>
        public string flowname
        {
            get
            {
				// Empty by default. Page_Load fills the title label and the hidden id and name
				// fields only when this is non-empty.
				object o = this.ViewState["flowname"];
				if ( o == null )
					return "";
				else
					return (string)o;
            }
            set {this.ViewState["flowname"] = value;}
        }
		private string sql="";
		private string sql1="";

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Attached on every request, not only the first, because event subscriptions are not
			// kept across postbacks. Without it, pager clicks after the first load would do
			// nothing.
			Pager1.NavigationClick+= new EventHandler(Pager1_NavigationClick);
			
			if(!IsPostBack)
			{
				// When getIfModify returns 0, every editing button is disabled, but viewing and
				// paging still work.
				if ( getIfModify()==0 )
				{
					this.Pager1.btn_add.Enabled=false;
					this.Pager1.btn_del.Enabled=false;
					this.Pager1.btn_modify.Enabled=false;
					btn_copy.Enabled=false;
					btn_modify.Enabled=false;
				}
				bind_sflow();
				bind_dflow();
				// Must be set before DataGridDataBind, which parses it. A non-numeric value makes
				// the bind show "no data" and leave the grid unbound.
				flowid=Request.Params["flowid"];
				flowname=Request.Params["flowname"];
				if (flowname!="")
				{
					this.lb.Text=Server.HtmlEncode(flowname);
					this.hdid.Value=flowid;
					this.hdname.Value=flowname;
				}
				// The initial sort is sort_id ascending. dgv_Sorting later changes these two keys.
				this.ViewState["SortOrder"] ="sort_id";
				this.ViewState["OrderDire"] ="asc";
				DataGridDataBind();
				
				
				
			}	
		}

		private void bind_sflow()
		{
			// Both flow lists load the same approval-flow rows ordered by sort_id. Each gets a
			// blank-valued first item, which btn_copy_Click treats as no selection.
			sql="select id,info_name from t_system_baseinfo where info_type='审批流程' order by sort_id ";
			DataTable dt=con.getdatatable(sql,"a");
			ddl_s_flow.DataSource=dt;
			ddl_s_flow.DataTextField="info_name";
			ddl_s_flow.DataValueField="id";
			ddl_s_flow.DataBind();
			ddl_s_flow.Items.Insert(0,new System.Web.UI.WebControls.ListItem("=源流程=",""));
		}
		private void bind_dflow()
		{
			sql="select id,info_name from t_system_baseinfo where info_type='审批流程' order by sort_id ";
			DataTable dt=con.getdatatable(sql,"a");
			ddl_d_flow.DataSource=dt;
			ddl_d_flow.DataTextField="info_name";
			ddl_d_flow.DataValueField="id";
			ddl_d_flow.DataBind();
			ddl_d_flow.Items.Insert(0,new System.Web.UI.WebControls.ListItem("=目标流程=",""));
		}

		private void Pager1_NavigationClick(object sender, EventArgs e)
		{
			// Pager1.msg names the pager button pressed. Any value other than add, del or modify
			// is handled as a page or page-size change.
			if (Pager1.msg=="add")
			{
				string id="";
				url ="../ShowModal.aspx?url=jq/flow_edit.aspx?flowid="+ flowid + "&id="+ id;
			}
			else if (Pager1.msg=="del")
			{
				string id=hd.Value;
				if (id=="")
					ShowMessage("请选择一条记录!");
				else
					DelRecord(id);	
				// The grid is rebound even when nothing was selected. hd is cleared so a stale
				// selection is not reused by the next click.
				DataGridDataBind();		
				hd.Value="";
			}
			else if (Pager1.msg=="modify"	)
			{
				string id=hd.Value;
				if (id=="")
					ShowMessage("请选择一条记录!");
				else
					url="../ShowModal.aspx?url=jq/flow_edit.aspx?id="+id+"~flowid="+ flowid;
				hd.Value="";
			}
			else
			{
				// Both values are stored in Session before rebinding so later requests keep them.
				// For example, choosing 20 rows and page 3 stores "20" and 3, and DataGridDataBind
				// then sets PageSize 20 and CurrentPageIndex 3.
				this.rownum=Pager1.listRowNum.SelectedValue;
				this.currentPage=int.Parse(Pager1.ddl_page.SelectedValue);
				Pager1.PageSize=int.Parse(rownum);    
				Pager1.CurrentPageIndex=currentPage;	
				DataGridDataBind();
			}
		}

		private void DelRecord(string id)
		{
			int nid;
			// A non-numeric id reports failure without touching the database. Only the single step
			// row with this id is deleted.
			if (!int.TryParse(id,out nid))
			{
				ShowMessage("删除失败!");
				return;
			}
			sql="delete from t_flow_define where id="+nid;
			try
			{
				con.executesql(sql);
				ShowMessage("删除成功!");
			}
			catch
			{
				ShowMessage("删除失败!");
			}
		}

		private void DataGridDataBind()
		{	
			//绑定流程基本信息
			int fid;
			// On a bad flow id or a failed query, a message is shown and the grid keeps its
			// previous contents.
			if (!int.TryParse(flowid,out fid))
			{
				ShowMessage("没有相关数据!");
				return;
			}
			sql="select id,flow_id,cur_role,cur_approve_state,next_id,condition,sort_id from t_flow_define where flow_id="+fid+" order by " +
				" id ";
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
			
			// Sorting is done in memory and overrides the query's order by id. For example,
			// "sort_id asc" at first, or "cur_role Desc" after two clicks on that column.
			string order=(string)ViewState["SortOrder"]+" "+(string)ViewState["OrderDire"];
			dv.Sort=order;
			Pager1.RecordCount = dv.Count;
			Pager1.PageSize=int.Parse(rownum);
			Pager1.CurrentPageIndex =currentPage;
			// The pager receives the total count, page size and page index, and SetPageGridView
			// applies them to gdv before it binds.
			Pager1.SetPageGridView(gdv);

			this.gdv.DataSource=dv;
			// The id key lets gdv_RowDataBound read each row's id from DataKeys.
			this.gdv.DataKeyNames=new string[]{"id"};
			gdv.DataBind();
		}

		protected void dgv_Sorting(object sender,GridViewSortEventArgs e)
		{
			
			string sorts = e.SortExpression;//是指按第几列的内容排序

			// Clicking the already-sorted column flips the direction. Clicking another column
			// changes only the column and keeps the direction. For example: sort_id asc, click
			// sort_id gives Desc, again gives ASC, then clicking cur_role gives cur_role ASC.
			if(ViewState["SortOrder"].ToString()==sorts)
			{
				if((string)ViewState["OrderDire"] == "Desc")
					ViewState["OrderDire"] = "ASC";
				else
					ViewState["OrderDire"] = "Desc";
			}
			else
			{
				ViewState["SortOrder"] = e.SortExpression;
			}

			foreach(DataControlField dc in gdv.Columns)
			{
				// Arrows are stripped from every header first, so only the sorted column ends up
				// with ▼ (Desc) or ▲.
				dc.HeaderText = dc.HeaderText.Replace("▼",string.Empty).Replace("▲",string.Empty);

				if(dc.SortExpression==e.SortExpression)
				{
					if(ViewState["OrderDire"].ToString()=="Desc")
						dc.HeaderText = dc.HeaderText + "▼";
					else
						dc.HeaderText = dc.HeaderText + "▲";
				}
				
			}
			DataGridDataBind();
             
		}

		protected void gdv_RowDataBound(object sender,GridViewRowEventArgs e)
		{
			string sql=""; 
			string id="";
			
			if(e.Row.RowType==DataControlRowType.DataRow)
			{
				// Single-click stores this id in hd through OnRowClick. Double-click opens the
				// editor with the row id and the current flowid.
				id=gdv.DataKeys[e.Row.RowIndex].Value.ToString();
				e.Row.Attributes.Add("onclick","OnRowClick('gdv','hd','"+id+"')");
				string url="jq/flow_edit.aspx?id="+id+"~flowid="+flowid;
				e.Row.Attributes.Add("ondblclick","Ondbclk('"+url+"')");
				
			}
			
				// Both lookup queries run once per row of any type. The drop-downs are filled only
				// in rows where FindControl finds them.
				sql="select info_name,info_code from t_system_baseinfo where info_type='审批状态' order by sort_id ";
				DataTable dt=con.getdatatable(sql,"a");
				DropDownList ddl1;
				if ((DropDownList)e.Row.FindControl("ddl_cur_approve_state")!=null)
				{
					ddl1=(DropDownList)e.Row.FindControl("ddl_cur_approve_state");
					ddl1.DataSource=dt;
					ddl1.DataTextField="info_name";
					ddl1.DataValueField="info_code";
					ddl1.DataBind();
					ddl1.Items.Insert(0,new ListItem("=审批状态=",""));
					// The selection is taken from the row's hidden field. Approval state is
					// matched by info_code, while role (below) is matched by the base-info id.
					ddl1.SelectedValue=((HiddenField)e.Row.FindControl("hd_cur_approve_state")).Value;
				}	
				sql1="select id,info_name,info_code from t_system_baseinfo where info_type='角色类型' order by sort_id ";
				
				DataTable dt1=con.getdatatable(sql1,"b");

				if ((DropDownList)e.Row.FindControl("ddl_cur_role")!=null)
				{
					DropDownList ddl2=(DropDownList)e.Row.FindControl("ddl_cur_role");
					ddl2.DataSource=dt1;
					ddl2.DataTextField="info_name";
					ddl2.DataValueField="id";
					ddl2.DataBind();
					ddl2.Items.Insert(0,new ListItem("=角色类型=",""));
					ddl2.SelectedValue=((HiddenField)e.Row.FindControl("hd_cur_role")).Value;
				}	

		}
		//批量保存
		protected void btn_modify_Click(object sender, System.EventArgs e)
		{
			// Builds one update per row currently in the grid, which is only the visible page, and
			// keeps going when a row fails. count is the 1-based row position and num the number
			// of failures. cname collects the failed positions, each prefixed with a comma. For
			// example, with 10 rows where rows 3 and 7 fail, the message reports 8 saved, 2
			// failed, at ",3,7".
			int count=0,num=0;
			string cname="",msg="";
			for(int i=0;i<gdv.Rows.Count;i++)
			{
				
				GridViewRow gdvr=gdv.Rows[i];
				//获取文本框值
				string id=((HiddenField)gdvr.Cells[0].FindControl("id")).Value.Replace("'","");
				string sort_id=((TextBox)gdvr.Cells[0].FindControl("tb_sort_id")).Text.Replace("'","");
				string cur_role=((DropDownList)gdvr.Cells[0].FindControl("ddl_cur_role")).Text.Replace("'","");
				string cur_approve_state=((DropDownList)gdvr.Cells[0].FindControl("ddl_cur_approve_state")).SelectedValue.Replace("'","");
				string next_id=((TextBox)gdvr.Cells[0].FindControl("tb_next_id")).Text.Replace("'","");
				string condition=((TextBox)gdvr.Cells[0].FindControl("tb_condition")).Text.Replace("'","");
				
				string sql="update t_flow_define set sort_id='"+sort_id+"',cur_role='"+cur_role+"',cur_approve_state='"+
					cur_approve_state+"',condition='"+condition+"',next_id='"+next_id+"'  where id='"+id+"'";
				
				count=count+1;
				//执行sql语句
				try
				{
					con.executesql(sql);
				}
				catch
				{
					num=num+1;
					cname=cname+","+ count.ToString();
				}
			}
			
			//显示成功的记录条数和没有成功的记录条数及条数	
			if (num==0)
			{
				msg="全部更新成功!";
			}
			else
			{
				msg="保存成功" + (count-num).ToString() +"条,有" + num.ToString() + "条失败！分别在第" +cname+"行,请修改后再保存！";
			}
			ShowMessage(msg);
			// Editing mode is closed before rebinding so rows redraw from the saved data.
			gdv.EditIndex =-1;
			DataGridDataBind();
		}

		protected void btn_copy_Click(object sender, System.EventArgs e)
		{
			// Both lists must have a non-blank selection, or the click does nothing.
			string id1=this.ddl_s_flow.SelectedValue; //源流程
			string id2=this.ddl_d_flow.SelectedValue;  //目标流程
			if (id1=="" ||id2=="")
				return;
			try
			{
				// Appends a copy of every step of the source flow under the target flow id and
				// keeps any steps the target already has, so copying twice duplicates them.
				// next_id values are copied unchanged. int.Parse sits inside the try, so a bad id
				// shows the failure message.
				string sql="insert into t_flow_define(flow_id,cur_role,cur_approve_state,condition,next_id,sort_id) " +
					" select "+int.Parse(id2)+",cur_role,cur_approve_state,condition,next_id,sort_id from t_flow_define where flow_id="+int.Parse(id1);
				con.executesql(sql);
				ShowMessage("复制完成!");
			}
			catch
			{
				ShowMessage("复制失败!");
				return;	
			}

			
			
			
			// Rebinds the grid for the page's own flow, which shows new rows only when that flow
			// was the copy target.
			DataGridDataBind();	
			

			
		}
	}
}
