/*
 * Takes a holiday name, a start date, an end date and a memo, and saves one t_kq_feast row for
 * every calendar day in that range within one SQL batch. On first load it disables saving when
 * getIfModify() returns 0, and it focuses the name box when the query string has no id.
 * btnSave_Click checks the two dates, builds a transaction with one insert per day, and runs it
 * through csqlcon. btn_continue_Click clears the form for another entry. isnew and id are kept in
 * ViewState so they survive postbacks.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace selraria.aspx.kq
{
    public class feast_edit : pagebase
    {
        protected HtmlForm form1;
        protected Button btn_continue;
        protected Button btnSave;
        protected Button Button1;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Label Label2;
        protected TextBox tb_feast_name;
        protected Label Label4;
        protected HtmlInputText txtsdate;
        protected Label Label1;
        protected HtmlInputText txtedate;
        protected Label Label3;
        protected TextBox tb_memo;
        protected HtmlInputHidden hd_id;

        private csqlcon con = new csqlcon();
        public string url = "";
        /// <summary>
        /// Reads false until something sets it; because it lives in ViewState, it lasts only across
        /// postbacks of this page.
        /// </summary>
        public bool isnew
        {
            get
            {
                object obj = ViewState["isnew"];
                if (obj == null) return false;
                else return (bool)obj;
            }
            set
            {
                ViewState["isnew"] = value;
            }
        }
        /// <summary>
        /// Reads as an empty string until it is set, and btn_continue_Click sets it back to empty.
        /// </summary>
        public string id
        {
            get
            {
                object obj = ViewState["id"];
                if (obj == null) return string.Empty;
                else return (string)obj;
            }
            set
            {
                ViewState["id"] = value;
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                // The check runs only on first render; on later postbacks the button keeps the
                // state it was given then.
                if (getIfModify() == 0)
                {
                    btnSave.Enabled = false;
                }
                // This local hides the id property; only the raw query string is tested here.
                string id = this.Page.Request.QueryString["id"];
                if (id == "" || id == null)
                {
                    tb_feast_name.Focus();
                }

            }
        }
        string sql = "";
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSave_Click(object sender, EventArgs e)
        {

            // Values are taken as typed; the name and memo have their single quotes doubled only
            // when they are put into the SQL text.
            string Fname = tb_feast_name.Text;
            string Sdate =txtsdate.Value;
            string Edate = txtedate.Value;
            string memo = tb_memo.Text;

            // An empty or unreadable date, or an end before the start, saves nothing.
            DateTime emp_begin_time, emp_end_time;
            if (!DateTime.TryParse(Sdate, out emp_begin_time) || !DateTime.TryParse(Edate, out emp_end_time) || emp_end_time < emp_begin_time)
            {
                ShowMessage("请输入正确的起止日期!");
                return;
            }
            System.TimeSpan ts = emp_end_time - emp_begin_time;
            // Days counts whole days, so 1st to 3rd gives 2 and the loop writes 3 rows.
            int TotalDay = ts.Days;
            // XACT_ABORT ON makes a run-time error in any insert abort and roll back the whole
            // transaction, so a date range is stored completely or not at all.
            sql = "Set XACT_ABORT ON begin tran ";
            for (int i = 0; i <= TotalDay; i++)
            {
                // The date goes into the SQL text through DateTime's default string form, so the
                // server receives it in the current culture's date format.
                DateTime emp_date = emp_begin_time.AddDays(i);
                sql = sql + " insert into t_kq_feast(feast_name,feast_date,memo) values('"+Fname.Replace("'", "''")+"','"+emp_date+"','"+memo.Replace("'", "''")+"') ";
            }

            // @@ERROR reflects only the statement just before it, which is the last insert;
            // earlier failures are already handled by XACT_ABORT.
            sql = sql + " if(@@ERROR<>0) begin rollback tran return end commit tran ";
            // A database error while running the batch shows the failure message instead of
            // reaching the user as an exception.
            try
            {
                con.executesql(sql);
                ShowMessage("保存成功!");
            }
            catch
            {
                ShowMessage("保存失败!");
            }
             
        }

        /// <summary>
        /// Only clears the inputs and marks the page as a new entry; nothing is saved or deleted.
        /// </summary>
        protected void btn_continue_Click(object sender, EventArgs e)
        {
            isnew = true;
            id = "";
            tb_feast_name.Text = "";
            txtsdate.Value = "";
            txtedate.Value = "";
            tb_memo.Text = "";
            tb_feast_name.Focus();
        }
    }
}
