/*
 * Works as a common base page. On init it requires a logged-in user object in Session, stores the
 * menu id from the query string, and registers a shared client script. Derived pages keep form
 * state in ViewState-backed properties and paging choices in Session-backed ones. The remaining
 * helpers use the csqlcon connection object and build SQL text with single quotes doubled by
 * SqlText. They read rights and roles, step through approval flows whose branch conditions Eval
 * computes as DataColumn expressions, collect department ids, send SMTP mail, and stream a DataSet
 * as a tab-separated download. Most data helpers close both their reader and con.sqlcon after each
 * query.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using selraria;
using System.Net.Mail;

namespace selraria
{
    [Serializable]
    public class pagebase : System.Web.UI.Page
    {
        /// <summary>
        /// False when nothing is stored. The string properties that follow read as an empty string
        /// when unset, so callers can compare against "" directly.
        /// </summary>
        protected bool isnew
        {
            get
            {
                object obj = this.ViewState["isnew"];
                if (obj == null) return false; else return (bool)obj;
            }
            set { this.ViewState["isnew"] = value; }
        }
        protected string sid
        {
            get
            {
                object obj = this.ViewState["sid"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["sid"] = value; }
        }
        protected string date1
        {
            get
            {
                object obj = this.ViewState["date1"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["date1"] = value; }
        }
        protected string date2
        {
            get
            {
                object obj = this.ViewState["date2"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["date2"] = value; }
        }
        protected string tj
        {
            get
            {
                object obj = this.ViewState["tj"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["tj"] = value; }
        }
        protected string txtvalue
        {
            get
            {
                object obj = this.ViewState["txtvalue"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["txtvalue"] = value; }
        }
        protected string hdtype
        {
            get
            {
                object obj = this.ViewState["hdtype"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["hdtype"] = value; }
        }
        protected string state
        {
            get
            {
                object obj = this.ViewState["state"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["state"] = value; }
        }
        protected string cur_id
        {
            get
            {
                object obj = this.ViewState["cur_id"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["cur_id"] = value; }
        }
        protected string cur_approve_role
        {
            get
            {
                object obj = this.ViewState["cur_approve_role"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["cur_approve_role"] = value; }
        }
        protected string manager_dept_id
        {
            get
            {
                object obj = this.ViewState["manager_dept_id"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["manager_dept_id"] = value; }
        }
        protected string manager_per_id
        {
            get
            {
                object obj = this.ViewState["manager_per_id"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["manager_per_id"] = value; }
        }
        protected string curperid
        {
            get
            {
                object obj = this.ViewState["curperid"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["curperid"] = value; }
        }
        protected string curdeptid
        {
            get
            {
                object obj = this.ViewState["curdeptid"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["curdeptid"] = value; }
        }
        /// <summary>
        /// Unlike the string properties, this returns null when nothing has been stored;
        /// rolelist_id behaves the same way.
        /// </summary>
        protected ArrayList rolelist
        {
            get
            {
                object obj = this.ViewState["rolelist"];
                return (ArrayList)obj;
            }
            set { this.ViewState["rolelist"] = value; }
        }
        protected ArrayList rolelist_id
        {
            get
            {
                object obj = this.ViewState["rolelist_id"];
                return (ArrayList)obj;
            }
            set { this.ViewState["rolelist_id"] = value; }
        }
        /// <summary>
        /// Kept in Session rather than ViewState, so the rows-per-page choice follows the user
        /// across pages; defaults to the string "10".
        /// </summary>
        protected string rownum
        {
            get
            {
                object obj = Session["page"];
                if (obj == null) return "10"; else return (string)obj; ;
            }
            set { Session["page"] = value; }
        }
        /// <summary>
        /// Page number kept in Session; 1 when unset.
        /// </summary>
        protected int currentPage
        {
            get
            {
                object obj = Session["CurrentPageIndex"];
                if (obj == null) return 1; else return (int)obj;
            }
            set { Session["CurrentPageIndex"] = value; }
        }
        /// <summary>
        /// OnInit writes this from the menuId query parameter, and getIfModify and getIfQuery read
        /// the same Session key.
        /// </summary>
        protected string menu_id
        {
            get
            {
                object obj = Session["menuId"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { Session["menuId"] = value; }
        }
        public string sql_out
        {
            get
            {
                object obj = this.ViewState["sql_out"];
                if (obj == null) return ""; else return (string)obj;
            }
            set { this.ViewState["sql_out"] = value; }
        }
        /// <summary>
        /// getRole appends comma-separated role ids to this field rather than resetting it.
        /// </summary>
        public string role_id = "";
        public csqlcon con = new csqlcon();
        /// <summary>
        /// OnInit replaces this with the perinfo object stored in Session.
        /// </summary>
        protected perinfo per = new perinfo();

        public pagebase()
        {
        }
        //上传附件时不允许的文件类型（服务器会执行的文件）
        protected const string ServerFileTypes = ",.aspx,.ashx,.asmx,.axd,.svc,.rem,.soap,.xoml,.xamlx,.cshtml,.vbhtml,.asax,.ascx,.master,.config,.cs,.vb,.asp,.asa,.cer,";
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. Null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            //转义SQL字符串中的单引号
            if (value == null) return null;
            return value.Replace("'", "''");
        }
        protected override void OnInit(EventArgs e)
        {
            // The cast runs before the null check; a missing Session entry simply yields null, and
            // the branch below handles that case.
            per = (perinfo)Session["per"];

            // The application path without its leading slash builds the redirect to default.aspx
            // under the application root.
            string curPath = Request.ApplicationPath;
            string curPath1 = curPath.TrimStart('/');

            // With no user in Session, an alert script sends the top window to the login page and
            // Response.End stops the request, so base.OnInit is not reached.
            if (Session["per"] == null)
            {
                this.Page.Response.Write("<script language=javascript>alert('您长时间没有操作本系统或者没有登录系统，请重新登录。');window.top.location ='/" + curPath1 + "/default.aspx';</script>");
                this.Page.Response.End();


            }
            else
            {
                // The Session value is replaced only when menuId is present, so requests without
                // it keep the last menu chosen.
                if (Request.QueryString["menuId"] != null) menu_id = Request.QueryString["menuId"];
                InitJavaScritp();
                base.OnInit(e);
            }
        }
        protected void reload_per()
        {
            // Acts only when the perid request parameter equals the current user's id, so it
            // refreshes the logged-in user's own record.
            string perid = this.Page.Request.Params["perid"];
            if (perid == "" || perid == null || perid != per.Userid) return;

            string sql = "select id,per_id,per_name,sex,pwd,dept_id,duty_type,(select dept_name from t_system_department where id=dept_id) deptname,manager_dept_id,manager_per_id  from t_system_person where per_id='" + SqlText(perid) + "'";
            SqlDataReader dr = con.getdatareader(sql);
            try
            {
                // If no person row is found, the method returns after the finally block has closed
                // the reader and the connection, and Session is left untouched.
                if (dr.Read())
                {
                    per.Sex = dr["sex"].ToString();
                    per.Username = dr["per_name"].ToString();
                    per.Userid = perid;
                    per.Deptname = dr["deptname"].ToString();
                    per.Deptid = dr["dept_id"].ToString();
                    per.Managerdeptid = dr["manager_dept_id"].ToString();
                    per.Dutytype = dr["duty_type"].ToString();
                    per.Managerperid = dr["manager_per_id"].ToString();

                }
                else
                {
                    return;
                }
            }
            catch
            {
            }
            finally
            {
                dr.Close();
                con.sqlcon.Close();
            }

            //2.设置角色类别
            ArrayList _rolelst = new ArrayList();
            // Second step: role codes come from the role-user table joined to base info, and they
            // replace per.Rolelst as a whole.
            sql = "select r.per_id,b.info_code  from t_system_role_user r,t_system_baseinfo b where r.role_id=b.Id and r.per_id='" + SqlText(perid) + "'";
            SqlDataReader dr2 = con.getdatareader(sql);
            try
            {
                while (dr2.Read())
                {
                    _rolelst.Add(dr2["info_code"].ToString());
                }
                per.Rolelst = _rolelst;
            }
            catch
            {
                dr2.Close();
                con.sqlcon.Close();
            }
            // Writes the updated per object back to Session so later requests see the refreshed
            // fields and roles.
            Session["per"] = per;
            dr2.Close();
            con.sqlcon.Close();
        }
        protected void InitJavaScritp()
        {

            string t = "<script language=javascript src='../../js/common.js'></script>";
            // Registered under the key "common", so repeated calls emit the script once per page.
            ClientScript.RegisterStartupScript(this.Page.GetType(), "common", t);
        }
        protected void ShowMessage(string Msg)
        {
            string Script;
            // Msg is placed inside the alert call as given. ShowMessage and JavaScript_msg share
            // the key "Alert", so only the first of them registered in a request is emitted.
            Script = "<script language=javascript>alert('" + Msg + "');</script>";
            ClientScript.RegisterStartupScript(this.Page.GetType(), "Alert", Script);
        }
        protected void JavaScript_msg(string Msg)
        {
            string Script;
            // Wraps arbitrary script text in a script tag under the shared "Alert" key.
            Script = "<script language=javascript>" + Msg + "</script>";
            ClientScript.RegisterStartupScript(this.Page.GetType(), "Alert", Script);
        }
        /// <summary>
        /// 获取用户的角色。
        /// </summary>
        /// <param name="per_id"></param>
        protected void getRole(string per_id)
        {
            // 检查User的角色
            DataSet ds = null;
            try
            {
                // Appends each row's role_id, separated by commas: rows with ids 3 and 7 give
                // "3,7". Exceptions are rethrown to the caller.
                ds = con.getdataset("select * from t_system_role_user where per_id='" + SqlText(per_id) + "'");

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    if (role_id == "")
                        role_id = ds.Tables[0].Rows[i]["role_id"].ToString();
                    else
                        role_id = role_id + "," + ds.Tables[0].Rows[i]["role_id"].ToString();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        protected int getIfModify()
        {
            //获取当前用户的修改权限
            string strifmodify = "";
            string menuid = (string)Session["menuId"];
            string userid = per.Userid;
            // getRole fills role_id from the user's roles. With no roles, a quoted empty string
            // keeps the IN list valid.
            if (userid != null && userid != "") getRole(userid);
            if (role_id == "") role_id = "''";
            // Role rights and the user's own rights are combined with UNION, and every row's flag
            // is concatenated. Any '1' grants the right: flags 0 and 1 give "01", which returns 1.
            string strSql = "select if_modify from t_system_role_right where menu_id='" + SqlText(menuid) + "' and role_id in (" + role_id + ") " +
                " union select if_modify from t_system_user_right where  menu_id='" + SqlText(menuid) + "' and per_id='" + SqlText(userid) + "'";
            SqlDataReader dr;
            dr = con.getdatareader(strSql);
            while (dr.Read())
            {
                strifmodify = strifmodify + dr["if_modify"].ToString();

            }
            dr.Close();
            con.sqlcon.Close();
            if (strifmodify.IndexOf('1') == -1)
                //无修改权限
                return 0;
            else //有权
                return 1;
        }
        protected int getIfQuery()
        {
            string strifquery = "";
            // Unlike getIfModify, this calls ToString on the Session value directly, so menuId
            // must already be set.
            string menuid = Session["menuId"].ToString();
            string userid = per.Userid;
            if (userid != null && userid != "") getRole(userid);
            if (role_id == "") role_id = "''";
            // Same union-and-concatenate rule as getIfModify, applied to the query flag.
            string strSql = "select if_query from t_system_role_right where menu_id='" + SqlText(menuid) + "' and role_id in (" + role_id + ") " +
                " union select if_query from t_system_user_right where  menu_id='" + SqlText(menuid) + "' and per_id='" + SqlText(userid) + "'";
            SqlDataReader dr;
            dr = con.getdatareader(strSql);
            while (dr.Read())
            {
                strifquery = strifquery + dr["if_query"].ToString();

            }
            dr.Close();
            con.sqlcon.Close();
            if (strifquery.IndexOf('1') == -1)
                //不能查看权限
                return 0;
            else //有权
                return 1;
        }
        protected void flow1(string flowid, string fieldvalue, string cur_role, out string next_role, out string next_approve_state, out string next_id)
        {
            //flowid：流程id；fieldvalue：条件字符串；cur_role：当前角色；next_id
            //[0]为条件，为空或者满足条件[1]，则下一个流程为next_id, [1] 为下一个流程的id
            //根据当前角色，对应流程里到下级步骤
            next_approve_state = "";
            next_role = "";
            next_id = "";
            string condition = "";
            string tmp = "";
            string role = "";

            string[] arr, arr1;
            // Looks up the step for this flow and role in approval state 1, and its next_id
            // becomes the default result.
            string sql = "select id,next_id,condition from t_flow_define  where flow_id='" + SqlText(flowid) + "' and cur_role='" + SqlText(cur_role) + "' and cur_approve_state='1'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                tmp = dt.Rows[0]["condition"].ToString();
                next_id = dt.Rows[0]["next_id"].ToString();

                // A non-empty condition has the form expression;alternate id. Each expression part
                // is appended to fieldvalue and evaluated; if the result is true, the alternate id
                // replaces next_id. Example: fieldvalue "5" with ">3;12" evaluates "5>3" as true
                // and gives "12".
                arr = tmp.Split(';');
                if (tmp != "")
                {
                    condition = arr[0].ToString();
                    // A comma after the first character splits the expression into two parts that
                    // must both be true: ">3,<10;12" with "5" gives "12".
                    if (condition.IndexOf(",") > 0)
                    {
                        arr1 = condition.Split(',');
                        if (Convert.ToBoolean(Eval(fieldvalue + arr1[0])) && Convert.ToBoolean(Eval(fieldvalue + arr1[1])))
                        {
                            next_id = arr[1].ToString();
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(Eval(fieldvalue + condition)))
                        {

                            next_id = arr[1].ToString();
                        }
                    }

                }
                // The chosen step's role and state are read back; an id that matches no row leaves
                // both empty.
                sql = "select cur_role,cur_approve_state from t_flow_define where id='" + SqlText(next_id) + "'";
                dt = con.getdatatable(sql, "b");
                if (dt.Rows.Count > 0)
                {
                    next_approve_state = dt.Rows[0]["cur_approve_state"].ToString();
                    next_role = dt.Rows[0]["cur_role"].ToString();

                }

            }
        }
        protected void flow2(string fieldvalue, string cur_id, out string next_role, out string next_approve_state, out string next_id)
        {
            //根据当前角色，对应流程里到下级步骤
            //判断下级id 是否需要判断条件
            next_approve_state = "";
            next_role = "";
            next_id = "";
            string condition = "";
            string approve = "";
            string role = "";
            string tmp = "";
            string[] arr, arr1;
            // Same branching as flow1, but starts from a known step id instead of looking the step
            // up by flow, role and state.
            string sql = "select * from t_flow_define where id='" + SqlText(cur_id) + "'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                tmp = dt.Rows[0]["condition"].ToString();
                arr = tmp.Split(';');
                next_id = dt.Rows[0]["next_id"].ToString();
                if (tmp != "")
                {
                    condition = arr[0].ToString();
                    if (condition.IndexOf(",") > 0)
                    {
                        arr1 = condition.Split(',');
                        if (Convert.ToBoolean(Eval(fieldvalue + arr1[0])) && Convert.ToBoolean(Eval(fieldvalue + arr1[1])))
                        {
                            next_id = arr[1].ToString();
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(Eval(fieldvalue + condition)))
                        {

                            next_id = arr[1].ToString();
                        }
                    }

                }
                // Reads the role and state of the chosen step; both stay empty if no row matches.
                sql = "select cur_role,cur_approve_state from t_flow_define where id='" + SqlText(next_id) + "'";
                dt = con.getdatatable(sql, "b");
                if (dt.Rows.Count > 0)
                {
                    next_approve_state = dt.Rows[0]["cur_approve_state"].ToString();
                    next_role = dt.Rows[0]["cur_role"].ToString();

                }

            }
        }
        protected string get_role(string perid, string approve_state)
        {
            //根据审批状态获取角色id approve_state:1、项目经理级以上；2、部门经理级；
            // 根据人员表里的角色类别，如果是部门经理级，则选择角色类别是“部门经理”的角色。
            string res = "";
            string sql = "";
            // State "1" considers all of the person's roles, while state "2" considers only those
            // with code manager. Both sort by sort_id descending and take the first id.
            if (approve_state == "1") sql = " select id from t_system_baseinfo where id in (select role_id from t_system_role_user where per_id='" + SqlText(perid) + "')  order by sort_id desc";
            if (approve_state == "2") sql = " select id from t_system_baseinfo where id in (select role_id from t_system_role_user where per_id='" + SqlText(perid) + "') and info_code='manager' order by sort_id desc";
            DataTable dt = new DataTable();
            dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                res = dt.Rows[0]["id"].ToString();
                
            }
            // Empty string when no role matches.
            return res;
        }
        protected string getrolename(string roleid)
        {
            //根据角色id得到角色名
            string res = "";
            // Only base-info rows of the role type match; an unknown id returns an empty string.
            string sql = "select info_name from t_system_baseinfo where info_type='角色类型' and id='" + SqlText(roleid) + "'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                res = dt.Rows[0]["info_name"].ToString();
            }
            return res;
        }
        /// <summary>
        /// 流程条件审查
        /// </summary>
        public void flow2(string flowid, string fieldvalue, string cur_role, string cur_approve_state, out string next_approve_state, out string next_role)
        {
            //根据当前角色，和审批状态——获取下一个审批角色
            next_approve_state = "";
            next_role = "";
            string condition = "";
            string tmp = "";
            string[] arr;
            // State "4" is looked up as state "1".
            if (cur_approve_state == "4") cur_approve_state = "1";
            // This overload reads t_kq_flow_define, where each step names its next role and state
            // directly.
            string sql = "select id,cur_role,cur_approve_state,next_role,next_approve_state,condition from t_kq_flow_define  where flow_id='" + SqlText(flowid) + "' and cur_role='" + SqlText(cur_role) + "' and cur_approve_state='" + SqlText(cur_approve_state) + "'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {

                tmp = dt.Rows[0]["condition"].ToString();
                arr = tmp.Split(';');
                next_approve_state = dt.Rows[0]["next_approve_state"].ToString();
                next_role = dt.Rows[0]["next_role"].ToString();
                // Here the condition has three parts, expression;state;role, and a true expression
                // replaces both defaults. Example: ">2;3;manager" with fieldvalue "5" gives state
                // "3" and role "manager".
                if (tmp != "")
                {
                    condition = arr[0].ToString();
                    if (Convert.ToBoolean(Eval(fieldvalue + condition)))
                    {
                        next_approve_state = arr[1].ToString();
                        next_role = arr[2].ToString();

                    }

                }
            }

        }
        protected object Eval(string expression)
        {
            DataTable table = new DataTable();
            // The expression becomes the Expression of a string column in a one-row table, and the
            // computed cell is read back. For "5>3" the result is the string "True", which callers
            // pass to Convert.ToBoolean.
            DataColumn col = new DataColumn("col1", typeof(string), expression);
            table.Columns.Add(col);
            table.Rows.Add(new object[] { "" });
            return table.Rows[0][0];
        }
        protected string get_flow(string type)
        {
            string res = "";
            // Empty string when no holiday setting has this id.
            string sql = "select flow_id from t_holiday_set where id='" + SqlText(type) + "'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                res = dt.Rows[0]["flow_id"].ToString();
            }
            return res;

        }

        protected string get_flow_code(string type)
        {
            string res = "";
            // Reads the flow id from the kq holiday table and returns that base-info row's code;
            // empty when either lookup finds nothing.
            string sql = "select info_code from t_system_baseinfo where id=(select flow_id from t_kq_holiday_set where id='" + SqlText(type) + "')";
            DataTable dt = con.getdatatable(sql, "b");
            if (dt.Rows.Count > 0)
            {
                res = dt.Rows[0]["info_code"].ToString();
            }
            return res;

        }
        protected string get_duty_type(string perid)
        {
            //根据人员id得到职务类别（部门经理级、项目经理级、办事员级...）
            string res = "";
            // Empty string when the person is not found.
            string sql = "select duty_type from t_system_person where per_id='" + SqlText(perid) + "'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                res = dt.Rows[0]["duty_type"].ToString();
            }
            return res;

        }
        protected string get_duty(string perid)
        {
            //根据人员id返回具体如 产品总监，产品经理，技术经理，技术总监……等；role_type
            string res = "";
            // Empty string when the person is not found.
            string sql = "select duty from t_system_person where per_id='" + SqlText(perid) + "'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                res = dt.Rows[0]["duty"].ToString();
            }
            return res;

        }

        protected void getalldeptid(string id)
        {
            // Depth-first walk: each child id is appended to the ViewState-backed sid before that
            // child's own children. Children A and B, with C under A, give "A,C,B". The starting
            // id is not added, and sid is appended to rather than reset.
            string sql = "select * from t_system_department where parent_id='" + SqlText(id) + "'";

            DataSet ds = con.getdataset(sql);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string a = ds.Tables[0].Rows[i]["id"].ToString();
                if (sid == "")
                {
                    sid = a;
                }
                else
                {
                    sid = sid + "," + a;
                }
                getalldeptid(a);
            }
        }

        public bool IsEmail(string Str)
        {
            /*
         * 用途：检查输入的字符串是否是正确的E-Mail格式 
         * 输入：str：字符串 
         * 返回：
         *  通过返回True 
         *  不通过返回False
         */
            string pattern = @"^([a-zA-Z0-9_\.\-])+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9]{2,5})+$";
            Regex reg = new Regex(pattern);
            if (reg.IsMatch(Str))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        protected void send(string to, string subject, string content)
        {
            string from = "";
            string emailuser = "";
            string emailpwd = "";
            string server = "";
            string serverport = "";
            SqlDataReader dr;
            // Sender, credentials, host and port come from the first row of the system info table;
            // the reader and the connection are closed before sending.
            dr = con.getdatareader("select * from t_system_info");
            if (dr.Read())
            {
                from = dr["email"].ToString();
                emailuser = dr["email_user"].ToString();
                emailpwd = dr["email_pwd"].ToString();
                server = dr["email_smtp"].ToString();
                serverport = dr["email_port"].ToString();

            }
            dr.Close();
            con.sqlcon.Close();
            try
            {
                SmtpClient client = new SmtpClient();
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.Host = server;
                // An empty or non-numeric port throws here, and the outer catch swallows it, so no
                // mail is sent and no error reaches the caller.
                client.Port = Convert.ToInt32(serverport);
                client.Credentials = new System.Net.NetworkCredential(emailuser, emailpwd);
                MailMessage mail = new MailMessage(from, to);
                mail.Subject = subject;
                mail.Body = content;
                mail.BodyEncoding = System.Text.Encoding.UTF8;
                // The body is sent as HTML, UTF-8 encoded, at high priority.
                mail.IsBodyHtml = true;
                mail.Priority = MailPriority.High;
                try
                {
                    client.Send(mail);
                }
                catch
                {
                    // Send failures are swallowed.
                    return;
                }

            }
            catch
            {
            }
        }
        protected void sendinfo_tj(string applyid, string perid, string nextrole, string desc, string id, string hdname)
        {
            //根据nextrole,向各个审批人发电子邮件
            string rolename = "";
            string deptid = "";
            string pardeptid = "";
            string sql = "";
            string sql1 = "";
            string sql2 = "";
            string maildoc = "";
            string maildoc_body = "";
            string frommail = "";
            string tomail = "";
            string subject = "";
            // No host or port is set on this client, so it relies on the SmtpClient defaults from
            // the application's mail settings.
            SmtpClient client = new SmtpClient();
            // Reads the applicant's department and parent department; deptid feeds the scoped
            // query.
            sql = "select p.dept_id,p.per_name,d.parent_id from t_system_person p,t_system_department d  where p.dept_id=d.id and  p.per_id='" + SqlText(perid) + "'";
            DataTable dt = con.getdatatable(sql, "a");
            if (dt.Rows.Count > 0)
            {
                deptid = dt.Rows[0]["dept_id"].ToString();
                pardeptid = dt.Rows[0]["parent_id"].ToString();
            }


            // Scoped query: holders of nextrole whose manager_dept_id contains the applicant's
            // department id, or whose manager_per_id contains the applicant id, matched with INSTR
            // as substrings.
            sql1 = "select u.per_id from t_system_role_user u,t_system_person p,(select id,info_code from t_system_baseinfo where info_type='角色类型') r  where u.role_id=r.id and u.per_id=p.per_id and r.info_code='" + SqlText(nextrole) + "' and (INSTR(p.manager_dept_id,'" + SqlText(deptid) + "')>0 or INSTR(p.manager_per_id,'" + SqlText(perid) + "')>0) ";

            // Unscoped query: every holder of nextrole.
            sql2 = "select u.per_id from t_system_role_user u,t_system_person p,(select id,info_code from t_system_baseinfo where info_type='角色类型') r  where u.role_id=r.id and u.per_id=p.per_id and r.info_code='" + SqlText(nextrole) + "'";
            // Each listed code picks one of the two queries; any other code leaves sql holding the
            // department lookup from above.
            switch (nextrole)
            {
                case "bz_approve":
                    sql = sql1;
                    break;
                case "fb_approve":
                    sql = sql1;
                    break;
                case "bm_approve":
                    sql = sql1;
                    break;
                case "gh_approve":
                    sql = sql2;
                    break;
                case "rs_approve":
                    sql = sql2;
                    break;
                case "yw_approve":
                    sql = sql2;
                    break;
                case "wy_approve":
                    sql = sql2;
                    break;
                case "px_approve":
                    sql = sql2;
                    break;
                case "rl_approve":
                    sql = sql2;
                    break;
                case "fc_approve":
                    sql = sql1;
                    break;
                case "ld_approve":
                    sql = sql2;
                    break;
                default:
                    break;
            }

            SqlDataReader dr = null;
            try
            {
                dr = con.getdatareader(sql);
                subject = "请假待审批";
                while (dr.Read())
                {
                    // Sends one mail per matched approver. Both addresses are person ids with a
                    // fixed mail domain appended, and desc is the body.
                    frommail = perid + "@mail.example";
                    tomail = dr["per_id"].ToString() + "@mail.example";
                    MailMessage mail = new MailMessage(frommail, tomail, subject, desc);
                    client.Send(mail);
                }
                dr.Close();
                con.sqlcon.Close();

            }
            catch
            {
                // Any failure in the loop lands here and closes the reader and the connection;
                // mails already sent stay sent.
                if (dr != null) dr.Close();
                con.sqlcon.Close();
            }

        }
        protected void sendinfo_bh(string apply_perid, string approve_perid)
        {
            //向申请人发送驳回通知邮件
            string approvename = "";
            string perid = "";
            string deptid = "";
            string pardeptid = "";
            string sql = "";
            string sql1 = "";
            string sql2 = "";
            string maildoc = "";
            string maildoc_body = "";
            string frommail = "";
            string tomail = "";
            SmtpClient client = new SmtpClient();
            //取审批人姓名
            sql = "select per_name from t_system_person where per_id='" + SqlText(approve_perid) + "'";
            // Reads the approver's name for the body; an unknown id leaves it empty.
            SqlDataReader dr = con.getdatareader(sql);
            if (dr.Read())
            {
                approvename = dr["per_name"].ToString();
            }
            dr.Close();
            con.sqlcon.Close();
            frommail = approve_perid + "@mail.example";
            tomail = apply_perid + "@mail.example";
            // The body combines the approver name with the current server time in
            // yyyy-MM-dd:HH:mm:ss form.
            maildoc_body = approvename + " 于 " + System.DateTime.Now.ToString("yyyy-MM-dd:HH:mm:ss") + " 驳回请假单!";
            try
            {
                MailMessage mail = new MailMessage(frommail, tomail, "驳回申请", maildoc_body);
                // Send failures are swallowed.
                client.Send(mail);

            }
            catch
            {
            }

        }
        protected void CreateExcel(DataSet ds, String FileName)
        {
            HttpResponse response = this.Page.Response;
            // Only the first table is written, as GBK-encoded tab-separated text sent as an
            // attachment named FileName.
            response.ContentEncoding = System.Text.Encoding.GetEncoding("GBK"); //设置content 编码
            response.AppendHeader("Content-Disposition", "attachment;filename=" + FileName);
            String s_title = "";
            String s_line = "";
            DataTable table = ds.Tables[0];
            DataRow[] dr = table.Select();
            int i = 0;
            int totalcol = table.Columns.Count;

            // Header row from the column captions, with tabs between columns and a newline after
            // the last: captions Id and Name give "Id\tName\n".
            for (i = 0; i < totalcol; i++)
            {
                if (i == totalcol - 1)
                {
                    s_title = s_title + table.Columns[i].Caption.ToString() + "\n";
                }
                else
                {
                    s_title = s_title + table.Columns[i].Caption.ToString() + "\t";
                }
            }
            response.Write(s_title);


            // Each row is built the same way, written, and the buffer reset. Cells use ToString,
            // so DBNull becomes an empty string.
            foreach (DataRow row in dr)
            {
                for (i = 0; i < totalcol; i++)
                {
                    if (i == totalcol - 1)
                    {
                        s_line = s_line + row[i].ToString() + "\n";
                    }
                    else
                    {
                        s_line = s_line + row[i].ToString() + "\t";
                    }
                }
                response.Write(s_line);
                s_line = "";
            }



            //显示当前输出结果到页面
            response.End();

        }
    }
}
