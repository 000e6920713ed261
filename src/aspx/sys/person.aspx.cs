/*
 * Lists the staff of a department and all of its sub-departments in a sortable, paged grid, with
 * search, delete, export and links to an edit dialog. On first load Page_Load takes the department
 * and search terms from the query string and binds. After that, the search button, the sort
 * headers and the Pager control's NavigationClick all end in DataGridDataBind. Search and
 * department values persist in ViewState, while page size and page index persist in Session.
 * DataGridDataBind fills sid through the recursive allid and caches the resulting view under the
 * user's id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.sys
{
    public class person : pagebase
    {
        protected HtmlForm Form1;
        protected Label lblShowMsg;
        protected DropDownList ddl_tj;
        protected TextBox tb_value;
        protected Button btnSearch;
        protected Button btn_export;
        protected Button btn_imp;
        protected GridView gdv;
        protected HtmlInputHidden hdSetValue;
        protected HtmlInputHidden hd_deptid;
        protected HtmlInputHidden hd_deptname;
        protected HtmlInputHidden tbhSelectID;
        protected selraria.modules.Pager Pager1;

        public string msg = "";
        public string url = "";
        csqlcon con = new csqlcon();
        public string condition = "";
        public string sql = "";
        public string sid = "";

        /// <summary>
        /// Column name chosen in ddl_tj for the search, kept in ViewState; it reads as empty when
        /// unset.
        /// </summary>
        public string tj
        {
            get
            {
                object obj = this.ViewState["tj"];
                if (obj == null)
                    return "";
                else
                    return (string)obj;
            }
            set
            {
                this.ViewState["tj"] = value;
            }
        }

        /// <summary>
        /// Search text kept in ViewState; a null assigned from the query string reads back as an
        /// empty string.
        /// </summary>
        public string txtvalue
        {
            get
            {
                object obj = this.ViewState["txtvalue"];
                if (obj == null)
                    return "";
                else
                    return (string)obj;
            }
            set
            {
                this.ViewState["txtvalue"] = value;
            }
        }

        /// <summary>
        /// Page size as text under Session key "page"; it defaults to "10" and is later passed to
        /// int.Parse.
        /// </summary>
        public string rownum
        {
            get
            {
                object obj = Session["page"];
                if (obj == null)
                    return "10";
                else
                    return (string)obj;
            }
            set
            {
                Session["page"] = value;
            }
        }

        /// <summary>
        /// Page index under Session key "CurrentPageIndex"; it defaults to 1 when nothing has been
        /// stored yet.
        /// </summary>
        public int currentPage
        {
            get
            {
                object obj = Session["CurrentPageIndex"];
                if (obj == null)
                    return 1;
                else
                    return (int)obj;
            }
            set
            {
                Session["CurrentPageIndex"] = value;
            }
        }

        /// <summary>
        /// Root department id; it is "-1" when none was given, and that value then goes into the id
        /// list as the only department.
        /// </summary>
        public string deptid
        {
            get
            {
                object obj = this.ViewState["deptid"];
                if (obj == null)
                    return "-1";
                else
                    return (string)obj;
            }
            set
            {
                this.ViewState["deptid"] = value;
            }
        }

        public string deptname
        {
            get
            {
                object obj = this.ViewState["deptname"];
                if (obj == null)
                    return string.Empty;
                else
                    return (string)obj;
            }
            set
            {
                this.ViewState["deptname"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Pager1.NavigationClick += new EventHandler(this.Pager1_NavigationClick);
            if (!this.Page.IsPostBack)
            {
                // The id is accepted only when it is a whole number, optionally negative, such as
                // "12" or "-1". Anything else keeps the default "-1" and the empty name.
                if (Request.Params["deptid"] != null && Request.Params["deptid"].ToString() != "" && Regex.IsMatch(Request.Params["deptid"], "^-?[0-9]+$"))
                {
                    deptid = Request.Params["deptid"];
                    deptname = Request.Params["deptname"];
                    hd_deptid.Value = deptid;
                    hd_deptname.Value = deptname;
                }
                // The name is HTML-encoded before display because it comes straight from the query
                // string.
                lblShowMsg.Text = Server.HtmlEncode(deptname);
                this.tj = Request.Params["tj"];
                txtvalue = Request.Params["value"];
                if (txtvalue != "" && txtvalue != null)
                {
                    tb_value.Text = txtvalue;
                    // Search terms are restored into the controls only when a value was passed.
                    ddl_tj.SelectedValue = this.tj;
                }
                // The initial sort is per_id ascending; gdv_Sorting changes these keys later.
                this.ViewState["SortOrder"] = "per_id";
                this.ViewState["OrderDire"] = "asc";
                this.DataGridDataBind();
            }
        }

        /// <summary>
        /// Turns a comma-separated id string into a normalised list of whole numbers. Blank parts
        /// are skipped, each part is reparsed, and any non-numeric part makes the whole result
        /// empty. For example, " 3, ,07" gives "3,7", while "3,x" gives "".
        /// </summary>
        private static string idlist(string s)
        {
            List<string> ids = new List<string>();
            foreach (string part in (s ?? "").Split(','))
            {
                string t = part.Trim();
                if (t == "")
                    continue;
                long n;
                if (!long.TryParse(t, out n))
                    return "";
                ids.Add(n.ToString());
            }
            return string.Join(",", ids.ToArray());
        }

        private void DelRecord(string str)
        {
            string ids = idlist(str);
            // An empty list, meaning nothing valid was selected, is reported as a failed delete
            // and no SQL runs.
            if (ids == "")
            {
                this.ShowMessage("删除失败!");
                return;
            }
            // Rows whose per_id is 'admin' are excluded from the delete even when they are
            // selected.
            string sql = " delete from t_system_person where id in (" + ids + ") and per_id<>'admin' ";
            try
            {
                con.executesql(sql);
                this.ShowMessage("删除成功!");
            }
            catch
            {
                this.ShowMessage("删除失败!");
            }
        }

        // Paging
        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            // Pager1.msg selects the action. "add" and "modify" only set url for the edit dialog,
            // "del" deletes the checked rows, and any other value is a paging change.
            if (Pager1.msg == "add")
            {
                string id = "";
                // Parameters after the first are joined with "~" instead of "&" because the whole
                // edit address is itself the value of ShowModal's url parameter. deptname is
                // JavaScript-string encoded.
                url = "../ShowModal.aspx?url=sys/person_edit.aspx?id=" + id + "~deptname=" + System.Web.HttpUtility.JavaScriptStringEncode(deptname) + "~deptid=" + deptid;
            }
            else if (Pager1.msg == "del")
            {
                // tbhSelectID holds the checked ids as a comma list, which DelRecord parses
                // through idlist.
                string id = tbhSelectID.Value;
                if (id == "")
                    this.ShowMessage("请选择一条记录!");
                else
                    DelRecord(id);
                // The grid is rebound even when nothing was selected, and then the selection is
                // cleared.
                this.DataGridDataBind();
                tbhSelectID.Value = "";
            }
            else if (Pager1.msg == "modify")
            {
                // hdSetValue holds the single row id set by the onclick script added in
                // gdv_RowDataBound.
                string id = hdSetValue.Value;
                if (id == "")
                {
                    ShowMessage("请选择一条记录!");
                }
                else
                {
                    url = "../ShowModal.aspx?url=sys/person_edit.aspx?id=" + id;
                    hdSetValue.Value = "";
                }
            }
            else
            {
                // Page size and page number are saved to Session first, so DataGridDataBind reads
                // the same values back.
                rownum = Pager1.listRowNum.SelectedValue;
                currentPage = int.Parse(Pager1.ddl_page.SelectedValue);
                Pager1.PageSize = int.Parse(rownum);
                Pager1.CurrentPageIndex = currentPage;
                this.DataGridDataBind();
            }
        }

        /// <summary>
        /// Walks t_system_department depth-first by parent_id and appends every descendant id of
        /// the given id to sid. For example, if 5 has children 7 and 9 and 7 has child 12,
        /// allid("5") yields "7,12,9".
        /// </summary>
        private void allid(string id)
        {
            string sql = "select * from t_system_department where parent_id='" + id + "'";
            System.Data.DataSet ds = con.getdataset(sql);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string childid = ds.Tables[0].Rows[i]["id"].ToString();
                if (sid == "")
                {
                    sid = childid;
                }
                else
                {
                    sid = sid + "," + childid;
                }
                allid(childid);
            }
        }

        private void DataGridDataBind()
        {
            string select;
            // The search column is used only when tj matches a value in ddl_tj's items; otherwise
            // no search filter is added.
            if ((txtvalue == "") || (txtvalue == null) || (ddl_tj.Items.FindByValue(tj) == null))
                select = " ";
            else
                select = " and " + tj + " like '%" + txtvalue.Replace("'", "''") + "%'";

            // After allid the root itself is appended, so the example above gives "7,12,9,5". A
            // department with no children gives just its own id.
            allid(deptid);
            if (sid == "")
            {
                sid = deptid;
            }
            else
            {
                sid = sid + "," + deptid;
            }
            string sql = "select p.id,p.per_id,p.per_name,p.sex,p.duty,p.dept_id,d.dept_name,p.work_time  from t_system_person p,t_system_department d where p.dept_id=d.id and p.dept_id in (" + sid + ") " + select;
            DataView dv = new DataView();
            try
            {
                // A failed query shows a no-data message and returns, leaving the grid as it was;
                // the finally block still closes the connection.
                dv = con.getdataview(sql, "a");
            }
            catch
            {
                this.ShowMessage("没有相关数据!");
                return;
            }
            finally
            {
                con.sqlcon.Close();
            }
            // Builds a sort string such as "per_id asc"; DataView.Sort accepts either case for the
            // direction.
            string sortOrder = this.ViewState["SortOrder"] + " " + this.ViewState["OrderDire"];
            dv.Sort = sortOrder;
            // The pager gets the total row count together with the page size and index before it
            // is applied to gdv.
            Pager1.RecordCount = dv.Count;
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            Pager1.SetPageGridView(gdv);
            gdv.DataSource = dv;
            // DataKeyNames makes each row's id available to gdv_RowDataBound through gdv.DataKeys.
            gdv.DataKeyNames = new string[] { "id" };
            gdv.DataBind();
            // The whole sorted, unpaged view is cached under the user's id with a 20-minute
            // absolute expiry and no sliding expiry. btn_export_Click itself passes no data and
            // only redirects.
            this.Context.Cache.Insert(per.Userid, dv, null, DateTime.Now.AddMinutes(20), TimeSpan.Zero);
        }

        #region Web 窗体设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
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


        protected void btnSearch_Click(object sender, EventArgs e)
        {
            this.tj = ddl_tj.SelectedValue;
            txtvalue = tb_value.Text;
            this.DataGridDataBind();
        }

        protected void btn_export_Click(object sender, EventArgs e)
        {
            Response.Redirect("../ExpExcel.aspx?Tit=人员信息",true);
        }

        /// <summary>
        /// Clicking the current sort column flips its direction, while clicking another column
        /// keeps the existing direction. The first flip from "asc" gives "Desc", and later flips
        /// alternate between "ASC" and "Desc".
        /// </summary>
        protected void gdv_Sorting(object sender, GridViewSortEventArgs e)
        {
            string sortCol = e.SortExpression;
            if (this.ViewState["SortOrder"].ToString() == sortCol)
            {
                if ((string)this.ViewState["OrderDire"] == "Desc")
                    this.ViewState["OrderDire"] = "ASC";
                else
                    this.ViewState["OrderDire"] = "Desc";
            }
            else
            {
                this.ViewState["SortOrder"] = e.SortExpression;
            }
            //改变gridview头的标题 
            foreach (DataControlField col in gdv.Columns)
            {
                // Arrows are stripped from every header first, so only the sorted column shows
                // one.
                col.HeaderText = col.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
                if (col.SortExpression == e.SortExpression)
                {
                    if (this.ViewState["OrderDire"].ToString() == "Desc")
                        col.HeaderText = col.HeaderText + "▼";
                    else
                        col.HeaderText = col.HeaderText + "▲";
                }
            }
            DataGridDataBind();
        }

        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                string id = gdv.DataKeys[e.Row.RowIndex].Value.ToString();
                // A single click runs the client functions with this row's id; a double click
                // opens person_edit.aspx for it.
                e.Row.Attributes.Add("onclick", "chkSelected();OnRowClick('gdv','hdSetValue','" + id + "')");
                string url = "sys/person_edit.aspx";
                e.Row.Attributes.Add("ondblclick", "Ondbclk('" + url + "','" + id + "')");
            }
        }
    }
}
