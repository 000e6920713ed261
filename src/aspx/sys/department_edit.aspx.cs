/*
 * Adds or edits one department in t_system_department. The first request reads id and action from
 * the query string. For action=add, id names the parent, and only the parent's name and id are
 * filled in. Otherwise id names the department itself, and its name, sort order and parent are
 * loaded. deptid and isnew are kept in ViewState so that the save handler on postback knows
 * whether to insert or update, using the parent id held in hd_dept_id.
 */
namespace selraria.aspx.sys
{
    using System;
    using System.Data.SqlClient;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class department_edit : pagebase
    {
        private csqlcon con = new csqlcon();
        protected HtmlForm Form1;
        protected Button btn_dept;
        protected Button btnsave;
        protected HtmlInputHidden hd_dept_id;
        protected Label Label1;
        protected Label Label2;
        protected Label Label3;
        protected Label lbl_sort_id;
        public string msg;
        protected RequiredFieldValidator RequiredFieldValidator1;
        private string sql;
        protected TextBox tbDeptName;
        protected TextBox tbUpperDeptName;
        protected TextBox txt_sort_id;

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        protected void btnsave_Click(object sender, EventArgs e)
        {
            string deptname = this.tbDeptName.Text;
            string sortid = this.txt_sort_id.Text;
            string parentid = this.hd_dept_id.Value;
            // An empty parent means a top-level department, and 0 is the parent_id from which the
            // department tree starts.
            if ((parentid == "") || (parentid == null))
            {
                parentid = "0";
            }
            if (this.isnew)
            {
                // When adding, an existing department with the same name stops the save with a
                // message, and the connection is closed before returning.
                SqlDataReader dr = this.con.getdatareader("select id from t_system_department where dept_name='" + SqlText(deptname) + "'");
                if (dr.Read())
                {
                    base.ShowMessage("部门名称已存在!");
                    dr.Close();
                    this.con.sqlcon.Close();
                    return;
                }
                dr.Close();
                this.con.sqlcon.Close();
                // sort_id and parent_id are written as quoted text, so whatever the text boxes
                // hold is passed to the database for conversion.
                this.sql = "insert into t_system_department(parent_id,dept_name,sort_id) values('" + SqlText(parentid) + "','" + SqlText(deptname) + "','" + SqlText(sortid) + "')";
            }
            else
            {
                // On edit, the department keeps its id from ViewState and can be moved under a
                // different parent through hd_dept_id.
                this.sql = "update t_system_department set dept_name='" + SqlText(deptname) + "',parent_id='" + SqlText(parentid) + "',sort_id='" + SqlText(sortid) + "' where id='" + SqlText(this.deptid) + "'";
            }
            try
            {
                this.con.executesql(this.sql);
                // On success, the script alerts and closes the top window. On failure, the alert
                // script is only stored in msg. finally closes the connection in both cases.
                base.JavaScript_msg("alert('保存成功!');window.top.close();");
            }
            catch
            {
                this.msg = "alert('保存失败！')";
            }
            finally
            {
                this.con.sqlcon.Close();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                this.deptid = this.Page.Request.QueryString["id"];
                if (this.Page.Request.QueryString["action"] == "add")
                {
                    this.isnew = true;
                    // When no row matches, for example when id is missing, the parent fields stay
                    // empty and saving creates a top-level department.
                    SqlDataReader dr = this.con.getdatareader("select * from t_system_department where id='" + SqlText(this.deptid) + "'");
                    if (dr.Read())
                    {
                        this.tbUpperDeptName.Text = dr["dept_name"].ToString();
                        this.hd_dept_id.Value = dr["id"].ToString();
                    }
                    else
                    {
                        this.tbUpperDeptName.Text = "";
                        this.hd_dept_id.Value = "";
                    }
                    dr.Close();
                    this.con.sqlcon.Close();
                }
                else
                {
                    this.isnew = false;
                    // The subquery fetches the parent's name. It is null for a top-level
                    // department, which shows as an empty text box.
                    this.sql = "select a.id,a.dept_name,a.parent_id,(select dept_name from t_system_department  where id=a.parent_id) parent_name,sort_id from t_system_department a where a.id='" + SqlText(this.deptid) + "'";
                    SqlDataReader dr1 = this.con.getdatareader(this.sql);
                    if (dr1.Read())
                    {
                        this.tbDeptName.Text = dr1["dept_name"].ToString();
                        this.txt_sort_id.Text = dr1["sort_id"].ToString();
                        this.tbUpperDeptName.Text = dr1["parent_name"].ToString();
                        this.hd_dept_id.Value = dr1["parent_id"].ToString();
                    }
                    dr1.Close();
                    this.con.sqlcon.Close();
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

        public string deptid
        {
            get
            {
                object obj = this.ViewState["deptid"];
                if (obj == null)
                {
                    return string.Empty;
                }
                return (string)obj;
            }
            set
            {
                this.ViewState["deptid"] = value;
            }
        }

        /// <summary>
        /// Defaults to true when ViewState holds nothing, so a postback without a stored value is
        /// treated as an add.
        /// </summary>
        public bool isnew
        {
            get
            {
                object obj = this.ViewState["isnew"];
                if (obj == null)
                {
                    return true;
                }
                return (bool)obj;
            }
            set
            {
                this.ViewState["isnew"] = value;
            }
        }
    }
}
