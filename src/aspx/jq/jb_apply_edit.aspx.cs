/*
 * Creates, shows and moves through approval one application row in t_holiday_apply, with its
 * attachments and its approval history. On the first request the page either prepares a blank
 * application for the current user or loads an existing one by the query-string id. It then shows
 * or locks buttons and fields according to the approval state and the user's roles. Save inserts
 * or updates the row after an overlap check for the same person. Submit and Reject change the
 * state and add a t_holiday_approve row in one SQL batch, using either the role-based flow
 * (flow_type 0) or the named-approver flow (flow_type 1). id and up_id are kept in ViewState so
 * that every postback handler works on the same record.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace selraria.aspx.jq
{
    /// <summary>
    /// Code-behind for the edit page; relies on pagebase for per, rolelist, rolelist_id, isnew,
    /// cur_approve_role, cur_id, ShowMessage and the flow helpers it calls.
    /// </summary>
    public class jb_apply_edit : pagebase
    {
        protected HtmlForm form1;
        protected Button btn_save;
        protected Button btn_submit;
        protected Button btn_back;
        protected Button btn_close;
        protected Label Label1;
        protected DropDownList ddl_approve_state;
        protected Label Label11;
        protected HtmlInputText txt_apply_date;
        protected RequiredFieldValidator RequiredFieldValidator6;
        protected Label Label4;
        protected DropDownList ddl_flow;
        protected Label Label14;
        protected HtmlInputHidden hd_perid;
        protected Label Label2;
        protected TextBox tb_per_name;
        protected Button btnSelect;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Label Label6;
        protected DropDownList ddl_hd;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected HtmlTableRow tr_date;
        protected Label lb_stime;
        protected HtmlInputText txt_stime;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected Label lb_etime;
        protected HtmlInputText txt_etime;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected HtmlTableRow tr_qj;
        protected Label Label3;
        protected HtmlInputText tb_apply_days;
        protected Label lb_days;
        protected HtmlInputText tb_approve_days;
        protected Label Label5;
        protected TextBox tb_reason;
        protected HtmlInputHidden hd_creater;
        protected Label Label9;
        protected TextBox tb_creater;
        protected Label Label10;
        protected TextBox tb_create_date;
        protected Label Label8;
        protected FileUpload fileup;
        protected Button btn_upload;
        protected GridView fgv;
        protected HtmlTableRow tr_note;
        protected Label Label12;
        protected TextBox tb_note;
        protected HtmlTableRow tr_approve;
        protected HtmlInputHidden hd_next_approve_id;
        protected Label Label7;
        protected TextBox tb_next_approve_man;
        protected Button Button1;
        protected Button Button3;
        protected Label Label13;
        protected HtmlTable mytable;
        protected HtmlGenericControl Div1;
        protected GridView gdv;

        /// <summary>
        /// One helper instance per request; every method that opens a reader on it closes
        /// con.sqlcon afterwards before another query is run.
        /// </summary>
        csqlcon con = new csqlcon();

        /// <summary>
        /// Key of the t_holiday_apply row being edited; an empty string until the first save, when
        /// it is set from scope_identity; kept in ViewState so the postback handlers can see it.
        /// </summary>
        public string id
        {
            get
            {
                object obj = ViewState["id"];
                return ((obj == null) ? "" : (string)obj);
            }
            set
            {
                ViewState["id"] = value;
            }
           
        }

        public string url = "";

        /// <summary>
        /// Attachment batch key for a record that has no id yet; files uploaded before the first
        /// save are stored with this value, and btn_save_Click moves them to the new id.
        /// </summary>
        public string up_id
        {
            get
            {
                object obj = ViewState["up_id"];
                return ((obj == null) ? "" : (string)obj);
            }
            set
            {
                ViewState["up_id"] = value;
            }

        }

        /// <summary>
        /// sql is reused by several methods for their statements; sql1 holds the transaction batch
        /// built by submit and reject.
        /// </summary>
        private string sql = "";
        private string sql1 = "";

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal in the
        /// concatenated statements, e.g. O'Neil becomes O''Neil; null is returned unchanged.
        /// </summary>
        private static string sql_str(string s)
        {
            return s == null ? s : s.Replace("'", "''");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request; postbacks get control values and id back from
            // ViewState.
            if (!IsPostBack)
            {
                // When getIfModify returns 0 all three action buttons start disabled; the display
                // branch below enables submit and back again for existing records, but save stays
                // disabled.
                if (getIfModify() == 0)
                {
                    btn_save.Enabled = false;
                    btn_submit.Enabled = false;
                    btn_back.Enabled = false;
                    
                }
                
                // Both dropdowns are bound before any SelectedValue is set, because ListControl
                // throws when a value is set that is not among the bound items.
                bind_hd();
                bind_approve_sate();
                rolelist = per.Rolelst;
                rolelist_id = per.Rolelst_id;
                string tmp_id =Page.Request.QueryString["id"];
                long tmp_num;
                // No id in the query string means a new application for the logged-in user.
                if (tmp_id == "" || tmp_id == null)
                {
                    //申请
                    up_id = System.DateTime.Now.ToString("yyyyMMddhhmmss");
                    id = "";
                    isnew = true;
                    // State "1" is the draft state that new records start in and that the later
                    // switch treats as editable by the applicant.
                    ddl_approve_state.SelectedValue = "1";
                    txt_apply_date.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    tb_creater.Text = per.Username;
                    hd_creater.Value = per.Userid;
                    tb_create_date.Text = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    tb_per_name.Text = per.Username;
                    hd_perid.Value = per.Userid;
                    // Seconds are set to zero, so a current time of 14:37:52 gives 14:37:00 for
                    // both start and end.
                    txt_stime.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                    txt_etime.Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:00"); ;
                    tb_apply_days.Value = "0";
                    tb_approve_days.Value = "0";
                    // Submit, back, the note row and the approver row stay hidden until the first
                    // save; btn_save_Click makes submit visible after a successful insert.
                    btn_back.Visible = false;
                    btn_submit.Visible = false;
                    tr_note.Visible = false;
                    tr_approve.Visible = false;
                    
                }
                else
                {
                    //显示
                    isnew = false;
                    btn_submit.Enabled = true;
                    btn_back.Enabled = true;
                    // A non-numeric id is replaced by "0", so the concatenated queries that use it
                    // stay numeric; with "0" no row is read and the controls keep their bound
                    // defaults.
                    id = long.TryParse(tmp_id, out tmp_num) ? tmp_id : "0";
                    show(id);
                    showFlow(id);
                }                
            }
        }

        /// <summary>
        /// Fills the state dropdown from the baseinfo rows of type '审批状态' (approval state), showing
        /// info_name and storing info_code; the codes "1" to "4" used throughout the page must be
        /// among these values.
        /// </summary>
        private void bind_approve_sate()
        {
            string sql = "select * from t_system_baseinfo where info_type='审批状态' order by sort_id ";
            DataTable tb = con.getdatatable(sql, "a"); ;
            ddl_approve_state.DataSource = tb;
            ddl_approve_state.DataTextField = "info_name";
            ddl_approve_state.DataValueField = "info_code";
            ddl_approve_state.DataBind();
        }

        /// <summary>
        /// Offers only the t_holiday_set rows named '加班' (overtime); the chosen row's id is what
        /// save and submit use as hd_id.
        /// </summary>
        private void bind_hd()
        {
            string sql = "select * from t_holiday_set where hd_name='加班' order by sort_id ";
            DataTable tb = con.getdatatable(sql, "a"); ;
            ddl_hd.DataSource = tb;
            ddl_hd.DataTextField = "hd_name";
            ddl_hd.DataValueField = "id";
            ddl_hd.DataBind();
        }


        /// <summary>
        /// Copies one application row into the controls, stores the flow fields in page state,
        /// binds the attachment list, and then decides which actions are visible and which fields
        /// are locked.
        /// </summary>
        private void show(string id)
        {
            string flow_type = "";
            // The names of the applicant, creator and next approver come from correlated
            // subqueries on t_system_person, so a missing person gives a NULL name rather than
            // dropping the row.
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
                // A DBNull value turns into "" through ToString, so the empty check stops the
                // DateTime cast on NULL columns.
                txt_apply_date.Value = (dr["apply_date"].ToString() == null || dr["apply_date"].ToString() == "") ? "" : ((DateTime)dr["apply_date"]).ToString("yyyy-MM-dd HH:mm:ss");
                ddl_hd.SelectedValue = dr["hd_id"].ToString();
                // Start and end are shown to the minute with ":00" seconds, the same format that
                // new records use.
                txt_stime.Value = (dr["s_date"].ToString() == null || dr["s_date"].ToString() == "") ? "" : ((DateTime)dr["s_date"]).ToString("yyyy-MM-dd HH:mm:00");
                txt_etime.Value = (dr["e_date"].ToString() == null || dr["e_date"].ToString() == "") ? "" : ((DateTime)dr["e_date"]).ToString("yyyy-MM-dd HH:mm:00");
                tb_apply_days.Value = dr["apply_days"].ToString();
                tb_approve_days.Value = dr["approve_days"].ToString();
                tb_reason.Text = dr["reason"].ToString();
                tb_creater.Text = dr["creatername"].ToString();
                hd_creater.Value=dr["creater"].ToString();
                tb_create_date.Text = dr["create_date"].ToString();

                flow_type = dr["flow_type"].ToString();
                // Role-based flow: the current role and step id are kept for btn_submit_Click and
                // btn_back_Click; the named-approver row is hidden because that flow does not use
                // it.
                if (flow_type == "0")
                {
                    cur_approve_role = dr["cur_approve_role"].ToString();
                    cur_id = dr["cur_id"].ToString();
                    tr_approve.Visible = false;
                    ddl_flow.SelectedValue = "0";
                }
                else
                {
                    // Named-approver flow: the stored next approver is shown and kept in the
                    // hidden field that submit reads.
                    tb_next_approve_man.Text = dr["next_approve_manname"].ToString();
                    hd_next_approve_id.Value = dr["next_approve_man"].ToString();
                    tr_approve.Visible = true;
                    ddl_flow.SelectedValue = "1";
                }
                // After the first save the flow type is locked; only the rejected state below
                // turns it back on for the owner.
                ddl_flow.Enabled = false;
                
            }
            // Reader and connection are closed first because databind runs another query on the
            // same helper.
            dr.Close();
            con.sqlcon.Close();
            databind();
            // Users with the "system" role see save, submit, reject and the note for every state,
            // and no field is locked for them here.
            if(rolelist.Contains("system"))
            {
                btn_save.Visible = true;
                btn_submit.Visible = true;
                btn_back.Visible = true;
                tr_note.Visible = true;
            }
            else
            {
                switch (ddl_approve_state.SelectedValue)
                {
                    case "1":
                        // Draft: only the applicant or the creator of the record may save and
                        // submit it.
                        btn_save.Visible = per.Userid == hd_perid.Value || per.Userid == hd_creater.Value;
                        btn_submit.Visible = btn_save.Visible;
                        btn_back.Visible = false;
                        tr_note.Visible = false;
                        break;

                    // Pending (待审): approve and reject are shown only to the current approver,
                    // either the named next approver holding the manager role in flow 1, or a user
                    // whose role ids contain the current step's role in flow 0; && binds tighter
                    // than ||, which gives this grouping.
                    case "2":
                        //待审
                        if (flow_type == "1" && hd_next_approve_id.Value == per.Userid && rolelist.Contains("manager") || flow_type == "0" && (rolelist_id.Contains(cur_approve_role)))
                        {
                                btn_save.Visible = false;
                                btn_submit.Visible = true;
                                btn_back.Visible = true;
                                tr_note.Visible = true;
                        }
                        else
                        {
                            btn_save.Visible = false;
                            btn_submit.Visible = false;
                            btn_back.Visible = false;
                            tr_note.Visible = false;
                            
                        }
                        // While a record is pending its content is read-only for everyone,
                        // approvers included; only the approved days and the note stay editable.
                        ddl_flow.Enabled = false;
                        tb_per_name.Enabled = false;
                        ddl_hd.Enabled = false;
                        txt_stime.Disabled = true;
                        txt_etime.Disabled = true;
                        tb_apply_days.Disabled = true;
                        tb_reason.Enabled = false;
                        fileup.Enabled = false;
                        btn_upload.Enabled = false;
                        break;

                    case "3":
                        //通过
                        btn_save.Visible = false;
                        btn_submit.Visible = false;
                        btn_back.Visible = false;
                        tr_note.Visible = false;
                        tb_approve_days.Disabled = true;
                        ddl_flow.Enabled = false;
                        tb_per_name.Enabled = false;
                        ddl_hd.Enabled = false;
                        txt_stime.Disabled = true;
                        txt_etime.Disabled = true;
                        tb_apply_days.Disabled = true;
                        tb_reason.Enabled = false;
                        fileup.Enabled = false;
                        btn_upload.Enabled = false;
                        break;

                    // Rejected (驳回): the applicant or creator gets the whole form back, flow type
                    // included, and can save and resubmit; any other user gets no actions.
                    case "4":
                        //驳回
                        if (per.Userid == hd_perid.Value || per.Userid == hd_creater.Value)
                        {
                            btn_save.Visible = true;
                            btn_submit.Visible = true;
                            btn_back.Visible = false;
                            tr_note.Visible = false;
                            ddl_flow.Enabled = true;
                            tb_per_name.Enabled = true;
                            ddl_hd.Enabled = true;
                            txt_stime.Disabled = false;
                            txt_etime.Disabled = false;
                            tb_apply_days.Disabled = false;
                            tb_reason.Enabled = true;
                            fileup.Enabled = true;
                            btn_upload.Enabled = true;
                        }
                        else
                        {
                            btn_save.Visible = false;
                            btn_submit.Visible = false;
                            btn_back.Visible = false;
                            tr_note.Visible = false;
                        }
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Loads the approval history for this application, newest first; actions 1 and 2 are shown
        /// as '提交' (submit) and '驳回' (reject), with names looked up for the approver and the role.
        /// </summary>
        private void showFlow(string id)
        {
            sql = @"select id,(select per_name from t_system_person where per_id=approve_man) approve_man,
                    (select info_name from t_system_baseinfo where id=cur_approve_role) cur_approve_role_name,
                     case actions when 1 then '提交' when 2 then '驳回' end as actions,approve_date,note from t_holiday_approve where apply_id=" + id + " order by id desc";
            DataTable tb = con.getdatatable(sql, "a");
            gdv.DataSource = tb;
            gdv.DataKeyNames = new string[] { "id" };
            gdv.DataBind();
        }

        /// <summary>
        /// Returns the dept_id of the given person, or "" when no person row matches.
        /// </summary>
        private string get_deptid(string perid)
        {
            string re = "";
            string sql = "select dept_id from t_system_person where per_id='" + sql_str(perid) + "'";
            SqlDataReader dr = con.getdatareader(sql);
            if (dr.Read())
            {
                re = dr["dept_id"].ToString();
            }
            dr.Close();
            con.sqlcon.Close();
            return re;
        }

        /// <summary>
        /// Validates the form, checks the period does not overlap another application of the same
        /// person, then inserts a new row or updates the existing one.
        /// </summary>
        protected void btn_save_Click(object sender, EventArgs e)
        {
            // Page.IsValid reflects the RequiredFieldValidators on the name, type, start and end
            // fields.
            if (!Page.IsValid)
            {
                ShowMessage("信息不完整!");
                return;
            }

            
            string hd_id = ddl_hd.SelectedValue.ToString();
            string apply_days = tb_apply_days.Value.Trim();
            string approve_days = tb_approve_days.Value.Trim();
            double apply_d;
            double approve_d;
            try
            {
                apply_d = Convert.ToDouble(apply_days);
                approve_d = Convert.ToDouble(approve_days);
                apply_days = apply_d.ToString(CultureInfo.InvariantCulture);
                approve_days = approve_d.ToString(CultureInfo.InvariantCulture);
            }
            catch
            {
                ShowMessage("天数输入有误!");
                return;
            }
            string flow_type = "";
            string next_approve_man = "";
            // Flow "0" has no named next approver; flow "1" takes the approver picked into the
            // hidden field.
            if (ddl_flow.SelectedValue == "0") flow_type = "0";
            else
            {
                flow_type = "1";
                next_approve_man = hd_next_approve_id.Value;
            }
            string perid = hd_perid.Value;
            string approve_state = ddl_approve_state.SelectedValue;
            string apply_date = txt_apply_date.Value;

            string sdate = txt_stime.Value.ToString();
            string edate = txt_etime.Value.ToString();
            // Both ends of the period are required before the overlap query, which compares
            // against them as datetimes.
            if (sdate == "" || sdate == null || edate == "" || edate == null)
            {
                ShowMessage("请输入起止时间!");
                return;
            }            

            string reason = tb_reason.Text.ToString();
            string creater = hd_creater.Value;
            string create_date = tb_create_date.Text;
            // The department is the applicant's, not the current user's.
            string dept = get_deptid(perid);

            // Two periods overlap when the other row starts on or before the new end and its
            // effective end is on or after the new start; the effective end is e_date when
            // hd_cancel is 0 and cancel_date for any other value. E.g. an existing 09:00–12:00 and
            // a new 12:00–14:00 meet at 12:00 and count as overlapping. When editing, the record's
            // own row is excluded.
            sql = @"select * from t_holiday_apply where s_date<=convert(datetime,'" + sql_str(edate) + @"') 
                and (case hd_cancel when 0 then e_date else cancel_date end)>=convert(datetime,'" + sql_str(sdate) + @"')" + (isnew ? "" : " and id<>" + id) + " and per_id='" + sql_str(perid) + "'";
            DataTable dt = con.getdatatable(sql, "temp");
            // Any overlapping row stops the save, for new and existing records alike.
            if (isnew)
            {
                if (dt.Rows.Count > 0)
                {
                    ShowMessage("起止日期有误，该时间段内已请其它假!");
                    return;
                }
            }
            else
            {
                if (dt.Rows.Count > 0)
                {
                    ShowMessage("起止日期有误，该时间段内已请其它假!");
                    return;
                }
            }
            if (isnew)
            {
                // all_approve_man starts with the applicant's id; approve_state comes from the
                // dropdown, which is "1" on a new form.
                sql = @"insert into t_holiday_apply(flow_type,per_id,hd_id,apply_date,s_date,e_date,apply_days,approve_days,reason,creater,
                        create_date,dept_id,approve_state,next_approve_man,all_approve_man) values('" + flow_type + "','" + sql_str(perid) + "'," + hd_id + @",convert(datetime,'" + sql_str(apply_date) + @"'),
                        convert(datetime,'" + sql_str(sdate) + @"'),convert(datetime,'" + sql_str(edate) + "')," + apply_days + "," + approve_days + ",'" + sql_str(reason) + "','" + sql_str(creater) + "',convert(datetime,'" + sql_str(create_date) + "')," + dept + ",'" + sql_str(approve_state) + "','" + sql_str(next_approve_man) + "','" + sql_str(perid) + "') ";
                try
                {
                    // scope_identity runs in the same batch as the insert, so it returns the id
                    // created by this insert and not one from another session.
                    SqlDataReader dr = con.getdatareader(sql + " select scope_identity() id");
                    if (dr.Read())
                    {
                        id = dr["id"].ToString();
                    }
                    dr.Close();
                    con.sqlcon.Close();
                    // Must run after id has been set: moves the attachments uploaded under this
                    // form's up_id onto the new application.
                    sql = " update t_file set apply_id=" + id + " where up_id ='" + up_id + "'";
                    con.executesql(sql);
                    // Later saves from this page take the update path, and submit becomes
                    // available.
                    isnew = false;
                    btn_submit.Visible = true;
                    ShowMessage("保存成功!");
                }
                catch
                {
                    ShowMessage("保存失败!");
                }
            }
            else
            {
                // The update leaves apply_date, creater, create_date and approve_state unchanged,
                // so saving a rejected record does not alter its state.
                sql = @" update t_holiday_apply set flow_type='" + flow_type + @"',per_id='" + sql_str(perid) + "',dept_id=" + dept + ",hd_id=" + hd_id + ",s_date='" + sql_str(sdate) + "',e_date='" + sql_str(edate) + "',apply_days=" + apply_days + ",approve_days=" + approve_days + ",reason='" + sql_str(reason) + @"',next_approve_man='" + sql_str(next_approve_man) + @"' 
                        where id=" + id;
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
        /// Works out the next state and approver for the current flow, then in one transaction
        /// updates the application and appends a submit row (actions 1) to the history.
        /// </summary>
        protected void btn_submit_Click(object sender, EventArgs e)
        {
            string runing_approve_role = "";
            string next_state = "";
            string next_id = "";
            string approve_state = ddl_approve_state.SelectedValue;
            string perid = hd_perid.Value;
            string hd_id=ddl_hd.SelectedValue.ToString ();
            
            string userid = per.Userid;
            string end_date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Approved days are parsed and written back with the invariant culture, as in
            // btn_save_Click.
            string approve_days = tb_approve_days.Value.Trim();
            double approve_d;
            try
            {
                approve_d = Convert.ToDouble(approve_days);
                approve_days = approve_d.ToString(CultureInfo.InvariantCulture);
            }
            catch
            {
                ShowMessage("批准天数输入错误!");
                return;
            }
            
            string note = tb_note.Text;

            // When an approver acts (any state but draft), an empty note becomes '同意。' (agree).
            if (approve_state != "1")
            {
                if (note == "")
                {
                    note = "同意。";
                }
            }
            // get_flow receives the leave type id; its result is used only when a draft starts the
            // role-based flow.
            string flow_id = get_flow(hd_id);
            string cur_approve_role = "";
            string next_approve_man = "";
           
                if (ddl_flow.SelectedValue == "0")
                {
                    
                    // A rejected record is resubmitted as if it were a draft, so it starts the
                    // role-based flow again from the applicant's role.
                    if (approve_state == "4") approve_state = "1";
                    if (approve_state == "1")
                    {
                        cur_approve_role = get_role(perid, "1");
                    }
                    else
                    {
                        cur_approve_role = this.cur_approve_role;
                    }
                    

                        // Draft starts the flow at flow_id; any other state continues from the
                        // stored cur_id; both fill the role, state and step id that the update
                        // below writes.
                        if (approve_state == "1") flow1(flow_id, approve_days, cur_approve_role, out runing_approve_role, out next_state, out next_id);
                        else flow2(approve_days, cur_id, out runing_approve_role, out next_state, out next_id);



                    // An empty next state means no following step was found, and nothing is
                    // written.
                    if (next_state == "")
                    {
                        ShowMessage("下一步流程没定义!");
                        return;
                    }
                }
                else
                {
                    // Named-approver flow: the next approver comes from the hidden field, and the
                    // current user may not choose themselves.
                    next_approve_man = hd_next_approve_id.Value;
                    if (next_approve_man == per.Userid)
                    {
                        ShowMessage("请选择其他审批人或结束审批!");
                        return;
                    }
                    if ((approve_state == "1"))
                    {
                        cur_approve_role = get_role(perid, "1");
                    }
                    else
                    {
                        cur_approve_role = get_role(userid, "2");
                    }
                    // A pending record with no next approver becomes approved ("3"); with one it
                    // stays pending and is handed on. E.g. a manager who leaves the approver empty
                    // closes the approval.
                    if (approve_state == "2")
                    {
                        if (next_approve_man == "")
                        {
                            approve_state = "3";
                        }
                        else
                        {
                            if (next_approve_man == userid)
                            {
                                ShowMessage("请选择上一级审批人!");
                                return;
                            }
                            approve_state = "2";
                        }
                    }
                    // A draft or rejected record becomes pending ("2"); without a next approver
                    // the handler returns with no message and writes nothing.
                    if (approve_state == "1" || approve_state == "4")
                    {
                        approve_state = "2";
                        if (next_approve_man == "")
                        {
                            return;
                        }
                        if (next_approve_man == userid)
                        {
                            ShowMessage("请选择上一级审批人!");
                            return;
                        }
                    }
                }
                // In the role-based flow a draft keeps state "1" here, so the applicant is
                // recorded as the acting person; in the named flow a draft has already been turned
                // into "2", so the current user is recorded.
                string cur_approve_man = "";
                if (approve_state == "1")
                {
                    cur_approve_man = perid;
                }
                else
                {
                    cur_approve_man = userid;
                }
               
             //用事务
             if (ddl_flow.SelectedValue == "0")
            {
                // all_approve_man grows as a comma-separated list, e.g. "u1" becomes "u1,u7"; the
                // history row stores the role that acted, not the next one.
                sql1 = @" begin tran update t_holiday_apply set cur_approve_role='" + runing_approve_role + @"',approve_state='" + next_state + @"',cur_id='" + next_id + @"',
                        all_approve_man=isnull(all_approve_man,'')+','+'" + sql_str(cur_approve_man) + @"',cur_approve_man='" + sql_str(cur_approve_man) + @"',approve_days=" + approve_days + @", approve_end_date='" + end_date + @"'
                        where id=" + id + @" insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role) 
                        values(" + id + @",'" + sql_str(cur_approve_man) + @"','" + end_date + @"','" + sql_str(note) + @"',1,'" + cur_approve_role + @"') 
                        if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            else
            {
                // The named flow stores the computed state and the next approver instead of a role
                // and step id.
                sql1 = @" begin tran update t_holiday_apply set next_approve_man='" + sql_str(next_approve_man) + @"',approve_state='" + sql_str(approve_state) + @"',
                        cur_approve_man='" + sql_str(cur_approve_man) + @"',
                        all_approve_man=isnull(all_approve_man,'')+','+'" + sql_str(cur_approve_man) + @"',approve_days=" + approve_days + @", approve_end_date='" + end_date + @"'
                        where id=" + id + @" insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role) 
                        values(" + id + @",'" + sql_str(cur_approve_man) + @"','" + end_date + @"','" + sql_str(note) + @"',1,'" + cur_approve_role + @"') 
                        if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
                try
                {
                    // If the batch throws, the form is left as it was and not reloaded.
                    con.executesql(sql1);
                    ShowMessage("提交成功!");
                }
                catch
                {
                    ShowMessage("提交失败!");
                    return;
                }
            // Reloading recomputes the visible buttons for the new state; submit then stays
            // disabled for the rest of this view.
            show(id);
            showFlow(id);
            btn_submit.Enabled = false; 
        }

        /// <summary>
        /// Rejects the application: state "4", an empty note becomes '不同意。' (disagree), and a
        /// history row with actions 2 is added in the same transaction.
        /// </summary>
        protected void btn_back_Click(object sender, EventArgs e)
        {
            string note = tb_note.Text;
            if (note == "")
            {
                note = "不同意。";
            }
            string perid = hd_perid.Value;
            string userid = per.Userid;
            string end_date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            
            string approve_state = "4";
            string cur_approve_role = "";
            // Role-based flow: the current role is cleared on the record but kept in the history
            // row for this rejection.
            if (ddl_flow.SelectedValue == "0")
            {
                cur_approve_role = this.cur_approve_role;
                sql1 = @" begin tran update t_holiday_apply set cur_approve_role='',cur_approve_man='" + userid + @"',
                        all_approve_man=isnull(all_approve_man,'')+','+'" + userid + @"',approve_state='" + approve_state + @"',approve_end_date='" + end_date + @"'
                        where id=" + id + @" insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role) 
                        values(" + id + @",'" + userid + @"','" + end_date + @"','" + sql_str(note) + @"',2,'" + cur_approve_role + @"') 
                        if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            else
            {
                // Named flow: the application goes back to the applicant as next approver, and the
                // history role comes from get_role for the applicant.
                cur_approve_role = get_role(perid, "2");
                sql1 = @" begin tran update t_holiday_apply set next_approve_man='" + sql_str(perid) + @"',cur_approve_man='" + userid + @"',
                        all_approve_man=isnull(all_approve_man,'')+','+'" + userid + @"',approve_state='" + approve_state + @"',approve_end_date='" + end_date + @"'
                        where id=" + id + @" insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role) 
                        values(" + id + @",'" + userid + @"','" + end_date + @"','" + sql_str(note) + @"',2,'" + cur_approve_role + @"') 
                        if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            try
                { 
                    con.executesql(sql1);
                    ShowMessage("驳回成功!");
                }
            
            catch
            {
                ShowMessage("驳回失败!");
                return;
            }
            // Reloading shows the rejected state; both actions are then disabled for this view.
            show(id);
            showFlow(id);
            btn_back.Enabled = false;
            btn_submit.Enabled = false;
        }

        /// <summary>
        /// Numbers rows across pages: page index 1, page size 10, row index 2 gives 1*10+2+1 = 13
        /// in the first cell.
        /// </summary>
        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int i = gdv.PageIndex;//当前页码
                int c = gdv.PageSize;//页面大小
                e.Row.Cells[0].Text = (i * c + e.Row.RowIndex + 1).ToString();
            }
        }
        /// <summary>
        /// The history grid is rebound from the database on each page change because its data is
        /// not kept between requests.
        /// </summary>
        protected void gdv_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.gdv.PageIndex = e.NewPageIndex;
            showFlow(id);
        }

        /// <summary>
        /// Saves the file under upfile as name + timestamp + extension, e.g. plan.docx is stored as
        /// "plan" followed by 14 digits and ".docx", and records it in t_file.
        /// </summary>
        protected void btn_upload_Click(object sender, EventArgs e)
        {
            string sql = "";
            if (fileup.HasFile)
            {

                string filename = fileup.FileName;
                int fileSize = fileup.PostedFile.ContentLength;
                string name = System.IO.Path.GetFileNameWithoutExtension(filename);
                string ext = System.IO.Path.GetExtension(filename);
                string newtime = System.DateTime.Now.ToString("yyyyMMddhhmmss");
                string phyfilename = name + newtime + ext;
                string savepath = Server.MapPath("../../upfile/") + phyfilename;

                // The extension is trimmed, lowercased and wrapped in commas, so ".EXE" is looked
                // up as ",.exe,"; ServerFileTypes must therefore be a comma-delimited list with
                // commas at both ends, and a match blocks the upload.
                if (ServerFileTypes.Contains("," + ext.Trim().ToLower() + ","))
                {
                    ShowMessage("不允许上传该类型的文件!");
                }
                else if (System.IO.File.Exists(savepath))
                {
                    // The same name uploaded twice within one second gives the same stored name
                    // and is refused.
                    ShowMessage("此文件已存在!");
                }
                else
                {
                    fileup.PostedFile.SaveAs(savepath);
                    // A record not yet saved has no id, so the file is keyed by up_id until
                    // btn_save_Click links it.
                    if (isnew)
                    {
                        sql = "insert into t_file(file_name,phy_file_name,file_size,up_id) values('" + sql_str(filename) + "','" + sql_str(phyfilename) + "'," + fileSize + @",'" + up_id + @"')";
                    }
                    else
                    {
                        sql = "insert into t_file(apply_id,file_name,phy_file_name,file_size) values(" + id + ",'" + sql_str(filename) + "','" + sql_str(phyfilename) + "'," + fileSize + ")";
                    }
                    con.executesql(sql);
                    
                    ShowMessage("上传成功!");
                    // The list is rebound by the same key the file was stored under.
                    if (isnew)
                        databind1();
                    else
                        databind();
                }
            }
        }

        /// <summary>
        /// Deletes an attachment; the local id here is the t_file key, not the page's id property.
        /// </summary>
        protected void fgv_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            if (fgv.DataKeys[e.RowIndex].Value == null)
            {
                return;
            }
            string id = fgv.DataKeys[e.RowIndex].Value.ToString();
            string sql = "delete from t_file where id=" + id;
            // Cell 1 holds the stored file name; it is hidden in fgv_RowDataBound but its Text is
            // still there.
            string phyname = fgv.Rows[e.RowIndex].Cells[1].Text.ToString();
            string path = Server.MapPath("../../upfile/") + phyname;
            // The t_file row is deleted only when the disk file exists and was removed first; if
            // the file is missing the row is kept.
            if (System.IO.File.Exists(path))
            {
                try
                {
                    System.IO.File.Delete(path);
                    con.executesql(sql);

                    ShowMessage("文件删除成功!");
                    if (isnew) databind1(); else databind();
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
        /// Hides the stored-name column and adds a confirm prompt to the delete button, which must
        /// be an ImageButton as the first control of cell 0 or the cast throws.
        /// </summary>
        protected void fgv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                e.Row.Cells[1].Visible = false;
                ((ImageButton)e.Row.Cells[0].Controls[0]).Attributes.Add("onclick", "if(!confirm('确认要删除该附件吗？')) { return false;} ");
                // While pending or approved, only "system" users keep the delete button.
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
        /// Formats a byte count with thousands separators, e.g. 12345 gives "(12,345字节)" (bytes);
        /// with the "#,###" format a value of 0 prints no digits.
        /// </summary>
        public string getstr(object b)
        {
            string returnstr = "";
            returnstr = "(" + String.Format("{0:#,###}", b) + "字节)";
            return returnstr;
        }
        /// <summary>
        /// Builds the download link through xmfjxz.aspx, with the stored name appended as it is.
        /// </summary>
        public string getpath(object b)
        {
            string returnstr = "";
            returnstr = "../xmfjxz.aspx?file=../upfile/" + Convert.ToString(b);
            return returnstr;
        }

        /// <summary>
        /// Lists the attachments of a record that has no id yet, by up_id.
        /// </summary>
        private void databind1()
        {
            string sql = "";
            sql = "select * from t_file where up_id ='" + up_id + "'";
            DataTable tb = con.getdatatable(sql, "a");
            fgv.DataSource = tb;
            fgv.DataKeyNames = new string[] { "id" };
            fgv.DataBind();
        }

        /// <summary>
        /// Lists the attachments of a saved record, by apply_id.
        /// </summary>
        private void databind()
        {
            string sql = "";
            sql = "select * from t_file where apply_id=" + id;
            DataTable tb = con.getdatatable(sql, "a");
            fgv.DataSource = tb;
            fgv.DataKeyNames = new string[] { "id" };
            fgv.DataBind();
        }

       

        /// <summary>
        /// Shows the next-approver row only for the named-approver flow ("1").
        /// </summary>
        protected void ddl_flow_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddl_flow.SelectedValue == "0")
                tr_approve.Visible = false;
            else
                tr_approve.Visible = true;
        }
        
    }
}
