/*
 * Edits one holiday type record: its name, day and count limits, approval flow and sort order.
 * Page_Load fills the flow list and loads the record named by the query-string id, or starts in
 * add mode when there is none. isnew and id are kept in ViewState so btnSave_Click knows on
 * postback whether to insert or update. After a successful insert, the page switches to edit mode
 * on the newest id.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace selraria.aspx.jq
{
	public class holiday_set_edit : pagebase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.Label Label;
		protected System.Web.UI.WebControls.TextBox tb_holiday_name;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox tb_sortid;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox tb_limit_num;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox tb_limit_days;
		protected System.Web.UI.WebControls.Label lb;
		protected System.Web.UI.WebControls.DropDownList ddl_flow;
		protected System.Web.UI.WebControls.Label Label4;

		
		csqlcon con=new csqlcon();
		public string url = "";
        public bool isnew
        {
            get
            {
				// Defaults to false when unset, so a postback without a prior first load is
				// treated as an edit.
				object o = ViewState["isnew"];
				if ( o == null )
					return false;
				else
					return (bool)o;
            }
            set {ViewState["isnew"] = value;}
        }
        public string id
        {
            get
            {
				object o = this.ViewState["id"];
				if ( o == null )
					return "";
				else
					return (string)o;
            }
            set {this.ViewState["id"] = value;}
        }
		private string sql="";

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if ( !IsPostBack)
			{
				if ( getIfModify()==0 )
				{
					this.btnSave.Enabled=false;
				}
				//绑定流程
				bind_flow();

				// Both a missing and an empty id mean a new record.
				string sid=this.Page.Request.QueryString["id"];
				if (sid=="" || sid==null)
				{
					isnew=true;
					id="";					
				}
				else
				{
					isnew=false;
					id=sid;
					show(id);
				}
			
			}

		}
		
		private void bind_flow()
		{
			sql="select * from t_system_baseinfo where info_type='审批流程' ";
			DataTable dt=con.getdatatable(sql,"a");
			ddl_flow.DataSource=dt;
			ddl_flow.DataTextField="info_name";
			ddl_flow.DataValueField="id";
			ddl_flow.DataBind();
			ddl_flow.Items.Insert(0,new ListItem("=请选择流程类型=",""));
		}
		private void show(string id)
		{
			// int.Parse throws on a non-numeric id before any query runs. The finally block closes
			// the reader and the shared connection even if a field assignment throws, such as a
			// flow_id not present in ddl_flow.
			sql="select id,hd_name,limit_days,limit_num,flow_id,sort_id from t_holiday_set where id="+int.Parse(id);
			SqlDataReader dr=con.getdatareader(sql);
			try
			{
				if (dr.Read())
				{
					tb_holiday_name.Text=dr["hd_name"].ToString();
					tb_limit_days.Text=dr["limit_days"].ToString();
					tb_limit_num.Text=dr["limit_num"].ToString();
					ddl_flow.SelectedValue=dr["flow_id"].ToString();
					tb_sortid.Text=dr["sort_id"].ToString();
				}
			}
			finally
			{
				dr.Close();
				con.sqlcon.Close();
			}

		}

		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			if (!Page.IsValid)
			{
				return;
			}
			// Quotes are doubled so the text fits inside single-quoted SQL literals. An empty name
			// stops the save.
			string hol_name=tb_holiday_name.Text.Replace("'","''");
			if (hol_name=="")
			{
				ShowMessage("假期名称不能为空!");
				return;
			}
			
			string sort_id=tb_sortid.Text.Replace("'","''");
			string limit_days=tb_limit_days.Text.Replace("'","''");
			// Blank limits are stored as "0".
			if (limit_days=="")limit_days="0";
			string limit_num=tb_limit_num.Text.Replace("'","''");
			if (limit_num=="")limit_num="0";
			string flow_id=ddl_flow.SelectedValue.Replace("'","''");
			
			//保存基础数据
			//增加
			if (isnew)
			{
				//判断假期名称是否重复
				SqlDataReader dr=con.getdatareader("select hd_name from t_holiday_set where hd_name='"+hol_name+"'");
				// The name check runs only on insert. The reader and connection are closed on both
				// branches before con is reused for the insert.
				if (dr.Read())
				{
					ShowMessage("假期名称已存在,请重输入！");
					dr.Close();
					con.sqlcon.Close();
					return;
				}
				dr.Close();
				con.sqlcon.Close();
				//取最大编码
				sql="declare @num int, @fieldname varchar(10) set @num=(select isnull(max(cast(substring(info_code,2,3) as int)),0)+1 from t_holiday_set ) " +
					" set @fieldname='r'+cast(@num as varchar(10))" +
					" insert into t_holiday_set(hd_name,limit_days,limit_num,flow_id,sort_id,info_code) " +
					" values('"+hol_name+"','"+limit_days+"','"+limit_num+"','"+flow_id+"','"+sort_id+"',@fieldname)";
				// The batch takes characters 2 to 4 of every info_code as an int, adds 1 (0 when
				// the table is empty) and prefixes "r". For example, existing codes r1 and r12
				// give max 12, so the new code is r13. A non-numeric code in that position makes
				// the whole insert fail.
				try
				{
					con.executesql(sql);
					JavaScript_msg("alert('增加成功!');window.close();");
					isnew=false;
					// The new record's id is read back as the table's highest id, so a later save
					// updates this row instead of inserting again.
					id=con.sql_excutescan("select max(id) from t_holiday_set").ToString();
				}
				catch(Exception)
				{
					ShowMessage("增加失败!");
				}

				
				
			}	
			else
			{
				try
				{
					// int.Parse(id) is inside the try, so an invalid stored id shows the failure
					// message.
					sql="update t_holiday_set set hd_name='"+ hol_name +"',limit_days='"+limit_days+"',limit_num='"+limit_num+"',flow_id='"+flow_id+"',sort_id='"+sort_id+"'  where id="+int.Parse(id);
					con.executesql(sql);
					ShowMessage("修改成功!");
				
				}
				catch
				{
					ShowMessage("修改失败!");
				}
			}
			
			
			
	
		}
	}
}
