/*
 * Builds the current user's start page with two grids: their holiday balances and the leave
 * applications waiting for their approval. On first load, the user's roles, id and department are
 * copied from per, and then both grids are bound; a paging postback rebinds only the grid being
 * paged. The approval list combines two filters. The scope filter is built from the departments
 * and people the user manages, when they hold the manager role; the approver filter matches the
 * user's roles or the user as next approver. Rows get client-side click and double-click handlers
 * keyed by the row id.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace selraria.frame
{
    public class content : pagebase
    {
        protected HtmlForm form1;
        protected GridView gv_qj;
        protected GridView gv_holiday;

        csqlcon con = new csqlcon();
        public string swhere = "";
        public string swhere0 = "";
        public string swhere1 = "";
        public string msg = "";
        public string url;
        string sql = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (! IsPostBack)
            {
                rolelist = per.Rolelst;
                rolelist_id = per.Rolelst_id;

                curperid = per.Userid;
                curdeptid = per.Deptid;                

                holiday_bind();
                qj_bind();
            }
        }       

        //假期设置
        private void holiday_bind()
        {            
            // Remaining days and times are computed in the query as allowance minus used; for
            // example, 10 days allowed with 4 used gives left_days 6.
            sql = "select h.id,h.per_id,p.per_name,h.hd_id,(select hd_name from t_holiday_set where id=h.hd_id) hd_name,h.nian,h.hd_days,h.hd_times,h.use_days,h.use_times,(h.hd_days-h.use_days) left_days,(h.hd_times-h.use_times) left_times from t_person_holiday h,t_system_person p where h.per_id=p.per_id  and p.per_id='" + curperid + "'";

            DataView dv = new DataView();
            try
            {
                dv = con.getdataview(sql, "a");
            }
            catch
            {
                ShowMessage("没有相关数据!");
                return;
            }
            // If the query throws, a message is shown and the grid is left unbound.
            gv_holiday.DataSource = dv;
            gv_holiday.DataKeyNames = new string[] { "id" };
            gv_holiday.DataBind();
        }
        protected void gv_holiday_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                string hid = gv_holiday.DataKeys[e.Row.RowIndex].Value.ToString();
                e.Row.Attributes.Add("onclick", "OnRowClick('gv_holiday','hd_holiday','" + hid + "')");
                e.Row.Attributes.Add("onmouseover", "style.cursor='hand'");
            }
        }
        protected void gv_holiday_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The data source is not kept between postbacks, so each page change runs the query
            // again.
            gv_holiday.PageIndex = e.NewPageIndex;
            holiday_bind();
        }

        


        //请假情况
        private void qj_bind()
        {
            swhere0 = "";
            manager_dept_id = per.Managerdeptid;
            manager_per_id =per.Managerperid;
            sid = curdeptid;

            // swhere matches applications whose current approval role is one of the user's roles,
            // or whose next approver is the user.
            swhere = " (cur_approve_role in (select role_id from t_system_role_user where per_id='" + curperid + "')) or (next_approve_man= '" + curperid + "') ";
            if (manager_dept_id.Length >0 && rolelist.Contains("manager"))
            {
                // A comma after the first character is taken as a list of department ids, which is
                // appended as it stands. A single id is passed to getalldeptid first. Example:
                // curdeptid "4" and manager_dept_id "8,9" give sid "4,8,9".
                if (manager_dept_id.IndexOf(",") > 0)
                {
                    sid = sid + "," + manager_dept_id;
                }
                else
                {
                    getalldeptid(manager_dept_id); 
                    sid = sid + "," + manager_dept_id;
                }
                if (swhere0 == "") swhere0 = " (dept_id in (" + sid + ")) ";
                else swhere0 = swhere0 + " or (dept_id in (" + sid + ")) ";
            }
            if (manager_per_id.Length > 0 && rolelist.Contains("manager"))
            {
                // charindex matches any row whose per_id appears anywhere inside the
                // manager_per_id string, as a substring.
                if (swhere0 == "") swhere0 = " (charindex(per_id,'" + manager_per_id + "')>0) ";
                else swhere0 = swhere0 + " or (charindex(per_id,'" + manager_per_id + "')>0) ";
            }
            // With no manager scope, this condition is always true, so only swhere restricts the
            // list.
            if (swhere0 == "") swhere0 = "2>1";
            

            DataView dv = new DataView();
            // Only applications with approve_state 2 are listed, newest first.
            sql = @"select flow_type,id,per_name,(select hd_name from t_holiday_set where id=hd_id) hd_name,approve_state,apply_days,cur_approve_role,
                 (select info_name from t_system_baseinfo where id=cur_approve_role) cur_approve_role_name,
                  next_approve_man,(select per_name from t_system_person where per_id=next_approve_man) next_man 
                  from (select a.*,p.per_name from t_holiday_apply a,t_system_person p where a.per_id=p.per_id ) a 
                   where (" + swhere0 + ") and approve_state=2  and (" + swhere + ") order by id desc";
            try
            {
                dv = con.getdataview(sql, "a");
            }
            catch
            {
                ShowMessage("没有相关数据!");
                return;
            }
            gv_qj.DataSource = dv;
            gv_qj.DataKeyNames = new string[] { "id" };
            gv_qj.DataBind();
        }
        protected void gv_qj_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            gv_qj.PageIndex = e.NewPageIndex;
            // Paging calls qj_bind again, which rebuilds both filters from scratch before
            // querying.
            qj_bind();
        }
        protected void gv_qj_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                string hid = gv_qj.DataKeys[e.Row.RowIndex].Value.ToString();
                DataRowView dr = (DataRowView)e.Row.DataItem;

                string ft = dr["flow_type"].ToString();
                string apstate = dr["approve_state"].ToString();
                string rid = dr["cur_approve_role"].ToString();
                string rname = dr["cur_approve_role_name"].ToString();
                string hdname = dr["hd_name"].ToString(); //假期类型
                string next_man_name = dr["next_man"].ToString();

                // The query already limits rows to state 2. A flow_type of "0" shows the pending
                // role's name, and any other type shows the next approver's name. The name is
                // HTML-encoded because cell Text is rendered as it stands.
                if (apstate == "2")
                {
                    if (ft == "0") e.Row.Cells[3].Text = "(" + System.Web.HttpUtility.HtmlEncode(rname) + ") 待审批";
                    else e.Row.Cells[3].Text = "(" + System.Web.HttpUtility.HtmlEncode(next_man_name) + ") 待审批";
                }

                #region 查看

                // This local hides the url field. A double-click opens the edit page for the row
                // id, and a single click records the id through the hidden field hd3.
                string url = "jq/holiday_apply_edit.aspx";
                e.Row.Attributes.Add("ondblclick", "Ondbclk('"+url+"','" + hid + "')");
                e.Row.Attributes.Add("onclick", "OnRowClick('gv_qj','hd3','" + hid + "')");

                e.Row.Attributes.Add("onmouseover", "style.cursor='hand'");
                #endregion                
            }
        }
    }
}
