using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.jq
{
    /// <summary>
    /// 员工假期基本数据编辑
    /// </summary>
    public class person_holiday_edit : pagebase
    {
        protected HtmlForm form1;
        protected Button btnSave;
        protected Button Button1;
        protected Label Label;
        protected TextBox tb_per_name;
        protected Button btn1;
        protected HtmlInputHidden hd1;
        protected Label lb;
        protected HtmlInputText tb_year;
        protected Label Label4;
        protected DropDownList ddl_hd_type;
        protected Label Label3;
        protected TextBox tb_limit_day;
        protected Label Label1;
        protected TextBox tb_limit_num;
        protected Label Label2;
        protected HtmlInputText tb_s_date;
        protected Label Label5;
        protected HtmlInputText tb_e_date;
        protected Label Label6;
        protected TextBox tb_memo;
        protected Label Label7;

        /// <summary>
        /// One csqlcon instance serves the whole page object, and show closes its sqlcon field once
        /// reading is done.
        /// </summary>
        csqlcon con = new csqlcon();
        public string url = "";
        /// <summary>
        /// Holds the INSERT or UPDATE text that btnSave_Click builds; bind_hd_type declares its own
        /// local sql instead of using this field.
        /// </summary>
        string sql = "";//sql语句

        /// <summary>
        /// 记录是否为新记录,true为新记录,false为编辑
        /// </summary>
        public bool isnew
        {
            // The mode is kept in ViewState so it survives postbacks; when nothing has been stored
            // yet, the getter returns false, which means edit mode.
            set { this.ViewState["isnew"] = value; }
            get
            {
                object obj = this.ViewState["isnew"];
                if (obj == null) { return false; }
                else { return (bool)obj; }
            }
        }

        /// <summary>
        /// 修改记录的ID
        /// </summary>
        public string id
        {
            // The id is also kept in ViewState and reads as an empty string when unset. After a
            // successful insert it receives the new row's id, so a second click on save updates
            // that row instead of inserting again.
            set { this.ViewState["id"] = value; }
            get
            {
                object obj = this.ViewState["id"];
                if (obj == null) { return ""; }
                else { return (string)obj; }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // This branch runs only on the first request. On postbacks the controls keep their
            // posted values, and the ViewState properties carry the mode and the id.
            if (!IsPostBack)
            {
                // The types are bound before show runs, so that show can set SelectedValue to an
                // existing item.
                bind_hd_type();

                string id = this.Page.Request.QueryString["id"];//根据传入的id判断是添加还是修改
                // A missing or empty id in the query string means add mode. Here the year defaults
                // to the current year Y, and the span defaults to Y-01-01 through Y-12-31, because
                // "01-01" and "12-31" are literal text in the format string.
                if (id == "" || id==null) {
                    isnew = true;
                    this.id = "";
                    tb_year.Value = DateTime.Now.ToString("yyyy");
                    tb_s_date.Value = DateTime.Now.ToString("yyyy-01-01");
                    tb_e_date.Value = DateTime.Now.ToString("yyyy-12-31");
                } else {
                    isnew = false;
                    this.id = id;//记录修改记录的ID
                    show(this.id);
                }

                Session["title"] = "员工假期";
            }
        }

        /// <summary>
        /// 绑定假期类型
        /// </summary>
        private void bind_hd_type(){
            string sql = "select * from t_holiday_set order by sort_id";
            DataTable dt = con.getdatatable(sql, "a");
            ddl_hd_type.DataSource = dt;
            ddl_hd_type.DataTextField = "hd_name";
            ddl_hd_type.DataValueField = "id";
            ddl_hd_type.DataBind();
            // The placeholder item has an empty value and sits at index 0. btnSave_Click rejects
            // an empty SelectedValue, so the user must pick a real type.
            ddl_hd_type.Items.Insert(0, new ListItem("=假期类型=", ""));
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string sqlstr(string s)
        {
            // Each single quote is doubled, so it's becomes it''s inside a quoted SQL literal; a
            // null value becomes an empty string.
            return s == null ? "" : s.Replace("'", "''");
        }

        /// <summary>
        /// 是否为整数
        /// </summary>
        private static bool isint(string s)
        {
            long v;
            // Only an optional sign and digits are accepted, under the invariant culture: "12" and
            // "-3" pass, while "1.5", " 7" and "" fail.
            return long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v);
        }

        /// <summary>
        /// 是否为数字
        /// </summary>
        private static bool isnum(string s)
        {
            decimal v;
            // A sign and a decimal point are allowed, but no thousands separator, exponent or
            // whitespace: "2.5" passes and "1,000" fails.
            return decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v);
        }

        /// <summary>
        /// 如果是修改，显示相应的数据
        /// </summary>
        /// <param name="id"></param>
        private void show(string id)
        {
            // The id is concatenated into the query, so a non-integer id returns early and leaves
            // the form unfilled.
            if (!isint(id)) { return; }
            // The subquery looks up the person's name by per_id; if no person row matches,
            // per_name is DBNull and shows as empty text.
            string strsql = "select id,per_id,(select per_name from t_system_person where per_id=t_person_holiday.per_id) per_name,nian,hd_id,hd_days,hd_times,s_date,e_date,memo from t_person_holiday  where id=" + id;
            SqlDataReader sdr = con.getdatareader(strsql);
            try
            {
                // Only the first row is read; when no row is found, the controls keep whatever
                // they held before.
                if (sdr.Read())
                {
                    tb_per_name.Text = sdr["per_name"].ToString();
                    hd1.Value = sdr["per_id"].ToString();
                    tb_year.Value = sdr["nian"].ToString();
                    ddl_hd_type.SelectedValue = sdr["hd_id"].ToString();
                    tb_limit_day.Text = sdr["hd_days"].ToString();
                    tb_limit_num.Text = sdr["hd_times"].ToString();
                    // DBNull.ToString() gives an empty string, so a null date leaves the box
                    // empty; otherwise the value is cast to DateTime and written as yyyy-MM-dd.
                    tb_s_date.Value = sdr["s_date"].ToString() == null || sdr["s_date"].ToString()=="" ? "" : ((DateTime)(sdr["s_date"])).ToString("yyyy-MM-dd");
                    tb_e_date.Value = sdr["e_date"].ToString() == null || sdr["e_date"].ToString()=="" ? "" : ((DateTime)(sdr["e_date"])).ToString("yyyy-MM-dd");
                    tb_memo.Text = sdr["memo"].ToString();
                }
            }
            finally
            {
                // The reader is closed first and then the shared connection, even if Read, a cast
                // or setting the selected value throws.
                sdr.Close();
                con.sqlcon.Close();
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // The handler stops when any validator on the page has failed.
            if (!Page.IsValid) { return; }
            //验证员工
            string per_name = tb_per_name.Text;
            if (per_name == "")
            {
                ShowMessage("员工不能为空!"); return;
            }
            // The person's id comes from the hidden field, not from the typed name; only the name
            // is checked for emptiness.
            string per_id = hd1.Value;
            
            //验证年度
            string nian = tb_year.Value;
            if (nian == "") {
                ShowMessage("年度不能为空!"); return;
            }

            //验证假期类型
            string hd_id = ddl_hd_type.SelectedValue;
            if (hd_id == "")
            {
                ShowMessage("假期不能为空!");
                return;
            }

            string hd_days = tb_limit_day.Text;
            // Blank day and count limits are stored as 0.
            if (hd_days == "") { hd_days = "0"; }
            string hd_times = tb_limit_num.Text;
            if (hd_times == "") { hd_times = "0"; }

            //验证日期
            if (tb_s_date.Value == "")
            {
                ShowMessage("日期不能为空!");
                return;
            }
            string s_date = tb_s_date.Value;
            string e_date = tb_e_date.Value;
            if (e_date == "")
            {
                ShowMessage("日期不能为空!");
                return;
            }

            string memo = tb_memo.Text;

            // hd_id, hd_days, hd_times and, when editing, id go into the SQL without quotes, so
            // each must parse as a number first. A failure here shows the same message as a failed
            // save.
            if (!isint(hd_id) || !isnum(hd_days) || !isnum(hd_times) || (!isnew && !isint(id)))
            {
                ShowMessage(isnew ? "保存失败...!" : "修改失败...!");
                return;
            }

            if (isnew)
            {//添加
                // Text values are quoted and pass through sqlstr, while numeric values go in bare
                // after the check above.
                sql = "insert into t_person_holiday(per_id,nian,hd_id,hd_days,hd_times,s_date,e_date,memo)  values('" + sqlstr(per_id) + "','" + sqlstr(nian) + "'," + hd_id + "," + hd_days + "," + hd_times + ",'" + sqlstr(s_date) + "','" + sqlstr(e_date) + "','" + sqlstr(memo) + "')";
                try
                {
                    con.executesql(sql);
                    // Switching to edit mode and storing the id means the next click on save
                    // updates this row.
                    isnew = false;
                    // The new row's id is taken as max(id) over the table, read after the insert.
                    this.id = con.sql_excutescan("select max(id) from t_person_holiday").ToString();
                    ShowMessage("保存成功！");
                }
                catch { ShowMessage("保存失败...!"); }

            }
            else
            {
                sql = "update t_person_holiday set per_id='" + sqlstr(per_id) + "',nian='" + sqlstr(nian) + "',hd_id=" + hd_id + ",hd_days=" + hd_days + ",hd_times=" + hd_times + ",s_date='" + sqlstr(s_date) + "',e_date='" + sqlstr(e_date) + "',memo='" + sqlstr(memo) + "'  where id=" + id;
            try
                {
                    // Any exception from executesql is caught and shown as a message, so the page
                    // itself does not fail.
                    con.executesql(sql);
                    ShowMessage("修改成功!");
                }
                catch { ShowMessage("修改失败...!"); }
               
            }
        }
    }
}
