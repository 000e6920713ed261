/*
 * Serves the login page and applies a licence or trial check before any credentials are checked.
 * On the first load it reads the settings row from t_system_info and decrypts its num and start
 * values with DES. It keeps those values, together with custom, sn and if_use, in view-state
 * properties so the click handler can read them on postback. On submit, a non-empty sn is matched
 * against the processor ID by verify; otherwise the trial start date is written or the days
 * elapsed are checked. Only then is the user looked up, a perinfo with roles placed in
 * Session["per"], and the browser sent to the main frame.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Management;
using System.Web.Security;
using System.Text;



namespace selraria
{
	public class _default : System.Web.UI.Page
	{
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Image Image2;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.HtmlControls.HtmlInputText tb_user;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.HtmlControls.HtmlInputPassword tb_password;
        protected System.Web.UI.WebControls.Label Label4;
        protected Vincent.AutoAuthCode.AuthCode AuthCode1;
        protected System.Web.UI.WebControls.Button btn_ok;
        protected System.Web.UI.WebControls.Button btn_cancel;
        protected System.Web.UI.WebControls.HyperLink link_pwd;
        protected System.Web.UI.WebControls.Label lb_copy;
        protected System.Web.UI.WebControls.Image Image3;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.Label lb_sm;

        /// <summary>
        /// Shared by every query on the page; after each reader is used the code closes con.sqlcon
        /// directly, so the connection is not left open between the login and role queries.
        /// </summary>
        csqlcon con=new csqlcon();
        /// <summary>
        /// Set to the text of a JavaScript alert call when login cannot go ahead; left empty on
        /// success or when a check returns silently.
        /// </summary>
        public string msg = "";
        /// <summary>
        /// Filled from the person row and the role rows during login, then stored whole in
        /// Session["per"]; each request gets a new page instance and so a new perinfo.
        /// </summary>
        perinfo per = new perinfo();
        /// <summary>
        /// These five properties each keep their value in ViewState under their own key, so values
        /// read in Page_Load on the first request are still there on postback; an unset key reads
        /// as "" rather than null, which the checks below rely on.
        /// </summary>
        public string p_custom
        {
            get
            {
                Object obj = ViewState["custom"];
                if (obj == null)
                    return "";
                else
                    return (string)obj;
            }
            set
            {
                ViewState["custom"] = value;
            }
        }
        public string p_sn
        {
            get
            {
                Object obj = ViewState["sn"];
                if (obj == null)
                    return "";
                else
                    return (string)obj;
            }
            set
            {
                ViewState["sn"] = value;
            }
        }
        public string p_num
        {
            get
            {
                Object obj = ViewState["num"];
                if (obj == null)
                    return "";
                else
                    return (string)obj;
            }
            set
            {
                ViewState["num"] = value;
            }
        }
        public string p_start
        {
            get
            {
                Object obj = ViewState["start"];
                if (obj == null)
                    return "";
                else
                    return (string)obj;
            }
            set
            {
                ViewState["start"] = value;
            }
        }
        public string p_if_use
        {
            get
            {
                Object obj = ViewState["if_use"];
                if (obj == null)
                    return "";
                else
                    return (string)obj;
            }
            set
            {
                ViewState["if_use"] = value;
            }
        }
        /// <summary>
        /// Decrypts num, start and sn and encrypts the new start date, all with the same key
        /// string.
        /// </summary>
        DES des = new DES();

       
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Settings are loaded only on the first request; postbacks take them from ViewState.
            if (!Page.IsPostBack)
            {
                string wherestr = "select * from t_system_info ";
                DataTable dt=con.getdatatable(wherestr, "a");
                // Only the first row is used; with no rows the page stops with the trial-expired
                // text, because Response.End ends the request before anything below runs.
                if (dt.Rows.Count > 0) 
                 {
                    lb_sm.Text = dt.Rows[0]["content"].ToString();
                    p_custom = dt.Rows[0]["custom"].ToString();
                    p_sn = dt.Rows[0]["sn"].ToString();
                    p_num = dt.Rows[0]["num"].ToString();
                    // num and start are stored encrypted, so the ViewState copies hold the
                    // decrypted text that the trial check compares and parses.
                    p_num = des.DesDecrypt(p_num, "KEY_HERE");
                    p_start = dt.Rows[0]["start"].ToString();
                    p_start = des.DesDecrypt(p_start, "KEY_HERE");
                    p_if_use = dt.Rows[0]["if_use"].ToString();
                    // The password link is shown only when if_use is exactly "1".
                    if (p_if_use == "1")
                        link_pwd.Visible=true;
                    else
                        link_pwd.Visible=false;    
                 }
                else
                {
                    Response.Write("试用到期!");
                    Response.End();
                }

                if (p_custom != "")
                    lb_copy.Text = p_custom;


                tb_user.Value = "";
                tb_password.Value = "";

            }
            // Set on every request, postbacks included.
            Session["title"] = "假期管理系统";


        }

      

        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent runs before base.OnInit so any designer wiring is in place before
        /// the base class raises Init.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion
        /// <summary>
        /// Writes the ID of each processor, the model of each disk drive and the MAC address of
        /// each IP-enabled adapter straight into the response, one WMI class after another.
        /// </summary>
        protected void getinfo()
        {
            String hdid = "";
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc2 = mc.GetInstances();
            foreach (ManagementObject mo in moc2)
            {
                ManagementObject mt = (ManagementObject)mo;
                hdid = mt.Properties["ProcessorId"].Value.ToString();
                
                Response.Write("cpu序列号：" + hdid.ToString());
            }

            ManagementClass mc1 = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc1 = mc1.GetInstances();
            foreach (ManagementObject mo in moc1)
            {
                ManagementObject mt = (ManagementObject)mo;
                string str = (string)mt.Properties["Model"].Value;
                Response.Write("硬盘序列号：" + str.ToString());
            }

            ManagementClass mc2 = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc2.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                ManagementObject mt = (ManagementObject)mo;
                if ((bool)mt["IPEnabled"])
               
                    Response.Write("MAC address\t{0}" + mt["MacAddress"].ToString());
                mt.Dispose();
            }

        }
        /// <summary>
        /// Joins the MAC addresses of all IP-enabled adapters with no separator and strips the
        /// colons, so "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E" and a second adapter's address
        /// follows directly after it.
        /// </summary>
        public string getmac()
        {
            string MoAddress = "";
           
            string wmiName = "";
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                ManagementObject mt = (ManagementObject)mo;
                if ((bool)mt["IPEnabled"])
                {
                    MoAddress += mt["MacAddress"].ToString();
                }
            }
            mc.Dispose();
            moc.Dispose();
            MoAddress = MoAddress.Replace(":", "");
            return MoAddress;
        }
        /// <summary>
        /// Returns the ProcessorId of the first processor WMI reports. If the query throws, it
        /// returns the Base64 of the application's base directory instead, and verify then matches
        /// the serial against that string.
        /// </summary>
        public string getcpu()
        {
            string hdid = null;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            try
            {
                ManagementObjectCollection moc2 = mc.GetInstances();
                foreach (ManagementObject mo in moc2)
                {
                    hdid = mo.Properties["ProcessorId"].Value.ToString();
                    
                    break;
                }
            }
            catch (System.Exception)
            {
                
                hdid = EnBase64(AppDomain.CurrentDomain.BaseDirectory);

            
            }
            finally
            {
               mc.Dispose();
            }
            return hdid;
        }


        public   string EnBase64(string s)
        {
            // Encoding.Default is the server's system code page, so the result depends on its
            // locale.
            return Convert.ToBase64String(Encoding.Default.GetBytes(s));
        }

        /// <summary>
        /// Ends the request with the unlicensed message unless the decrypted serial is a non-empty
        /// substring of getcpu's value; for example, a decrypted "000306A9" passes against the
        /// processor ID "BFEBFBFF000306A9".
        /// </summary>
        private void verify(string sn)
        {

            string hdid = getcpu();
            string num = sn;
            try
            {
                num = des.DesDecrypt(num, "KEY_HERE");

            }
            catch
            {
                num = "";
                Response.Write("非授权软件!");
                Response.End();

            }

            // The empty check matters because IndexOf("") returns 0, which would otherwise let an
            // empty serial match any processor ID.
            if ((hdid.IndexOf(num) == -1) || (num == ""))
            {
                Response.Write("非授权软件!");
                Response.End();
            }



        }
        #region
		protected void Submit1_ServerClick(object sender, System.EventArgs e)
		{
            // A non-empty serial means licensed mode; the trial logic runs only when there is no
            // serial.
            if (p_sn != "")
                verify(p_sn);
            else
            {
                string wherestr = "";
                string ss = "";
                ss = System.DateTime.Now.ToString("yyyy-MM-dd");
                ss = des.DesEncrypt(ss, "KEY_HERE");

                // Any num other than "1" starts the trial: today's date, encrypted, is saved as
                // start and num is overwritten with a fixed encrypted value. p_num is not changed
                // here, so this postback goes on without the elapsed-days check.
                if (p_num != "1")
                {
                    wherestr = "update t_system_info set start='" + ss + "',num='DCA53AA706C0FED3' ";
                    con.executesql(wherestr);
                    p_start = System.DateTime.Now.ToString("yyyy-MM-dd");
                }
                else
                {
                    // Defaults to today, but an unparsable start, such as "" from a failed
                    // decrypt, makes Convert.ToDateTime throw, which ends the request.
                    DateTime dt1 = System.DateTime.Now.Date;
                    try
                    {
                        dt1 = Convert.ToDateTime(p_start);
                    }
                    catch
                    {
                        Response.Write("试用到期!");
                        Response.End();
                    }

                    DateTime dt = System.DateTime.Now.Date;

                    // Days counts whole days from start to today. A start 61 days back gives 61,
                    // and a start in the future gives a negative number; both end the request, so
                    // days 0 to 60 are allowed.
                    System.TimeSpan ts = dt - dt1;
                    int ll = ts.Days;
                    if (ll > 60 || ll < 0)
                    {
                        Response.Write("试用到期!");
                        Response.End();
                            

                    }



                }
            }

            string SQLStr, userid;
            string wherestr2 = "";
           userid = tb_user.Value;
            // A user ID containing a quote or "--" returns without setting msg, so the user sees
            // no message.
            if (userid.IndexOf("'") >= 0 || userid.IndexOf("--") >= 0)
            {
                return;
            }
            // Only the password is trimmed; the user ID is compared as typed.
            string pwd = tb_password.Value.Trim();
            if (userid == "")
            {
                msg = "alert('请输入用户名!')";
            }
            else
            {
                // A failed captcha also returns without a message.
                if (!AuthCode1.IsMatch)
                {
                    return;
                }
                //验证用户名、密码
                SQLStr = "select id,per_id,per_name,sex,pwd,dept_id,duty_type,(select dept_name from t_system_department where id=dept_id) deptname,manager_dept_id,manager_per_id  from t_system_person where per_id='" + userid.Replace("'", "''") + "' and pwd='" + pwd.Replace("'", "''") + "'";
                // Single quotes in both values are doubled before going into the query text; a row
                // comes back only when per_id and pwd both match.
                SqlDataReader dr = con.getdatareader(SQLStr);

                // Any exception while reading is reported with the wrong-password text, so a query
                // failure looks like bad credentials to the user.
                try
                {
                    if (dr.Read())
                    {
                       
                        per.Sex = dr["sex"].ToString();
                        per.Username = dr["per_name"].ToString();
                        per.Userid = userid;
                        per.Deptname = dr["deptname"].ToString();
                        per.Deptid = dr["dept_id"].ToString();
                        per.Managerdeptid = dr["manager_dept_id"].ToString();
                        per.Dutytype = dr["duty_type"].ToString();
                       
                        per.Managerperid = dr["manager_per_id"].ToString();
                        per.Sn = p_sn;
                        per.Start = p_start;
                        per.Custom = p_custom;
                        per.If_use = p_if_use;
                        dr.Close();
                        con.sqlcon.Close();
                    }
                    else
                    {
                        msg = "alert('用户名或密码输入错误，请重输入!')";
                        return;
                    }
                }
                catch
                {
                    msg = "alert('用户名或密码输入错误，请重输入!')";
                    return;
                }
                finally
                {
                    dr.Close();
                    con.sqlcon.Close();
                }

                // rolelst holds each role's info_code and rolelst_id its id at the same index, in
                // reader order.
                ArrayList rolelst = new ArrayList();
                ArrayList rolelst_id = new ArrayList();
                SQLStr = "select r.per_id,b.id,b.info_code  from t_system_role_user r,t_system_baseinfo b where r.role_id=b.id and r.per_id='" + userid.Replace("'", "''") + "'";
                SqlDataReader drrole = con.getdatareader(SQLStr);

                try
                {

                    while (drrole.Read())
                    {
                        rolelst.Add(drrole["info_code"].ToString());
                        rolelst_id.Add(drrole["id"].ToString());
                    }
                    per.Rolelst = rolelst;
                    per.Rolelst_id = rolelst_id;
                }
                catch
                {
                    // If reading roles throws, the reader is closed and the lists are not assigned
                    // to per, but execution still reaches the Session assignment below.
                    drrole.Close();
                    con.sqlcon.Close();
                }
                // The person goes into the session before the role count is checked, so a user
                // with no roles still has Session["per"] set but is not redirected.
                Session["per"] = per;
                drrole.Close();
                con.sqlcon.Close();

                if (rolelst.Count == 0)
                {
                    msg = "alert('该用户没分配角色,请联系管理员!')";
                    return;
                }

                // Passing false keeps the request running instead of ending it, so the rest of the
                // page life cycle still runs after the redirect is set.
                this.Page.Response.Redirect("./frame/main.html", false);
                
            }
           
           
		}
        #endregion

        protected void btn_cancel_Click(object sender, EventArgs e)
        {
            // Only clears the two inputs; nothing in ViewState or the session is reset.
            tb_user.Value = "";
            tb_password.Value = "";
        }

       
	}
}
