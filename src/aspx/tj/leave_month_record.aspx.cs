/*
 * Lists the approved leave applications for one person, one leave type and one month, taken from
 * the perid, hd and date1 request parameters. Page_Load reads these on every request, postbacks
 * included, and rebinds. The grid numbers its rows continuously across pages.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.tj
{
    public class leave_month_record : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected GridView gdv;

        csqlcon con = new csqlcon();
        public string perid="";
        public string hd="";
        public string date1 = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            perid = Request.Params["perid"];
            hd = Request.Params["hd"];
            date1 = Request.Params["date1"];
            DataGridDataBind();
        }

        /// <summary>
        /// Doubles single quotes and turns null into an empty string before the value goes into the
        /// query text.
        /// </summary>
        private static string sqlstr(string s)
        {
            return s == null ? "" : s.Replace("'", "''");
        }

        private void DataGridDataBind()
        {
            // Results are newest first by id. The state name is fixed text because only
            // approve_state 3 is selected.
            string sql = "select id,per_id,per_name,(select hd_name from t_holiday_set where id=hd_id) hdname,apply_date,s_date,e_date,approve_days,reason,'审批完毕' approve_state_name,approve_state,real_days  from (select a.*,p.per_name from t_holiday_apply a,t_system_person p where a.per_id=p.per_id) t  where per_id='"+sqlstr(perid)+"' and approve_state=3 and hd_id='"+sqlstr(hd)+"' and convert(varchar(7),s_date,121)='"+sqlstr(date1)+"' order by id desc ";
            DataView dv = con.getdataview(sql, "a");
            gdv.DataSource = dv;
            gdv.DataKeyNames=new string[]{"id"};
            gdv.DataBind();
        }

        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int index = gdv.PageIndex;
                int ps = gdv.PageSize;
                // Gives a running number across pages: on PageIndex 1 with PageSize 10, the first
                // row shows 11.
                e.Row.Cells[0].Text = (index * ps + e.Row.RowIndex + 1).ToString();
            }
        }

        protected void gdv_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The rebind after setting the index is needed for the grid to show the new page's
            // rows.
            gdv.PageIndex = e.NewPageIndex;
            DataGridDataBind();
        }

    }
}
