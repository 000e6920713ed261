/*
 * Edits one shift-change application, with its attachments and its approval steps. On the first
 * request, Page_Load fills the drop-downs. It then either prepares a blank application keyed by a
 * fresh up_id, or loads a saved one through show and showFlow. show decides which buttons and
 * fields are available from the approval state, the flow type, the user's roles and whether the
 * user is the applicant or creator. btn_save checks the dates against the person's other
 * applications and then inserts or updates the row. btn_submit and btn_back move the approval
 * state forward or to rejected, and write a history row in the same batch. The id and up_id values
 * live in ViewState so that each postback handler works on the same application.
 */
using System;
using System.Data;
using System.IO;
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
    /// Page class for the application form; the isnew, rolelist, per and cur_approve_role members
    /// it uses come from pagebase.
    /// </summary>
    public class tb_apply_edit : pagebase
    {
        /// <summary>
        /// Server controls bound to the markup by id; the hidden inputs below carry the person ids
        /// that the visible text boxes only show by name.
        /// </summary>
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
        /// <summary>
        /// Holds the applicant's person id, which is the value saved as per_id and compared with
        /// the current user to grant editing.
        /// </summary>
        protected HtmlInputHidden hd_perid;
        protected Label Label2;
        protected TextBox tb_per_name;
        protected Button btnSelect;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Label Label16;
        protected DropDownList ddl_hd;
        protected HtmlTableRow tr1;
        protected Label Label3;
        protected HtmlInputText txt_stime;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected Label Label15;
        protected HtmlInputText txt_etime;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected HtmlTableRow tr_date;
        protected Label Label6;
        protected DropDownList ddl_old_class;
        protected Label lb_etime;
        protected DropDownList ddl_new_class;
        protected Label Label5;
        protected TextBox tb_reason;
        /// <summary>
        /// Creator's person id; like hd_perid it is compared with per.Userid to decide who may save
        /// or resubmit.
        /// </summary>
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
        /// <summary>
        /// Person id of the named next approver, used only when the flow type is "1".
        /// </summary>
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
        /// One connection helper serves every query on the page; each use of getdatareader here is
        /// followed by closing the reader and con.sqlcon.
        /// </summary>
        csqlcon con = new csqlcon();
        public string url = "";
        /// <summary>
        /// Shared buffer overwritten by show, showFlow, save, upload and the list binders; sql1
        /// holds the transaction batch built by submit and reject.
        /// </summary>
        string sql = "";
        string sql1 = "";

        /// <summary>
        /// Key of the application being edited, kept in ViewState across postbacks. It is empty
        /// until a saved row is loaded or btn_save inserts one, and it is joined unquoted into SQL
        /// text.
        /// </summary>
        public string id
        {
            get
            {
                object obj = this.ViewState["id"];
                if (obj == null)
                    return ("");
                else
                    return ((string)obj);
            }
            set
            {
                this.ViewState["id"] = value;
            }
        }
        /// <summary>
        /// Temporary key set when a new application is opened. Files uploaded before the first save
        /// are stored under it, and btn_save then moves them to the new application id.
        /// </summary>
        public string up_id
        {
            get
            {
                object obj = this.ViewState["up_id"];
                if (obj == null)
                    return ("");
                else
                    return ((string)obj);
            }
            set
            {
                this.ViewState["up_id"] = value;
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string sqlstr(string value)
        {
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 校验SQL中不加引号的数值
        /// </summary>
        private static string sqlnum(string value)
        {
            long n;
            if (!long.TryParse(value, out n))
                throw new FormatException();
            return n.ToString();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // When getIfModify returns 0, the three action buttons are disabled for this view,
                // whatever show later makes visible.
                if (getIfModify() == 0)
                {
                    btn_save.Enabled = false;
                    btn_submit.Enabled = false;
                    btn_back.Enabled = false;
                }
                // The lists are bound before show runs so that its SelectedValue assignments find
                // their items.
                bind_hd();
                bind_class();
                bind_approve_sate();
                //得到角色列表
                rolelist = per.Rolelst;
                // The role lists are set before show, which tests them to decide the buttons.
                rolelist_id = per.Rolelst_id;

                string _id = this.Page.Request.QueryString["id"];
                //如果是新增
                if (_id == "" || _id == null)
                {
                    // New application: seed the upload key and default the form to the current
                    // user as both applicant and creator.
                    up_id = DateTime.Now.ToString("yyyyMMddhhmmss");
                    id = "";
                    isnew = true;
                    // State "1" is the waiting-for-submission state in the approval-state list.
                    ddl_approve_state.SelectedValue = "1";
                    txt_apply_date.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    tb_creater.Text = per.Username;
                    hd_creater.Value = per.Userid;
                    tb_create_date.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    tb_per_name.Text = per.Username;
                    hd_perid.Value = per.Userid;
                    txt_stime.Value = DateTime.Now.ToString("yyyy-MM-dd");
                    txt_etime.Value = DateTime.Now.ToString("yyyy-MM-dd");

                    // Submit and reject stay hidden until the first save; btn_save shows
                    // btn_submit after the insert succeeds.
                    btn_back.Visible = false;
                    btn_submit.Visible = false;
                    tr_note.Visible = false;
                    tr_approve.Visible = false;
                }
                else//如果非新增
                {
                    long _n;
                    // A non-numeric id stops loading, so id stays empty and the form shows only
                    // its bound lists.
                    if (!long.TryParse(_id, out _n))
                        return;
                    isnew = false;
                    btn_submit.Enabled = true;
                    btn_back.Enabled=true;
                    id = _id;
                    // show fills the form and the attachment list, and showFlow fills the approval
                    // history grid.
                    show(id);
                    showFlow(id);

                }

            }
        }

        private void bind_approve_sate()
        {
            // Approval states come from t_system_baseinfo; their info_code values "1" to "4" are
            // the states matched in show and btn_submit.
            string _sql = "select * from t_system_baseinfo where info_type='审批状态' order by sort_id ";
            DataTable dt = con.getdatatable(_sql, "a");
            ddl_approve_state.DataSource = dt;
            ddl_approve_state.DataTextField = "info_name";
            ddl_approve_state.DataValueField = "info_code";
            ddl_approve_state.DataBind();
        }
        private void bind_hd()
        {
            // Only the holiday-type rows named 调班 are offered, and the row id is what is saved as
            // hd_id.
            string _sql = "select * from t_holiday_set where hd_name='调班' order by sort_id ";
            DataTable dt = con.getdatatable(_sql, "a");
            ddl_hd.DataSource = dt;
            ddl_hd.DataTextField = "hd_name";
            ddl_hd.DataValueField = "id";
            ddl_hd.DataBind();
        }
        private void bind_class()
        {
            string _sql = "select * from t_kq_class  order by sort_id ";
            DataTable dt = con.getdatatable(_sql, "a");
            ddl_old_class.DataSource = dt;
            ddl_old_class.DataTextField = "class_name";
            ddl_old_class.DataValueField = "id";
            ddl_old_class.DataBind();
            // The placeholder has an empty value, so saving with no class chosen makes sqlnum
            // throw and reports a failure.
            ddl_old_class.Items.Insert(0, new ListItem("=选择班次=", ""));

            // The same class table feeds both the old-class and new-class lists.
            ddl_new_class.DataSource = dt;
            ddl_new_class.DataTextField = "class_name";
            ddl_new_class.DataValueField = "id";
            ddl_new_class.DataBind();
            ddl_new_class.Items.Insert(0, new ListItem("=选择班次=", ""));
        }

        private void show(string id)
        {
            string type = "";

            // The sub-selects turn the applicant, creator and next-approver ids into names in one
            // query.
            sql = @"select per_id,(select per_name from t_system_person where per_id=h.per_id) per_name ,
                  hd_id,apply_date,s_date,e_date,reason,old_class_id,new_class_id,
                  (select per_name from t_system_person where per_id=h.creater) creatername,creater,create_date,
                  (select per_name from t_system_person where per_id=h.next_approve_man) next_approve_manname,next_approve_man,
                  flow_type,cur_approve_role,approve_state,cur_id from t_holiday_apply h where id =" + id;

            SqlDataReader dr = con.getdatareader(sql);
            if (dr.Read())
            {
                ddl_approve_state.SelectedValue = dr["approve_state"].ToString();
                tb_per_name.Text = dr["per_name"].ToString();
                hd_perid.Value = dr["per_id"].ToString();
                // A NULL column gives an empty string from ToString, which leaves the field blank;
                // otherwise the value is cast to DateTime and reformatted.
                txt_apply_date.Value = dr["apply_date"].ToString() == null || dr["apply_date"].ToString() == "" ? "" : ((DateTime)dr["apply_date"]).ToString("yyyy-MM-dd HH:mm:ss");
                ddl_hd.SelectedValue = dr["hd_id"].ToString();
                txt_stime.Value = dr["s_date"].ToString() == null || dr["s_date"].ToString() == "" ? "" : ((DateTime)dr["s_date"]).ToString("yyyy-MM-dd");
                txt_etime.Value = dr["e_date"].ToString() == null || dr["e_date"].ToString() == "" ? "" : ((DateTime)dr["e_date"]).ToString("yyyy-MM-dd");
                ddl_old_class.SelectedValue = dr["old_class_id"].ToString();
                ddl_new_class.SelectedValue = dr["new_class_id"].ToString();
                tb_reason.Text = dr["reason"].ToString();
                tb_creater.Text = dr["creatername"].ToString();
                hd_creater.Value = dr["creater"].ToString();
                tb_create_date.Text = dr["create_date"].ToString();
                type = dr["flow_type"].ToString();
                // Flow type "0" is driven by roles: the current role and flow step are kept in
                // page state for btn_submit and btn_back. Type "1" shows the named next approver
                // instead.
                if (type == "0")
                {
                    cur_approve_role = dr["cur_approve_role"].ToString();
                    cur_id = dr["cur_id"].ToString();
                    tr_approve.Visible = false;
                    ddl_flow.SelectedValue = "0";
                }
                else
                {
                    tb_next_approve_man.Text = dr["next_approve_manname"].ToString();
                    hd_next_approve_id.Value = dr["next_approve_man"].ToString();
                    tr_approve.Visible = true;
                    ddl_flow.SelectedValue = "1";
                }
                // The flow type cannot be changed on a saved application unless the rejected-state
                // branch below enables it again.
                ddl_flow.Enabled = false;
            }
            dr.Close();
            con.sqlcon.Close();

            databind();

            //如果是信息员
            if (rolelist.Contains("system"))//system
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
                    //等待提交
                    case "1":
                        // In state "1", only the applicant or the creator may save or submit.
                        btn_save.Visible = per.Userid == hd_perid.Value || per.Userid == hd_creater.Value;
                        btn_submit.Visible = btn_save.Visible;
                        btn_back.Visible = false;
                        tr_note.Visible = false;
                        break;
                    //提交审批中
                    case "2":
                        // && binds tighter than ||. The test therefore passes for a type "1" flow
                        // whose named approver is the current user with the manager role, or for a
                        // type "0" flow whose current role id is among the user's role ids.
                        if (type == "1" && hd_next_approve_id.Value == per.Userid && rolelist.Contains("manager") || type == "0" && rolelist_id.Contains(cur_approve_role))//审批人可见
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
                        // While the application is under approval, nobody may change its content
                        // fields or attachments.
                        ddl_flow.Enabled = false;
                        tb_per_name.Enabled = false;
                        ddl_hd.Enabled = false;
                        txt_stime.Disabled = true;
                        txt_etime.Disabled = true;
                        tb_reason.Enabled = false;
                        fileup.Enabled = false;
                        btn_upload.Enabled = false;
                        break;
                    //审批完成
                    case "3":
                        btn_save.Visible = false;
                        btn_submit.Visible = false;
                        btn_back.Visible = false;
                        tr_note.Visible = false;
                        ddl_flow.Enabled = false;
                        tb_per_name.Enabled = false;
                        ddl_hd.Enabled = false;
                        txt_stime.Disabled = true;
                        txt_etime.Disabled = true;
                        tb_reason.Enabled = false;
                        fileup.Enabled = false;
                        btn_upload.Enabled = false;
                        break;
                    //驳回
                    case "4":
                        // After a rejection, the applicant or creator can edit everything again,
                        // including the flow type, and resubmit.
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
        private void showFlow(string id)
        {
            // History is listed newest first, and the SQL maps action codes 1 and 2 to the submit
            // and reject labels.
            sql = @"select id,(select per_name from t_system_person where per_id=approve_man) approve_man,
                    (select info_name from t_system_baseinfo where id=cur_approve_role) cur_approve_role_name,
                     case actions when 1 then '提交' when 2 then '驳回' end as actions,approve_date,note from t_holiday_approve where apply_id=" + id
                     + " order by id desc";
            DataTable dt = con.getdatatable(sql, "a");
            gdv.DataSource = dt;
            gdv.DataKeyNames = new string[] { "id" };
            gdv.DataBind();
        }
        /// <summary>
        /// Looks up the person's department and returns an empty string when the person has no row.
        /// </summary>
        private string get_deptid(string perid)
        {
            string deptid = "";
            string sql = "select dept_id from t_system_person where per_id='" + perid + "'";
            SqlDataReader dr = con.getdatareader(sql);
            if (dr.Read())
            {
                deptid = dr["dept_id"].ToString();
            }
            dr.Close(); con.sqlcon.Close();
            return deptid;
        }

        protected void btn_save_Click(object sender, EventArgs e)
        {
            // Stops on any failed validator before touching the database.
            if (!this.Page.IsValid)
            {
                ShowMessage("信息不完整!"); return;
            }
            string hd_name = ddl_hd.SelectedItem.Text;
            string hd_id = ddl_hd.SelectedValue.ToString();
            string flow_type = "";
            string next_approve_man = "";
            // A named approver is stored only for flow type "1"; type "0" saves it as empty.
            if (ddl_flow.SelectedValue == "0")
                flow_type = "0";
            else
            {
                flow_type = "1";
                next_approve_man = sqlstr(hd_next_approve_id.Value);
            }

            string perid = sqlstr(this.hd_perid.Value);
            string approve_state = sqlstr(ddl_approve_state.SelectedValue);
            string apply_date = sqlstr(txt_apply_date.Value);//申请时间，页面加载时自动显示，可编辑
            string stime = sqlstr(txt_stime.Value.ToString());
            string etime = sqlstr(txt_etime.Value.ToString());
            // Both empty and null are checked because sqlstr passes null through.
            if (stime == "" || stime == null || etime == "" || etime == null)
            {
                ShowMessage("请输入起止时间!"); return;
            }

            string _year = stime.Substring(0, 4);
            string reason = sqlstr(tb_reason.Text.ToString());
            string creater = sqlstr(hd_creater.Value);
            string create_date = sqlstr(tb_create_date.Text);
            // The department is taken from the applicant, not from the creator.
            string deptid = get_deptid(perid);
            string old_class = ddl_old_class.SelectedValue;
            string new_class = ddl_new_class.SelectedValue;


            //判断时间段是否符合已请假记录内的时间
            sql = @"select * from t_holiday_apply where s_date<=convert(datetime,'" + etime
                + "') and (case hd_cancel when 0 then e_date else cancel_date end)>=convert(datetime,'" + stime
                + "')" + (isnew ? "" : " and id<>" + id) + " and per_id='" + perid + "'";
            // Finds the person's other applications whose range meets the new one: start at or
            // before the new end, and effective end (cancel_date when hd_cancel is not 0) at or
            // after the new start. An existing day 3–5 against a new day 5–7 counts, since 3 ≤ 7
            // and 5 ≥ 5. When editing, the row itself is excluded.
            DataTable dtd = con.getdatatable(sql, "temp");
            if (isnew)
            {
                if (dtd.Rows.Count > 0)
                {
                    ShowMessage("起止日期有误，该时间段内已请其它假!"); return;
                }
            }
            else
            {
                if (dtd.Rows.Count > 0)
                {
                    ShowMessage("起止日期有误，该时间段内已请其它假!"); return;
                }
            }


            if (isnew)
            {
                try
                {
                    // all_approve_man starts with the applicant's id, and btn_submit and btn_back
                    // append to it.
                    sql = @"insert into t_holiday_apply(flow_type,per_id,hd_id,apply_date,s_date,e_date,old_class_id,new_class_id,reason,creater,create_date,dept_id,approve_state,next_approve_man,all_approve_man) values('"
                      + flow_type + "','" + perid + "'," + sqlnum(hd_id)
                      + ",convert(datetime,'" + apply_date + "'),convert(datetime,'" + stime + "'),convert(datetime,'" + etime
                      + "')," + sqlnum(old_class) + "," + sqlnum(new_class)
                      + ",'" + reason
                      + "','" + creater + "',convert(datetime,'" + create_date + "')," + deptid + ",'" + approve_state + "','" + next_approve_man + "','" + perid + "') ";
                    // scope_identity runs in the same batch as the insert, so it returns the key
                    // of the row just created.
                    SqlDataReader dr = con.getdatareader(sql + " select scope_identity() id");
                    if (dr.Read())
                    {
                        id = dr["id"].ToString();
                    }
                    dr.Close(); con.sqlcon.Close();

                    //附件关联到申请
                    sql = " update t_file set apply_id=" + id + " where up_id ='" + up_id + "'";
                    // Moves the attachments uploaded under up_id onto the new application.
                    con.executesql(sql);

                    // From here on, uploads and list binding use apply_id instead of up_id.
                    isnew = false;//保存后就不算新建状态了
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
                try
                {
                    // The update leaves apply_date, the creator fields and approve_state as they
                    // are.
                    sql = " update t_holiday_apply set flow_type='" + flow_type + "',per_id='" + perid + "',dept_id=" + deptid + ",hd_id=" + sqlnum(hd_id) + ",s_date='" + stime + "',e_date='" + etime + "',old_class_id=" + sqlnum(old_class) + ",new_class_id=" + sqlnum(new_class) + ",reason='" + reason
                       + "',next_approve_man='" + next_approve_man + "'  where id=" + id;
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
        /// Moves the application one step along its approval. For flow type "0", flow1 starts from
        /// the applicant's role or flow2 continues from cur_id, and together they give the next
        /// role, next state and flow step. For type "1", the state is set by hand from the named
        /// next approver. The chosen values are written with a history row in one transaction.
        /// </summary>
        protected void btn_submit_Click(object sender, EventArgs e)
        {
            string cur_role = "";//下一步审批角色
            string next_state = "";//流程返回的审批状态
            string cur_ap_role = "";//本次审批人角色
            string cid = "";//流程表决策中的，审批人的职位代码
            string next_man = "";//指定的下一审批人
            string appstate = ddl_approve_state.SelectedValue;
            string perid = sqlstr(this.hd_perid.Value);
            string hd_id = ddl_hd.SelectedValue.ToString();
            string hd_name = ddl_hd.SelectedItem.Text;
            string cur_man = per.Userid;
            string cur_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string actions = "0";//提交
            string note = sqlstr(tb_note.Text);

            string stime = sqlstr(txt_stime.Value);
            string etime = sqlstr(txt_etime.Value);
            string apply_date = txt_apply_date.Value;
            string _year = stime.Substring(0, 4);
            string old_class = ddl_old_class.SelectedValue;
            string new_class = ddl_new_class.SelectedValue;

            // Any state other than "1" is an approver acting, so an empty note becomes the
            // agreement text.
            if (appstate != "1")
            {
                if (note == "")
                {
                    note = "同意。";
                }
            }

            // The flow code depends on the holiday type and is used only when a type "0"
            // application starts its flow.
            string flow = get_flow(hd_id);//流程代码

            if (ddl_flow.SelectedValue == "0")
            {
                //流程
                if (appstate == "4")
                    appstate = "1";
                // On a first submission, the acting role is the applicant's; later steps reuse the
                // role stored when the record was shown.
                if (appstate == "1")//编辑中
                {
                    cur_ap_role = get_role(perid, "1");
                }
                else
                {
                    cur_ap_role = cur_approve_role;
                }
                if (appstate == "1")
                    flow1(flow, actions, cur_ap_role, out cur_role, out next_state, out cid);
                else
                    flow2(actions, cur_id, out cur_role, out next_state, out cid);
                // An empty next state means no flow step matched, so nothing is written.
                if (next_state == "")
                {
                    ShowMessage("下一步流程没定义!"); return;
                }
            }
            else//如果是指定人
            {
                next_man = sqlstr(hd_next_approve_id.Value);
                // A user cannot name themselves as the next approver.
                if (next_man == per.Userid)
                {
                    ShowMessage("请选择其他审批人或结束审批!"); return;
                }

                if (appstate == "1")//编辑中
                {
                    cur_ap_role = get_role(perid, "1");
                }
                else
                {
                    cur_ap_role = get_role(cur_man, "2");
                }

                // Under approval, leaving the next approver empty finishes the approval (state
                // "3"); naming someone keeps it in state "2".
                if (appstate == "2")//审批中
                {
                    if (next_man == "")//结束
                        appstate = "3";
                    else
                    {
                        if (next_man == cur_man)
                        {
                            ShowMessage("请选择上一级审批人!"); return;
                        }
                        appstate = "2";
                    }
                }
                // A first submission or a resubmission moves to state "2" and needs a named
                // approver; without one the handler returns without a message.
                if (appstate == "1" || appstate == "4")
                {
                    appstate = "2";
                    if (next_man == "")//未指定审批人则不提交
                        return;
                    if (next_man == cur_man)
                    {
                        ShowMessage("请选择上一级审批人!"); return;
                    }
                }
            }


            //最终审批通过时，员工班次发生变更
            if (next_state == "3" || appstate == "3")
            {
                // On final approval, the person's arranged classes between the start and end dates
                // are switched to the new class and flagged with if_move=1. This runs before the
                // approval transaction, and a failure here stops the submission.
                try
                {
                    sql = @"update t_kq_arrange_class set class_id=" + sqlnum(new_class) + ",if_move=1 where per_id='" + perid + "' and ac_date between '" + stime + "' and '" + etime + "'";
                    con.executesql(sql);
                }
                catch { ShowMessage("提交失败!"); return; }

            }


            string cur_per = "";
            // History records the applicant only when the state is still "1", which happens for
            // type "0" first submissions. Type "1" has already moved to "2", so the current user
            // is recorded.
            if (appstate == "1")
            {
                cur_per = perid;
            }
            else
            {
                cur_per = cur_man;
            }
            //----------------------流程处理过程-------------------------------
            if (ddl_flow.SelectedValue == "0")
            {

                // The update and the history insert run as one batch inside a transaction that
                // rolls back if @@ERROR is set; all_approve_man gets ",<person id>" appended.
                sql1 = @" begin tran update t_holiday_apply set cur_approve_role='" + cur_role
                + "',approve_state='" + next_state + "',cur_id='" + cid + "',all_approve_man=isnull(all_approve_man,'')+','+'" + cur_per + "',cur_approve_man='" + cur_per + "',approve_end_date='" + cur_date + "'  where id=" + id
                       + " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values("
                       + id + ",'" + cur_per + "','" + cur_date
                       + "','" + note + "',1,'" + cur_ap_role + "') "
                       + "if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            else
            {
                // Type "1" stores the state worked out above directly, because no flow table
                // supplies one.
                sql1 = @" begin tran update t_holiday_apply set next_approve_man='" + next_man
                + "',approve_state='" + sqlstr(appstate) + "',all_approve_man=isnull(all_approve_man,'')+','+'" + cur_per + "',cur_approve_man='" + cur_per + "',approve_end_date='" + cur_date + "'  where id=" + id
                       + " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values("
                       + id + ",'" + cur_per + "','" + cur_date
                       + "','" + note + "',1,'" + cur_ap_role + "') "
                       + "if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            try
            {
                con.executesql(sql1);
                ShowMessage("提交成功!");
            }
            catch
            {
                ShowMessage("提交失败!"); return;
            }
            // Reloading sets the buttons for the new state and refreshes the history; submit is
            // then disabled against a second click.
            show(id);
            showFlow(id);
            btn_submit.Enabled = false;

        }

        /// <summary>
        /// Rejects the application: the state becomes "4" and a history row with action 2 is
        /// written in the same transaction as the update.
        /// </summary>
        protected void btn_back_Click(object sender, EventArgs e)
        {
            string note = sqlstr(tb_note.Text);
            // An empty note becomes the disagreement text.
            if (note == "")
            {
                note = "不同意。";
            }
            string perid = sqlstr(this.hd_perid.Value);
            string cur_man = per.Userid;
            string cur_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string appstate = "4";//驳回
            string cur_ap_role = "";
            if (ddl_flow.SelectedValue == "0")
            {
                cur_ap_role = cur_approve_role;
                // Type "0" clears the current role, so a resubmission goes through flow1 again.
                sql1 = @" begin tran update t_holiday_apply set cur_approve_role='',cur_approve_man='" + cur_man + "',all_approve_man=isnull(all_approve_man,'')+','+'" + cur_man + "',approve_state='" + appstate + "',approve_end_date='" + cur_date + "'  where id=" + id
                       + " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values("
                       + id + ",'" + cur_man + "','" + cur_date
                       + "','" + note + "',2,'" + cur_ap_role + "') "
                       + "if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            else
            {
                // Type "1" hands the application back by making the applicant the next approver,
                // and records the role looked up for the applicant.
                cur_ap_role = get_role(perid, "2");
                sql1 = @" begin tran update t_holiday_apply set next_approve_man='" + perid
                + "',cur_approve_man='" + cur_man + "',all_approve_man=isnull(all_approve_man,'')+','+'" + cur_man + "',approve_state='" + appstate + "',approve_end_date='" + cur_date + "'  where id=" + id
                       + " insert into t_holiday_approve(apply_id,approve_man,approve_date,note,actions,cur_approve_role)  values("
                       + id + ",'" + cur_man + "','" + cur_date
                       + "','" + note + "',2,'" + cur_ap_role + "') "
                       + "if(@@ERROR<>0) begin rollback tran return end commit tran ";
            }
            try
            {
                con.executesql(sql1);
                ShowMessage("驳回成功!");
            }
            catch
            {
                ShowMessage("驳回失败!"); return;
            }
            show(id);
            showFlow(id);
            btn_back.Enabled = false;
            btn_submit.Enabled = false;
        }

        /// <summary>
        /// Numbers history rows across pages; on page index 1 with a page size of 10, the first row
        /// shows 11.
        /// </summary>
        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                int pageindex = gdv.PageIndex;
                int pagesize = gdv.PageSize;
                e.Row.Cells[0].Text = (pageindex * pagesize + e.Row.RowIndex + 1).ToString();
            }
        }

        /// <summary>
        /// The grid is rebound from the database on each page change because its data is not kept
        /// between requests.
        /// </summary>
        protected void gdv_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            gdv.PageIndex = e.NewPageIndex;
            showFlow(id);
        }

        /// <summary>
        /// Saves an uploaded file under upfile and records it in t_file: against up_id while the
        /// application is new, otherwise against its id. The stored name adds the timestamp before
        /// the extension, e.g. report.pdf becomes "report" + timestamp + ".pdf".
        /// </summary>
        protected void btn_upload_Click(object sender, EventArgs e)
        {
            string sql = "";
            // With no file chosen the click does nothing.
            if (!fileup.HasFile)
            { }
            else
            {
                string filename = fileup.FileName;
                int filesize = fileup.PostedFile.ContentLength;
                string preStr = Path.GetFileNameWithoutExtension(filename);
                string suffix = Path.GetExtension(filename);
                string fn_id = DateTime.Now.ToString("yyyyMMddhhmmss");
                string path = preStr + fn_id + suffix;
                string _path = Server.MapPath("../../upfile/") + path;
                // ServerFileTypes is matched with commas on both sides, so ".doc" does not match
                // ".docx"; the extension is trimmed and lower-cased first.
                if (ServerFileTypes.Contains("," + suffix.Trim().ToLower() + ","))
                {
                    ShowMessage("不允许上传该类型的文件!");
                }
                else if (File.Exists(_path))
                {
                    ShowMessage("此文件已存在!");
                }
                else
                {
                    fileup.PostedFile.SaveAs(_path);
                    if (isnew == true)//新增
                        sql = "insert into t_file(file_name,phy_file_name,file_size,up_id) values('" + sqlstr(filename) + "','" + sqlstr(path) + "'," + filesize + ",'" + up_id + "')";
                    else
                        sql = "insert into t_file(apply_id,file_name,phy_file_name,file_size) values(" + id + ",'" + sqlstr(filename) + "','" + sqlstr(path) + "'," + filesize + ")";
                    con.executesql(sql);
                    ShowMessage("上传成功!");
                    // The list is rebound by the same key the file was just stored under.
                    if (isnew)
                    {
                        databind1();
                    }
                    else
                    {
                        databind();
                    }
                }

            }
        }

        /// <summary>
        /// Deletes an attachment's file and then its row. The stored file name is read from the
        /// second cell, so the row is kept when the file is missing.
        /// </summary>
        protected void fgv_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            if (fgv.DataKeys[e.RowIndex].Value == null)
            {
            }
            else
            {
                string file_id = fgv.DataKeys[e.RowIndex].Value.ToString();
                string sql = "delete from t_file where id=" + file_id;
                string filename = fgv.Rows[e.RowIndex].Cells[1].Text.ToString();
                string _path = Server.MapPath("../../upfile/") + filename;
                if (System.IO.File.Exists(_path))
                {
                    try
                    {
                        // The file is deleted before the row, so a failed file delete leaves the
                        // database unchanged.
                        System.IO.File.Delete(_path);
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
        }
        /// <summary>
        /// Formats a byte count with thousands separators, e.g. 1234567 gives "(1,234,567字节)"; with
        /// the "#,###" pattern a size of 0 gives "(字节)".
        /// </summary>
        public string getstr(object fileSize)
        {
            string result = "";
            result = "(" + String.Format("{0:#,###}", fileSize) + "字节)";
            return result;
        }

        /// <summary>
        /// Builds a relative link that passes the stored file name to the download page.
        /// </summary>
        public string getpath(object filename)
        {
            string result = "";
            result = "../xmfjxz.aspx?file=../upfile/" + Convert.ToString(filename);
            return result;
        }

        /// <summary>
        /// 得到文件附件列表
        /// </summary>
        private void databind1()
        {
            string _id = up_id.Substring(0, up_id.Length - 1);
            sql = "select * from t_file where up_id ='" + up_id + "'";
            DataTable dt = con.getdatatable(sql, "a");
            fgv.DataSource = dt;
            fgv.DataKeyNames = new string[] { "id" };
            fgv.DataBind();
        }
        /// <summary>
        /// Lists the attachments linked to the saved application.
        /// </summary>
        private void databind()
        {
            sql = "select * from t_file where apply_id=" + id;
            DataTable dt = con.getdatatable(sql, "a");
            fgv.DataSource = dt;
            fgv.DataKeyNames = new string[] { "id" };
            fgv.DataBind();
        }

        /// <summary>
        /// 流程选择的值改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddl_flow_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddl_flow.SelectedValue == "0")
                tr_approve.Visible = false;
            else
                tr_approve.Visible = true;
        }

        /// <summary>
        /// Hides the stored-name column, adds a confirm prompt to each delete button, and removes
        /// delete during approval or after completion for users without the "system" role.
        /// </summary>
        protected void fgv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                e.Row.Cells[1].Visible = false;
                ((ImageButton)e.Row.Cells[0].Controls[0]).Attributes.Add("onclick", "if(!confirm('确认要删除该附件吗？')) { return false;} ");
                if (ddl_approve_state.SelectedValue == "2" || ddl_approve_state.SelectedValue == "3")
                {
                    if (!rolelist.Contains("system"))
                    {
                        e.Row.Cells[0].Visible = false;
                    }
                }
            }
        }



    }
}
