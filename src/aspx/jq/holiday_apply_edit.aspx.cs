/*
 * Edits one leave application row in t_holiday_apply, together with its attachments in t_file and
 * its approval history in t_holiday_approve. On the first request the page either seeds a blank
 * form from per and the clock, or loads the row named by the numeric id query string through show
 * and showFlow. Save checks the day counts, overlap with the same person's other applications and
 * the t_person_holiday quota, then inserts or updates the row. Submit and back move the approval
 * on, or return it, in one SQL batch. ddl_flow chooses between role-driven routing ("0") and a
 * hand-picked next approver ("1"), and up_id ties files uploaded before the first save to the row
 * that save creates.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;

namespace selraria.aspx.jq
{
    public partial class holiday_apply_edit : pagebase
    {
        /// <summary>
        /// One connection helper serves every query on the page; after each reader from
        /// getdatareader is finished, con.sqlcon is closed before the next query runs.
        /// </summary>
        csqlcon con = new csqlcon();
        public string url = "";
        /// <summary>
        /// sql is reused by show, showFlow and the save handler, so its text is overwritten on each
        /// call; sql1 holds the transaction batch built by submit and back.
        /// </summary>
        string sql = ""; string sql1 = "";
        /// <summary>
        /// Row id as text, kept in ViewState so it survives postbacks; it is "" for an unsaved
        /// application. Page_Load stores only a parsed long or "0", and save stores the new
        /// identity, so the value is placed in SQL without quotes.
        /// </summary>
        public string id
        {
            get
            {
                object s = ViewState["id"];
                if (s == null) return ""; else return (string)s;
            }
            set { ViewState["id"] = value; }
        }
        /// <summary>
        /// Key under which attachments are filed before the application row exists. It is a
        /// timestamp in 12-hour "hh" form, so 2:05:09 PM and 2:05:09 AM both give hour "02".
        /// </summary>
        public string up_id
        {
            get
            {
                object s = ViewState["up_id"];
                if (s == null) return ""; else return (string)s;
            }
            set { ViewState["up_id"] = value; }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. it's
        /// becomes it''s; null is returned as null.
        /// </summary>
        private static string sqlstr(string s)
        {
            return s == null ? s : s.Replace("'", "''");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // When getIfModify returns 0, the three action buttons start disabled; the
                // existing-record branch below re-enables submit and back, but not save.
                if (getIfModify() == 0)
                {
                    btn_save.Enabled = false; btn_submit.Enabled = false; btn_back.Enabled = false;
                }
                // Both lists are bound before any SelectedValue is set here or in show, so the
                // stored codes have items to match.
                bind_hd();
                bind_approve_sate();
                // show reads rolelist and rolelist_id to decide which buttons to show, so they are
                // copied from per before show runs.
                rolelist = per.Rolelst; rolelist_id = per.Rolelst_id;
                string ids = Request.QueryString["id"];
                if (ids == "" || ids == null)
                {
                    // A new form starts in approval state "1", with start and end set to the
                    // current minute and both day counts at 0. Submit and back stay hidden until
                    // the first save makes submit visible.
                    up_id = DateTime.Now.ToString("yyyyMMddhhmmss"); id = ""; isnew = true;
                    ddl_approve_state.SelectedValue = "1";
                    txt_apply_date.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    tb_creater.Text = per.Username; hd_creater.Value = per.Userid;
                    tb_create_date.Text = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    tb_per_name.Text = per.Username; hd_perid.Value = per.Userid;
                    txt_stime.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                    txt_etime.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                    tb_apply_days.Value = "0";tb_approve_days.Value = "0";
                    btn_back.Visible = false; btn_submit.Visible = false; tr_note.Visible = false;tr_approve.Visible = false;
                }
                else
                {
                    isnew = false; btn_submit.Enabled = true; btn_back.Enabled = true;
                    long num;
                    // A non-numeric query value such as "12abc" becomes "0", which matches no row,
                    // so show leaves the form fields unfilled.
                    id = long.TryParse(ids, out num) ? num.ToString() : "0"; show(id); showFlow(id);
                }
            }
        }

        /// <summary>
        /// Fills the approval-state list from t_system_baseinfo ordered by sort_id; its info_code
        /// values are the "1" to "4" codes that show and the handlers compare against.
        /// </summary>
        private void bind_approve_sate()
        {
            string s = "select * from t_system_baseinfo where info_type='审批状态' order by sort_id ";
            DataTable dt = con.getdatatable(s, "a");
            ddl_approve_state.DataSource = dt;
            ddl_approve_state.DataTextField = "info_name";
            ddl_approve_state.DataValueField = "info_code";
            ddl_approve_state.DataBind();
        }
        /// <summary>
        /// Leave types come from t_holiday_set keyed by id. The placeholder at index 0 has value
        /// "", which save and submit turn into "0" through TryParse.
        /// </summary>
        private void bind_hd()
        {
            string s = "select * from t_holiday_set order by sort_id ";
            DataTable dt = con.getdatatable(s, "a");
            ddl_hd.DataSource = dt;
            ddl_hd.DataTextField = "hd_name";
            ddl_hd.DataValueField = "id";
            ddl_hd.DataBind();
            ddl_hd.Items.Insert(0, new ListItem("=选择假期=", ""));
        }
        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="id"></param>
        private void show(string id)
        {
            string flow_type = "";
            // The subselects turn person ids stored on the row into names for the applicant, the
            // creator and the next approver.
            sql = @"select per_id,(select per_name from t_system_person where per_id=h.per_id) per_name ,
                  hd_id,apply_date,s_date,e_date,apply_days,approve_days,reason,
                  (select per_name from t_system_person where per_id=h.creater) creatername,creater,create_date,
                  (select per_name from t_system_person where per_id=h.next_approve_man) next_approve_manname,next_approve_man,
                  flow_type,cur_approve_role,approve_state,cur_id from t_holiday_apply h where id =" + id;
            SqlDataReader dr = con.getdatareader(sql);
            if (dr.Read())
            {
                ddl_approve_state.SelectedValue = dr["approve_state"].ToString();
                tb_per_name.Text = dr["per_name"].ToString();
                hd_perid.Value = dr["per_id"].ToString();
                // A DBNull column gives "" through ToString, so an empty date shows as blank and
                // the DateTime cast is skipped.
                txt_apply_date.Value = dr["apply_date"].ToString() != null && dr["apply_date"].ToString() != "" ? ((DateTime)dr["apply_date"]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                ddl_hd.SelectedValue = dr["hd_id"].ToString();
                txt_stime.Value = dr["s_date"].ToString() != null && dr["s_date"].ToString() != "" ? ((DateTime)dr["s_date"]).ToString("yyyy-MM-dd HH:mm:00") : "";
                txt_etime.Value = dr["e_date"].ToString() != null && dr["e_date"].ToString() != "" ? ((DateTime)dr["e_date"]).ToString("yyyy-MM-dd HH:mm:00") : "";
                tb_apply_days.Value = dr["apply_days"].ToString();
                tb_approve_days.Value = dr["approve_days"].ToString();
                tb_reason.Text = dr["reason"].ToString();
                tb_creater.Text = dr["creatername"].ToString();
                hd_creater.Value = dr["creater"].ToString();
                tb_create_date.Text = dr["create_date"].ToString();
                flow_type = dr["flow_type"].ToString();
                // Flow "0" keeps the current role and cur_id for a later submit, and hides the
                // approver row. Flow "1" shows the chosen next approver instead.
                if (flow_type == "0")
                {
                    cur_approve_role = dr["cur_approve_role"].ToString(); cur_id = dr["cur_id"].ToString();
                    tr_approve.Visible = false; ddl_flow.SelectedValue = "0";
                }
                else
                {
                    tb_next_approve_man.Text = dr["next_approve_manname"].ToString();
                    hd_next_approve_id.Value = dr["next_approve_man"].ToString();
                    tr_approve.Visible = true; ddl_flow.SelectedValue = "1";
                }
            }
            dr.Close(); con.sqlcon.Close();
            databind();
            // A role list containing "system" gets every action and the note row, whatever the
            // state.
            if (rolelist.Contains("system"))
            {
                btn_save.Visible = true; btn_submit.Visible = true; btn_back.Visible = true; tr_note.Visible = true;
            }
            else
            {
                switch (ddl_approve_state.SelectedValue)
                {
                    // In state "1", only the applicant (hd_perid) or the creator (hd_creater) may
                    // save or submit.
                    case "1":
                        btn_save.Visible = per.Userid == hd_perid.Value || per.Userid == hd_creater.Value; btn_submit.Visible = btn_save.Visible; btn_back.Visible = false; tr_note.Visible = false;
                        break;
                    case "2"://审批中
                        // In state "2", the approve and return buttons appear only for the chosen
                        // approver with the manager role (flow "1"), or for a user whose role ids
                        // contain cur_approve_role (flow "0"). The form fields are locked in both
                        // cases.
                        if ((flow_type == "1" && hd_next_approve_id.Value == per.Userid && rolelist.Contains("manager"))
                            || (flow_type == "0" && rolelist_id.Contains(cur_approve_role)))
                        {
                            btn_save.Visible = false; btn_submit.Visible = true; btn_back.Visible = true; tr_note.Visible = true;
                        }
                        else
                        {
                            btn_save.Visible = false; btn_submit.Visible = false; btn_back.Visible = false; tr_note.Visible = false;
                        }
                        ddl_flow.Enabled = false; tb_per_name.Enabled = false; ddl_hd.Enabled = false;
                        txt_stime.Disabled = true; txt_etime.Disabled = true; tb_apply_days.Disabled = true;
                        tb_reason.Enabled = false; fileup.Enabled = false; btn_upload.Enabled = false;
                        break;
                    // State "3" locks everything, including the approved days, and offers no
                    // action.
                    case "3":
                        btn_save.Visible = false; btn_submit.Visible = false; btn_back.Visible = false; tr_note.Visible = false;
                        tb_approve_days.Disabled = true; ddl_flow.Enabled = false; tb_per_name.Enabled = false;
                        ddl_hd.Enabled = false; txt_stime.Disabled = true; txt_etime.Disabled = true; tb_apply_days.Disabled = true;
                        tb_reason.Enabled = false; fileup.Enabled = false; btn_upload.Enabled = false;
                        break;
                    // In state "4", the applicant or creator gets the form unlocked again so it
                    // can be edited and resubmitted.
                    case "4"://未通过
                        if (per.Userid == hd_perid.Value|| per.Userid==hd_creater.Value)
                        {
                            btn_save.Visible = true; btn_submit.Visible = true; btn_back.Visible = false; tr_note.Visible = false;
                            ddl_flow.Enabled = true; tb_per_name.Enabled = true; ddl_hd.Enabled = true;
                            txt_stime.Disabled = false; txt_etime.Disabled = false; tb_apply_days.Disabled = false;
                            tb_reason.Enabled = true; fileup.Enabled = true; btn_upload.Enabled = true;
                        }
                        else
                        {
                            btn_save.Visible = false; btn_submit.Visible = false; btn_back.Visible = false; tr_note.Visible = false;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 显示流程图
        /// </summary>
        /// <param name="id"></param>
        private void showFlow(string id)
        {
            sql = @"select id,(select per_name from t_system_person where per_id=approve_man) approve_man,
                    (select info_name from t_system_baseinfo where id=cur_approve_role) cur_approve_role_name,
                     case actions when 1 then '提交' when 2 then '驳回' end as actions,approve_date,note from t_holiday_approve where apply_id=" + id+" order by id desc";
            DataTable dt = con.getdatatable(sql, "a");
            gdv.DataSource = dt;
            gdv.DataKeyNames = new string[] { "id" };
            gdv.DataBind();
        }

        /// <summary>
        /// Returns the person's dept_id as text, or "" when no t_system_person row matches.
        /// </summary>
        private string get_deptid(string perid)
        {
            string id = "";
            string sql = "select dept_id from t_system_person where per_id='" + sqlstr(perid) + "'";
            SqlDataReader dr = con.getdatareader(sql);
            if (dr.Read())
            {
                id = dr["dept_id"].ToString();
            }
            dr.Close(); con.sqlcon.Close();
            return id;
        }
        /// <summary>
        /// Validates the form and writes the application without changing its approval state. An
        /// insert also captures the new id and moves pre-save uploads onto it.
        /// </summary>
        protected void btn_save_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid)
            {
                ShowMessage("信息不完整!"); return;
            }
            string hd_name = ddl_hd.SelectedItem.Text; string hd = ddl_hd.SelectedValue.ToString();
            long hd_num;
            // Any non-numeric leave-type value, including the placeholder "", becomes "0".
            hd = long.TryParse(hd, out hd_num) ? hd_num.ToString() : "0";
            string apply_days = tb_apply_days.Value.Trim(); string approve_days = tb_approve_days.Value.Trim();
            double o1_days; double o2_days;
            try
            {
                o1_days = Convert.ToDouble(apply_days);
                o2_days = Convert.ToDouble(approve_days);
            }
            catch { ShowMessage("天数输入有误!"); return; }
            // Invariant formatting keeps a '.' decimal in the SQL text, e.g. 1.5 stays "1.5" even
            // where the culture would write "1,5".
            string apply_num = o1_days.ToString(CultureInfo.InvariantCulture);
            string approve_num = o2_days.ToString(CultureInfo.InvariantCulture);
            string flow_type = ""; string approve_man = "";
            // Only flow "1" records a next approver; flow "0" stores an empty next_approve_man.
            if (ddl_flow.SelectedValue == "0") flow_type = "0";
            else { flow_type = "1"; approve_man = hd_next_approve_id.Value; }
            string perid = hd_perid.Value;
            string approve_state = ddl_approve_state.SelectedValue;
            string apply_date = txt_apply_date.Value;
            string s_date = txt_stime.Value.ToString(); string e_date = txt_etime.Value.ToString();
            if (s_date == "" || s_date == null || e_date == "" || e_date == null)
            {
                ShowMessage("请输入起止时间!"); return;
            }
            // The first four characters of the start text are the year in the yyyy-MM-dd form used
            // here. They select the quota row by its nian column.
            string year = s_date.Substring(0, 4);
            string reason = tb_reason.Text.ToString();
            string creater = hd_creater.Value;
            string create_date = tb_create_date.Text;
            string deptid = get_deptid(perid);
            //判断时间冲突
            sql = "select * from t_holiday_apply where s_date<=convert(datetime,'" + sqlstr(e_date) + "') and (case hd_cancel when 0 then e_date else cancel_date end)>=convert(datetime,'" + sqlstr(s_date) + "')" +
                  (isnew ? "" : " and id<>" + id) + " and per_id='" + sqlstr(perid) + "'";
            DataTable temp = con.getdatatable(sql, "temp");
            if (isnew)
            {
                if (temp.Rows.Count > 0)
                {
                    ShowMessage("起止日期有误，该时间段内已请其它假!"); return;
                }
            }
            else
            {
                if (temp.Rows.Count > 0)
                {
                    ShowMessage("起止日期有误，该时间段内已请其它假!"); return;
                }
            }
            // Reads the quota row for this person, leave type and year, with the remaining days
            // and remaining uses worked out in SQL.
            sql = "select id,per_id,nian,hd_id,hd_days,hd_times,use_days,use_times,s_date,e_date,(hd_days-use_days) left_days,\r\n                 (hd_times-use_times) left_times from t_person_holiday where per_id='" + sqlstr(perid) + "' and  hd_id=" + hd + " and nian='" + sqlstr(year) + "'";
            DataTable tb_day = con.getdatatable(sql, "a");
            // When no quota row exists, the day, validity and count checks are all skipped.
            if (tb_day.Rows.Count > 0)
            {
                double days = Convert.ToDouble(tb_day.Rows[0]["hd_days"]);
                int times = Convert.ToInt32(tb_day.Rows[0]["hd_times"]);
                // An hd_days of 0 leaves days unchecked. With hd_days 10 and use_days 8, left_days
                // is 2, so a request of 2.5 is refused and 2 passes.
                if (days > 0 && o1_days > Convert.ToDouble(tb_day.Rows[0]["left_days"]))
                {
                    ShowMessage("该假剩余天数不足，请重输!"); return;
                }
                DateTime sd = Convert.ToDateTime(tb_day.Rows[0]["s_date"]);
                DateTime ed = Convert.ToDateTime(tb_day.Rows[0]["e_date"]);
                // The whole requested range has to fall inside the quota row's own s_date to
                // e_date window.
                if (Convert.ToDateTime(s_date) < sd || Convert.ToDateTime(e_date) > ed)
                {
                    ShowMessage("请假起止时间超出假期有效期限，请重输!"); return;
                }
                // An hd_times of 0 leaves the count unchecked; otherwise at least one use must
                // remain.
                if (times > 0 && Convert.ToInt32(tb_day.Rows[0]["left_times"]) <= 0)
                {
                    ShowMessage("超过允许次数!"); return;
                }
            }
            if (isnew)
            {
                // all_approve_man is seeded with the applicant's id. hd, the day counts and deptid
                // go in without quotes.
                sql = "insert into t_holiday_apply(flow_type,per_id,hd_id,apply_date,s_date,e_date,apply_days,approve_days,reason,creater,create_date,dept_id,approve_state,next_approve_man,all_approve_man) values('" + flow_type + "','" + sqlstr(perid) + "'," + hd + ",convert(datetime,'" + sqlstr(apply_date) +
                      "'),convert(datetime,'" + sqlstr(s_date) + "'),convert(datetime,'" + sqlstr(e_date) + "')," + apply_num + "," + approve_num + ",'" + sqlstr(reason) + "','" + sqlstr(creater) + "',convert(datetime,'" + sqlstr(create_date) + "')," + deptid + ",'" + approve_state + "','" + sqlstr(approve_man) + "','"+sqlstr(perid)+"') ";
                try
                {
                    // Running scope_identity() in the same batch as the insert returns the id just
                    // created for this row.
                    SqlDataReader max = con.getdatareader(sql + " select scope_identity() id");
                    if (max.Read())
                    {
                        id = max["id"].ToString();
                    }
                    max.Close();
                    con.sqlcon.Close();
                    // Files uploaded under up_id before the row existed are attached to the new
                    // id. Clearing isnew then makes later uploads use apply_id directly.
                    sql = " update t_file set apply_id=" + id + " where up_id ='" + up_id + "'";
                    con.executesql(sql);
                    isnew = false; btn_submit.Visible = true;
                    ShowMessage("保存成功!");
                }
                catch
                {
                    ShowMessage("保存失败!");
                }
            }
            else
            {
                // The update leaves approve_state, apply_date, creater and create_date untouched.
                sql = " update t_holiday_apply set flow_type='" + flow_type + "',per_id='" + sqlstr(perid) + "',dept_id=" + deptid + ",hd_id=" + hd + ",s_date='" + sqlstr(s_date) +
                    "',e_date='" + sqlstr(e_date) + "',apply_days=" + apply_num + ",approve_days=" + approve_num
                    + ",reason='" + sqlstr(reason) + "',next_approve_man='" + sqlstr(approve_man) + "'  where id=" + id;
                try
                {
                    con.executesql(sql);
                    ShowMessage("修改成功!");
                }
                catch
                {
                    ShowMessage("修改失败!");
                }
            }
        }
        /// <summary>
        /// Works out the next approval state and actor for the chosen flow. It then runs the
        /// optional quota deduction, the row update and a history insert as one transaction, and
        /// reloads the page.
        /// </summary>
        protected void btn_submit_Click(object sender, EventArgs e)
        {
            string cur_role = ""; string next_state = ""; string cur_id = "";
            string approve_state = ddl_approve_state.SelectedValue;
            string perid = hd_perid.Value;
            string hd = ddl_hd.SelectedValue.ToString(); string hd_name = ddl_hd.SelectedItem.Text;
            long hd_num;
            hd = long.TryParse(hd, out hd_num) ? hd_num.ToString() : "0";
            string approveid = per.Userid; string dt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string days = tb_approve_days.Value.Trim();
            double o_days;
            try { o_days = Convert.ToDouble(days); }
            catch { ShowMessage("批准天数输入错误!"); return; }
            string days_num = o_days.ToString(CultureInfo.InvariantCulture);
            string approve_opinion = tb_note.Text;string s_date = txt_stime.Value; string e_date = txt_etime.Value;
            string apply_date = txt_apply_date.Value; string year = s_date.Substring(0, 4);
            // In any state but "1", an empty opinion defaults to the "agree" text.
            if (approve_state != "1")
            {
                if (approve_opinion == "")
                {
                    approve_opinion = "同意。";
                }
            }
            string flow_id = get_flow(hd);
            string cur_ap_role = "";string next_manid = "";
            if (ddl_flow.SelectedValue == "0")
            {
                // Under flow "0", a returned application (state "4") is routed like a fresh
                // submission through flow1.
                if (approve_state == "4") approve_state = "1";
                if (approve_state == "1")
                {
                    // The first step takes its role from get_role on the applicant; later steps
                    // reuse cur_approve_role as loaded by show.
                    cur_ap_role = get_role(perid, "1");
                }
                else
                {
                    cur_ap_role = cur_approve_role;
                }
                // flow1 starts the route from flow_id, and flow2 continues from this.cur_id. Its
                // out cur_id is the local variable, which is a different value from the field.
                if (approve_state == "1")
                    flow1(flow_id, days, cur_ap_role, out cur_role, out next_state, out cur_id);
                else
                    flow2(days, this.cur_id, out cur_role, out next_state, out cur_id); 
                // An empty next_state from flow1 or flow2 stops the submit with a message.
                if (next_state == "")
                {
                    ShowMessage("下一步流程没定义!"); return;
                }
            }
            else
            {
                next_manid = hd_next_approve_id.Value;
                if (next_manid == per.Userid)
                {
                    ShowMessage("请选择其他审批人或结束审批!"); return;
                }
                if (approve_state == "1")
                {
                    cur_ap_role = get_role(perid, "1");
                }
                else
                {
                    cur_ap_role = get_role(approveid, "2");
                }
                // In state "2", an empty next approver ends the approval with state "3"; a chosen
                // one keeps it at "2".
                if (approve_state == "2")
                {
                    if (next_manid=="") { approve_state = "3"; }
                    else
                    {
                        if (next_manid == approveid)
                        { ShowMessage("请选择上一级审批人!"); return; }
                        else approve_state = "2";
                    }
                }
                // A draft or returned application moves to "2". If no next approver is chosen, the
                // handler returns without a message.
                if (approve_state == "1"|| approve_state =="4")
                {
                    approve_state = "2";
                    if (next_manid == "") { return; }
                    if (next_manid == approveid)
                    { ShowMessage("请选择上一级审批人!"); return; }
                }
            }
            //扣减假期，与审批在同一事务中执行
            string deduct = "";
            // The quota is charged only when this step reaches state "3": approve_state for flow
            // "1", next_state for flow "0". The charge is the approved days plus one use.
            if (approve_state == "3" || next_state == "3")
            {
                double left_days = 0; double hd_days = 0; int hd_times = 0; int left_times = 0;
                sql = "select hd_days,hd_days-use_days left_days,hd_times,hd_times-use_times left_times ,s_date,e_date from t_person_holiday " +
                    " where per_id='" + sqlstr(perid) + "' and  hd_id=" + hd + " and nian='" + sqlstr(year) + "'";
                DataTable tb_day = con.getdatatable(sql, "a");
                if (tb_day.Rows.Count > 0)
                {
                    hd_days = Convert.ToDouble(tb_day.Rows[0]["hd_days"].ToString());  hd_times = Convert.ToInt32(tb_day.Rows[0]["hd_times"].ToString());
                    left_days = Convert.ToDouble(tb_day.Rows[0]["left_days"].ToString()); left_times = Convert.ToInt32(tb_day.Rows[0]["left_times"]);
                    // Same remaining-days and count checks as save, but against the approved days
                    // rather than the requested ones.
                    if (hd_days > 0 && o_days > Convert.ToDouble(tb_day.Rows[0]["left_days"]))
                    {
                        ShowMessage("剩余天数为 " + left_days + "，请重输!"); return;
                    }
                    if (hd_times > 0 && left_times <= 0)
                    {
                        ShowMessage("超过允许次数!"); return;
                    }
                    // The deduction text is placed at the front of the batch below, so it commits
                    // or rolls back together with the status change.
                    deduct = "update t_person_holiday set use_days=use_days+" + days_num + ",use_times=use_times+" + 1 + " where per_id='" + sqlstr(perid) +
                        "' and hd_id=" + hd + " and nian='" + sqlstr(year) + "'";
                }
            }
            // In flow "1" the block above has already turned "1" into "2", so only flow "0" drafts
            // and resubmissions record the applicant. Every other step records the Userid of per.
            string cur_manid = "";
            if (approve_state == "1")
            {
                cur_manid = perid;
            }
            else { cur_manid = approveid; }
          
            if (ddl_flow.SelectedValue == "0")
            {
                // XACT_ABORT ON rolls back the whole transaction on a runtime error.
                // all_approve_man grows as a comma list, e.g. ",12" and then ",12,15".
                // approve_end_date is rewritten on every step.
                sql1 = " set XACT_ABORT ON begin tran " + deduct + " update t_holiday_apply set cur_approve_role='" + cur_role + "',approve_state='" +
                  next_state + "',cur_id='" + cur_id + "',all_approve_man=isnull(all_approve_man,'')+','+'"+sqlstr(cur_manid)+"',cur_approve_man='" + sqlstr(cur_manid) + "',approve_days=" + days_num +
                                     ", approve_end_date='" + dt + "'  where id=" + id +
                      " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values(" + id + ",'" + sqlstr(cur_manid) + "','" + dt + "','" + sqlstr(approve_opinion) + "',1,'" + cur_ap_role + "') if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            else
            {
                // Flow "1" stores the next approver and the state decided above, rather than
                // values from flow1 or flow2.
                sql1 = " set XACT_ABORT ON begin tran " + deduct + " update t_holiday_apply set next_approve_man='" + sqlstr(next_manid) +  "',approve_state='" +
                  approve_state + "',cur_approve_man='" + sqlstr(cur_manid) + "',all_approve_man=isnull(all_approve_man,'')+','+'" + sqlstr(cur_manid) + "',approve_days="+days_num+ 
                                     ", approve_end_date='" + dt + "'  where id=" + id +
            " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values(" + id + ",'" + sqlstr(cur_manid) + "','" + dt + "','" + sqlstr(approve_opinion) + "',1,'" + cur_ap_role + "') if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
             try
            {
                con.executesql(sql1);ShowMessage("提交成功!");
            }
            catch { ShowMessage("提交失败!"); return; }
            // Reloading rebuilds the buttons for the new state and shows the new history entry;
            // submit stays disabled for this response.
            show(id);showFlow(id); btn_submit.Enabled = false;
        }
        /// <summary>
        /// Returns the application: it sets state "4", appends the current user to all_approve_man
        /// and writes a history row with action 2. A blank opinion defaults to the "disagree" text.
        /// </summary>
        protected void btn_back_Click(object sender, EventArgs e)
        {
            string approve_opinion = tb_note.Text;
            if (approve_opinion == "") { approve_opinion = "不同意。"; }
            string perid = hd_perid.Value; string approveid = per.Userid;
            string dt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); string approve_state = "4";
            string role_id = "";
            // Flow "0" clears cur_approve_role; flow "1" hands next_approve_man back to the
            // applicant.
            if (ddl_flow.SelectedValue == "0")
            {
                role_id = cur_approve_role;
                sql1 = " begin tran update t_holiday_apply set cur_approve_role='',cur_approve_man='" + approveid + "',all_approve_man=isnull(all_approve_man,'')+','+'" + approveid + "',approve_state='" + approve_state +
                                         "',approve_end_date='" + dt + "'  where id=" + id +
                          " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values(" + id + ",'" + approveid + "','" + dt + "','" + sqlstr(approve_opinion) + "',2,'" + role_id + "') if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            else
            {
                role_id = get_role(perid, "2");
                sql1 = " begin tran update t_holiday_apply set next_approve_man='" + sqlstr(perid) + "',cur_approve_man='" + approveid + "',all_approve_man=isnull(all_approve_man,'')+','+'" + approveid + "',approve_state='" + approve_state +
                                     "',approve_end_date='" + dt + "'  where id=" + id +
                      " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values(" + id + ",'" + approveid + "','" + dt + "','" + sqlstr(approve_opinion) + "',2,'" + role_id + "') if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            try
            {
                con.executesql(sql1); ShowMessage("驳回成功!");
            }
            catch { ShowMessage("驳回失败!"); return; }
            show(id); showFlow(id); btn_back.Enabled = false; btn_submit.Enabled = false;
        }
        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int index = this.gdv.PageIndex; int pageSize = this.gdv.PageSize;  //获得当前页,每页显示的条数
               
                // Numbers rows across pages: on page index 2 with 10 rows per page, row index 3
                // shows 2*10+3+1 = 24.
                e.Row.Cells[0].Text = (index * pageSize + e.Row.RowIndex + 1).ToString();
            }
        }
        protected void gdv_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The history grid is rebound after a page change because its data source is not kept
            // between requests.
            gdv.PageIndex = e.NewPageIndex;showFlow(id);
        }
        /// <summary>
        /// Saves the posted file under upfile and records it in t_file, keyed by up_id before the
        /// first save or by apply_id after it.
        /// </summary>
        protected void btn_upload_Click(object sender, EventArgs e)
        {
            string s = "";
            if (fileup.HasFile)
            {
                string filename = fileup.FileName;  //获取文件路径
                int size = fileup.PostedFile.ContentLength;   //获取文件的大小
                string name = Path.GetFileNameWithoutExtension(filename); //获取文件名称
                string extension = Path.GetExtension(filename);  //获取文件扩展名
                // The timestamp has one-second resolution, so the same file name uploaded twice
                // within a second maps to the same path and is refused as existing.
                string ptime = DateTime.Now.ToString("yyyyMMddhhmmss");   //获取当前时间
                string newname = name + ptime + extension;  //合并成新的文件名及扩展名
                string allPath = Server.MapPath("../../upfile/") + newname; //存放于哪个物理路径，以绝对路径保存
                // The lowercased extension is looked up as ",.ext," within ServerFileTypes, so an
                // entry counts only when commas bound it; a match blocks the upload.
                if (ServerFileTypes.Contains("," + extension.Trim().ToLower() + ","))
                {
                    ShowMessage("不允许上传该类型的文件!");
                }
                else if (File.Exists(allPath))
                {
                    ShowMessage("此文件已存在!");
                }
                else
                {
                    fileup.PostedFile.SaveAs(allPath); //保存文件，另存为。
                    if (isnew)
                        s = "insert into t_file(file_name,phy_file_name,file_size,up_id) values('" + sqlstr(filename) + "','" + sqlstr(newname) + "'," +
                        size + ",'" + up_id + "')";
                    else
                        s = "insert into t_file(apply_id,file_name,phy_file_name,file_size) values(" + id + ",'" + sqlstr(filename) + "','" + sqlstr(newname) + "'," +
                     size + ")";
                    con.executesql(s);
                    ShowMessage("上传成功!");
                    if (isnew) databind1();else databind();
                }
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void fgv_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // Removes the disk file first and then the t_file row, inside one try. When the file
            // is not on disk, the row is left as it is.
            if (fgv.DataKeys[e.RowIndex].Value == null)
            {
                return;
            }
            string file_id = fgv.DataKeys[e.RowIndex].Value.ToString();
            string sql = "delete from t_file where id=" + file_id;
            // The physical file name is read from cell 1, the column that fgv_RowDataBound hides
            // from view.
            string phyname = fgv.Rows[e.RowIndex].Cells[1].Text.ToString();
            string a_file = Server.MapPath("../../upfile/") + phyname;
            if (File.Exists(a_file))
            {
                try
                {
                    File.Delete(a_file);
                    con.executesql(sql);
                    ShowMessage("文件删除成功!");
                    if (isnew) databind1();else databind();
                }
                catch
                {
                    ShowMessage("文件删除失败!");
                }
            }
            else
            {
                ShowMessage("文件不存在!");
            }

        }
        /// <summary>
        /// Hides the physical-name cell and adds a confirm prompt to the delete button. In states
        /// "2" and "3", the delete column is hidden unless the roles include "system".
        /// </summary>
        protected void fgv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                e.Row.Cells[1].Visible = false;
                (e.Row.Cells[0].Controls[0] as ImageButton).Attributes.Add("onclick", "if(!confirm('确认要删除该附件吗？')) { return false;} ");
                if (ddl_approve_state.SelectedValue == "2" || ddl_approve_state.SelectedValue == "3")
                {
                    if (!rolelist.Contains("system"))
                    {
                        e.Row.Cells[0].Visible = false;
                    }
                }
            }
        }
        /// <summary>
        /// Formats a byte count with thousands separators, e.g. 1234567 gives "(1,234,567字节)". A
        /// size of 0 gives "(字节)", because the "#" pattern prints no digit for zero.
        /// </summary>
        public string getstr(object s)
        {
            String str = "";
            str = "(" + String.Format("{0:#,###}", s) + "字节)";
            return str;
        }
        /// <summary>
        /// Builds the download link by passing the stored physical name, under upfile, to
        /// xmfjxz.aspx.
        /// </summary>
        public string getpath(object s)
        {
            String str = "";

            str = "../xmfjxz.aspx?file=../upfile/" + Convert.ToString(s);
            return str;
        }
        /// <summary>
        /// Lists files still keyed by up_id, i.e. those uploaded before the application was first
        /// saved.
        /// </summary>
        private void databind1()
        {
            string up_id1 = up_id.Substring(0, up_id.Length - 1);
            string sql = "select * from t_file where up_id ='"+up_id + "'";
            DataTable dt = con.getdatatable(sql, "a");
            fgv.DataSource = dt;
            fgv.DataKeyNames = new string[] { "id" };
            fgv.DataBind();
        }
        /// <summary>
        /// Lists files attached to the saved application through apply_id.
        /// </summary>
        private void databind()
        {
            string sql = "select * from t_file where apply_id=" + id;
            DataTable dt = con.getdatatable(sql, "a");
            fgv.DataSource = dt;
            fgv.DataKeyNames = new string[] { "id" };
            fgv.DataBind();
        }
        protected void ddl_flow_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The approver row is shown only for flow "1", which needs a hand-picked next
            // approver.
            if (ddl_flow.SelectedValue == "0")  tr_approve.Visible = false; else  tr_approve.Visible = true; 
        }
    }
}
