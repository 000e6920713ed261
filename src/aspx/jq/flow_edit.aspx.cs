/*
 * Edits one row of t_flow_define, which ties a flow, a current role and a current approval state
 * to a next id, a condition and a sort order. On the first request Page_Load fills the three
 * dropdowns from t_system_baseinfo and preselects the flow from the flowid parameter. When the
 * query string carries an id, show loads that row; otherwise the page is in insert mode. The mode
 * and id are kept in ViewState so they survive postbacks, and btnSave_Click reads them to choose
 * between a parameterised insert and update through the page's csqlcon instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace selraria.aspx.jq
{
    public class flow_edit : pagebase
    {
        protected HtmlForm form1;
        protected Button btnSave;
        protected Button Button1;
        protected Label Label3;
        protected DropDownList ddl_flow;
        protected Label Label1;
        protected DropDownList ddl_cur_state;
        protected Label Label6;
        protected DropDownList ddl_cur_role;
        protected Label Label4;
        protected TextBox tb_next_id;
        protected Label lb;
        protected TextBox tb_condition;
        protected Label Label2;
        protected TextBox tb_sortid;

        /// <summary>
        /// One connection wrapper for the page; show has to close its connection itself because
        /// getdatareader returns with it still open.
        /// </summary>
        csqlcon con = new csqlcon();
        /// <summary>
        /// True when saving should insert a new row. It is kept in ViewState so the choice made on
        /// the first request holds across postbacks, and it reads false when never set.
        /// </summary>
        public bool isnew
        {
            get
            {
                object pobj = this.ViewState["isnew"];
                if (pobj == null)
                    return false;
                else
                    return (bool)pobj;
            }
            set
            {
                this.ViewState["isnew"] = value;
            }
        }
        /// <summary>
        /// Key of the row being edited, taken from the query string; an empty string in insert mode
        /// or when never set.
        /// </summary>
        public string id
        {
            get
            {
                object pobj = this.ViewState["id"];
                if (pobj == null)
                    return "";
                else
                    return (string)pobj;
            }
            set
            {
                this.ViewState["id"] = value;
            }
        }
        /// <summary>
        /// Flow id passed in as the flowid parameter. It reads "0" when ViewState holds nothing,
        /// which includes the case where the parameter was missing and null was stored.
        /// </summary>
        public string flowid
        {
            get
            {
                object pobj = this.ViewState["flowid"];
                if (pobj == null)
                    return "0";
                else
                    return (string)pobj;
            }
            set
            {
                this.ViewState["flowid"] = value;
            }
        }

        public string url = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request; on postbacks the dropdowns and text boxes keep their
            // posted values.
            if (!IsPostBack)
            {
                //没修改权限
                if (getIfModify() == 0)
                {
                    btnSave.Enabled = false;
                }
                // The lists are bound before any SelectedValue is set, so the preset flow and the
                // values loaded by show can match existing items.
                bind_approve_state();
                bind_role();
                bind_flow_type();
                flowid = Request.Params["flowid"];
                
                ddl_flow.SelectedValue = flowid;
                string id_str = this.Page.Request.QueryString["id"];
                // A missing or empty id selects insert mode; any other value is treated as the key
                // of an existing row.
                if (id_str == "" || id_str == null)
                {
                    this.isnew = true;
                   this. id = "";
                }
                else
                {
                    this.isnew = false;
                    id = id_str;
                    show(id);
                }
            }
        }

        //绑定审批状态
        private void bind_approve_state()
        {
            string sql = "select * from t_system_baseinfo where info_type='审批状态' order by sort_id ";
            DataTable dt = con.getdatatable(sql, "a");
            ddl_cur_state.DataSource = dt;
            ddl_cur_state.DataTextField = "info_name";
            ddl_cur_state.DataValueField = "info_code";
            ddl_cur_state.DataBind();
            // The placeholder has an empty value, so saving without choosing a state stores an
            // empty string.
            ddl_cur_state.Items.Insert(0, new ListItem("=审批状态=", ""));
        }
        //绑定角色
        private void bind_role()
        {
            string sql = "select * from t_system_baseinfo where info_type='角色类型' order by sort_id ";
            DataTable dt = con.getdatatable(sql, "a");
            ddl_cur_role.DataSource = dt;
            ddl_cur_role.DataTextField = "info_name";
            ddl_cur_role.DataValueField = "id";
            // Roles are keyed by their row id, while approval states use info_code, so cur_role
            // and cur_approve_state hold different kinds of key.
            ddl_cur_role.DataBind();
            ddl_cur_role.Items.Insert(0, new ListItem("=角色类型=", ""));
        }
        //绑定审批流程
        private void bind_flow_type()
        {
            string sql = "select id,info_name from t_system_baseinfo where info_type='审批流程' order by sort_id ";
            DataTable dt = con.getdatatable(sql, "a");
            ddl_flow.DataSource = dt;
            ddl_flow.DataTextField = "info_name";
            ddl_flow.DataValueField = "id";
            ddl_flow.DataBind();
            // The flow placeholder uses "-1" rather than an empty string.
            ddl_flow.Items.Insert(0, new ListItem("=选择流程=", "-1"));
        }
        //显示详细
        private void show(string id)
        {
            string sql = "select id,condition,sort_id,flow_id,cur_role,cur_approve_state,next_id from t_flow_define  where id=@id";
            // The reader keeps con.sqlcon open, so the reader and then the connection are closed
            // below before returning. If no row matches, the controls keep their current values.
            SqlDataReader dr = con.getdatareader(sql, new SqlParameter("@id", id));
            if (dr.Read())
            {
                tb_condition.Text = dr["condition"].ToString();
                tb_sortid.Text = dr["sort_id"].ToString();
                ddl_flow.SelectedValue = dr["flow_id"].ToString();
                ddl_cur_role.SelectedValue = dr["cur_role"].ToString();
                ddl_cur_state.SelectedValue =dr["cur_approve_state"].ToString();
                tb_next_id.Text = dr["next_id"].ToString();
            }
            dr.Close();
            con.sqlcon.Close();
        }

        string sql = "";
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // This local hides the ViewState-backed flowid property, so the flow saved is whatever
            // the dropdown shows now.
            string flowid = ddl_flow.SelectedValue;
            string cur_state = ddl_cur_state.SelectedValue;
            string cur_role = ddl_cur_role.SelectedValue;
            string condition = tb_condition.Text;
            string next_id = tb_next_id.Text;
            string sort_id =tb_sortid.Text;
            // A blank sort order is saved as 0.
            if (sort_id == "")
            {
                sort_id = "0";
            }
            if (this.isnew)
            {
                this.sql = "insert into t_flow_define(condition,sort_id,flow_id,cur_role,cur_approve_state,next_id) values(@condition,@sort_id,@flow_id,@cur_role,@cur_state,@next_id)";
                try
                {
                    con.executesql(sql, new SqlParameter("@condition", condition), new SqlParameter("@sort_id", sort_id), new SqlParameter("@flow_id", flowid), new SqlParameter("@cur_role", cur_role), new SqlParameter("@cur_state", cur_state), new SqlParameter("@next_id", next_id));
                    ShowMessage("保存成功!");
                    // Clearing isnew makes any further save on this page take the update branch.
                    this.isnew = false;
                }
                catch
                {
                    // Any exception from the insert is reported only as this message; the error
                    // itself is discarded.
                    ShowMessage("保存失败!");
                }
            }
            else
            {
                this.sql = "update t_flow_define set flow_id=@flow_id,cur_role=@cur_role,cur_approve_state=@cur_state,next_id=@next_id,condition=@condition,sort_id=@sort_id  where id=@id";
                try
                {
                    con.executesql(sql, new SqlParameter("@flow_id", flowid), new SqlParameter("@cur_role", cur_role), new SqlParameter("@cur_state", cur_state), new SqlParameter("@next_id", next_id), new SqlParameter("@condition", condition), new SqlParameter("@sort_id", sort_id), new SqlParameter("@id", id));
                    ShowMessage("修改成功!");
                }
                catch
                {
                    ShowMessage("修改失败!");
                }
            }
        }
    }
}
