/*
 * Shows a user's approved holiday applications that relate to one date. Every request, postbacks
 * included, reads userid, date1, flag and hdid from the request and rebinds the grid, so paging
 * reuses the same query-string values. flag selects the query, and the first cell of each row is
 * replaced by a running row number.
 */
namespace selraria.aspx.tj
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class holiday_apply_record : pagebase
    {
        public string date1 = "";
        public string flag = "";
        protected HtmlForm form1;
        protected GridView gdv;
        public string hdid = "";
        public string sql = "";
        public string userid = "";

        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void DataGridDataBind()
        {
            DataView view;
            // flag 0 selects approved applications (approve_state 3) whose range contains date1.
            // The range ends at cancel_date instead of e_date when hd_cancel is not 0.
            if (flag == "0")
            {
                this.sql = "select id,per_id,per_name,(select hd_name from t_holiday_set where id=hd_id) hdname,\r\n                   apply_date,s_date,e_date,approve_days days,reason,'审批完毕' approve_state_name,\r\n                   approve_state,cur_approve_role,real_days  from (select a.*,p.per_name from t_holiday_apply a,t_system_person p where a.per_id=p.per_id) b \r\n                   where per_id='" + SqlText(this.userid) + "' and convert(datetime,'" + SqlText(this.date1) + "') between convert(varchar(10),s_date,121) and (case hd_cancel when 0 then convert(varchar(10),e_date,121) else convert(varchar(10),cancel_date,121) end) and approve_state=3 ";
            }
            if (flag == "3")
            {
                // flag 3 selects approved applications that start or end on date1. Style 121 cut
                // to 10 characters is yyyy-mm-dd, so date1 must be in that form to match.
                this.sql = "select id,per_id,per_name,(select hd_name from t_holiday_set where id=hd_id) hdname,apply_date,s_date,e_date,approve_days days,reason,'审批完毕' approve_state_name,approve_state,cur_approve_role,real_days,approve_end_date  from (select a.*,p.per_name from t_holiday_apply a,t_system_person p where a.per_id=p.per_id) b  where per_id='" + SqlText(this.userid) + "' and approve_state=3 and (convert(varchar(10),s_date,121)='" + SqlText(this.date1) + "' or convert(varchar(10),e_date,121)='" + SqlText(this.date1) + "')";
            }
            view = this.con.getdataview(this.sql, "a");
            this.gdv.DataSource = view;
            this.gdv.DataKeyNames = new string[] { "id" };
            this.gdv.DataBind();
        }

        protected void gdv_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new page index is set before rebinding, so the grid shows that page of the
            // reloaded result.
            this.gdv.PageIndex = e.NewPageIndex;
            this.DataGridDataBind();
        }

        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int pageIndex = this.gdv.PageIndex;
                int pageSize = this.gdv.PageSize;
                // Numbers continue across pages; for example, page index 2 with page size 10 gives
                // 21 for the first row.
                e.Row.Cells[0].Text = ((pageIndex * pageSize) + e.Row.RowIndex + 1).ToString();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            this.userid = base.Request.Params["userid"];
            this.date1 = base.Request.Params["date1"];
            this.flag = base.Request.Params["flag"];
            this.hdid = base.Request.Params["hdid"];
            this.DataGridDataBind();
        }
    }
}
