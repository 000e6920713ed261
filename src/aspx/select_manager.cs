/*
 * Lists the people who hold the role whose t_system_baseinfo info_code is 'manager', within one
 * department and all of its descendant departments, so a user can pick one of them. The root
 * department id comes from the query string on first load and is kept in ViewState. allid walks
 * the department tree recursively and collects the child ids into sid; bindgv then adds the root
 * id, runs the query and binds the grid. The sort column and direction also live in ViewState, so
 * gv_Sorting only updates them and rebinds. Each bound row gets client-side click handlers that
 * pass its person id and name to page script.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace selraria.aspx
{
    public class select_manager : pagebase
    {
        protected HtmlForm form1;
        protected Label lblDepartmentNumber;
        protected Label lblNumber;
        protected Button Button1;
        protected Button btnCancel;
        protected GridView gv;
        protected HtmlInputHidden hd;
        protected HtmlInputHidden tbhSelectName;
        protected HtmlInputHidden tbhSelectID;

        csqlcon con = new csqlcon();

        /// <summary>
        /// The department to search from is kept in ViewState across postbacks. It reads "-1" until
        /// a valid value has been stored.
        /// </summary>
        public string deptid
        {
            set { this.ViewState["id"] = value; }
            get
            {
                Object o = this.ViewState["id"];
                if (o == null) return "-1";
                else return (string)o;
            }
        }
        public string pwdnew = "";
        /// <summary>
        /// This value is kept in ViewState and reads "0" until something sets it.
        /// </summary>
        public string ispwd
        {
            set { this.ViewState["ispwd"] = value; }
            get
            {
                Object o = this.ViewState["ispwd"];
                if (o == null) return "0";
                else return (string)o;
            }
        }
        public string perid = "", pername = "";
        public string sid = "";

        protected void Page_Load(object sender, EventArgs e)
        {

            if (!IsPostBack)
            {
                int deptnum;
                // Only an integer query value is stored; any other value leaves deptid at its "-1"
                // default.
                if (Request.Params["deptid"] != null && Request.Params["deptid"].ToString() != "" && int.TryParse(Request.Params["deptid"].ToString(), out deptnum))
                {
                    deptid = Request.Params["deptid"].ToString();
                }
                // The default sort is per_id ascending; gv_Sorting changes these values on later
                // postbacks.
                ViewState["SortOrder"] = "per_id";
                ViewState["OrderDire"] = "asc";
                bindgv();
            }
        }

        /// <summary>
        /// The walk is depth-first: each child id is appended to sid before its own children are
        /// visited. Example: if root 5 has children 7 and 9, and 9 has child 12, sid becomes
        /// "7,9,12".
        /// </summary>
        private void allid(string id)
        {
            string sql = "select * from t_system_department where parent_id='" + id + "'";
            DataSet ds = con.getdataset(sql);
            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
            {
                string id1 = ds.Tables[0].Rows[j]["id"].ToString();
                if (sid == "")
                {
                    sid = id1;
                }
                else
                {
                    sid = sid + "," + id1;
                }
                allid(id1);
            }
        }

        private void bindgv()
        {
            // sid starts empty on each request, so the tree is collected afresh. The root id goes
            // last, giving "7,9,12,5" in the example above, or just "5" for a department with no
            // children.
            allid(deptid);
            if (sid == "")
            {
                sid = deptid;
            }
            else
            {
                sid = sid + "," + deptid;
            }

            string sql = @"select p.id,p.per_id,p.per_name,p.sex,p.dept_id,p.pwd,d.dept_name 
                         from t_system_person p,t_system_department d where p.dept_id=d.id 
                        and per_id in (select per_id from t_system_role_user where role_id in 
                        (select id from t_system_baseinfo where info_code='manager')) and d.id in (" + sid + ") ";
            DataView dv = new DataView();
            try
            {
                // If the query throws, a message is shown and the grid keeps whatever it rendered
                // last.
                dv = con.getdataview(sql, "a");
            }
            catch
            {
                ShowMessage("没有相关数据!");
                return;
            }

            // The count is taken before sorting, which does not change it.
            lblNumber.Text = dv.Count.ToString();
            string sortExpression = ViewState["SortOrder"] + " " + ViewState["OrderDire"];
            dv.Sort = sortExpression;
            gv.DataSource = dv;
            gv.DataKeyNames = new string[] { "id" };
            gv.DataBind();
        }

        protected void gv_Sorting(object sender, GridViewSortEventArgs e)
        {
            string sortT = e.SortExpression;
            // Clicking the column that is already sorted toggles between "Desc" and "ASC". The
            // initial stored value "asc" is not "Desc", so the first toggle gives "Desc". Clicking
            // a new column keeps the current direction.
            if (ViewState["SortOrder"].ToString() == sortT)
            {
                if ((string)ViewState["OrderDire"] == "Desc")
                    ViewState["OrderDire"] = "ASC";
                else
                    ViewState["OrderDire"] = "Desc";
            }
            else
            {
                ViewState["SortOrder"] = e.SortExpression;
            }
            foreach (DataControlField dcf in gv.Columns)
            {
                // The arrows are stripped from every header first, so only the sorted column shows
                // one.
                dcf.HeaderText = dcf.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
                if (dcf.SortExpression == e.SortExpression)
                {
                    if (ViewState["OrderDire"].ToString() == "Desc")
                        dcf.HeaderText = dcf.HeaderText + "▼";
                    else
                        dcf.HeaderText = dcf.HeaderText + "▲";
                }
            }
            bindgv();
        }
        protected void gv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                string uid = gv.DataKeys[e.Row.RowIndex].Value.ToString();
                // The person id and name are read from the first two rendered cells, so they
                // depend on the grid's column order. These fields end up holding the last row's
                // values.
                perid = e.Row.Cells[0].Text;
                pername = e.Row.Cells[1].Text;

                // Each value is escaped before it is placed inside the quoted JavaScript
                // arguments.
                string jsperid = JsString(perid);
                string jspername = JsString(pername);
                string jsuid = JsString(uid);

                // A single click passes the person to sel and marks the row through OnRowClick
                // with the row's key.
                e.Row.Attributes.Add("onclick", "javascript:sel('" + jsperid + "','" + jspername + "');OnRowClick('gv','hd','" + jsuid + "')");

                //双击选人并关闭
                e.Row.Attributes.Add("ondblclick", "javascript:sel('" + jsperid + "','" + jspername + "');window.top.close();");
            }
        }

        private static string JsString(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s ?? "")
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.')
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            return sb.ToString();
        }
    }
}
