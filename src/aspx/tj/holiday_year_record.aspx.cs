/*
 * Lists one person's fully approved leave applications for one year, with perid and date1 taken
 * from the request, in a paged grid. Page_Load binds on every request, postbacks included. Paging
 * rebinds after setting the new page index.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.tj
{
	/// <summary>
	/// holiday_year_record 的摘要说明。
	/// </summary>
	public class holiday_year_record : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.GridView gdv;
		public string perid="";
		public string date1="";
		private csqlcon con = new csqlcon();

		protected void Page_Load(object sender, System.EventArgs e)
		{		
			perid=Request.Params["perid"];
			date1=Request.Params["date1"];
			DataGridDataBind();
		}

		private void DataGridDataBind()
		{
			// Keeps rows with approve_state 3 whose s_date, converted with style 121 and cut to
			// four characters (the year), equals date1. Quotes in perid and date1 are doubled, and
			// a missing value becomes empty text.
			string sql = 
				"select id,per_id,per_name,(select hd_name from t_holiday_set where id=hd_id) hdname,"+
				"apply_date,s_date,e_date,approve_days,reason,'审批完毕' approve_state_name,approve_state,real_days "+
				" from (select a.*,p.per_name from t_holiday_apply a,t_system_person p where a.per_id=p.per_id) t " +
				" where per_id='"+ (this.perid==null?"":this.perid.Replace("'","''")) +"' and approve_state=3 and  convert(varchar(4),s_date,121)='"+ (date1==null?"":date1.Replace("'","''")) +"' order by id desc ";
			DataView dv=con.getdataview(sql,"a");
			gdv.DataSource=dv;
			gdv.DataKeyNames=new string[]{"id"};
			gdv.DataBind();
		}

		protected void gdv_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
		{
			if(e.Row.RowType==DataControlRowType.DataRow)
			{
				int cp=gdv.PageIndex;
				int ps=gdv.PageSize;
				// Numbers rows across pages: with PageIndex 2 (the third page) and size 10, the
				// first row shows 21.
				e.Row.Cells[0].Text=(cp*ps+e.Row.RowIndex+1).ToString();
			}
		}

		protected void gdv_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
		{
			gdv.PageIndex =e.NewPageIndex;
			DataGridDataBind();
		}
   
	}
}
