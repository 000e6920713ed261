/*
 * Lists the people of a department in a paged, sortable GridView, with an optional LIKE filter on
 * one column chosen from ddl_tj. Unless flag is "1", the list also covers every descendant
 * department. The department id, name and flag, and the filter, arrive in the query string on
 * first load and are kept in ViewState. Page size and page index live in Session under keys that
 * select_mul_per also uses. First load, pager clicks, searches and sorts all end in
 * DataGridDataBind, which collects department ids, queries, sorts, sets up Pager1, binds the grid
 * and caches the view for the current user.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.Web.UI.WebControls;

namespace selraria.aspx.kq
{
    public class person : pagebase
    {
        protected HtmlForm Form1;
        protected System.Web.UI.WebControls.Label lblShowMsg;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.DropDownList ddl_tj;
        protected System.Web.UI.WebControls.TextBox tb_value;
        protected System.Web.UI.WebControls.Button btnSearch;
        protected System.Web.UI.WebControls.GridView gdv;
        protected selraria.modules.Pager Pager1;
        protected HtmlInputHidden hdSetValue;
        protected HtmlInputHidden hd_deptid;
        protected HtmlInputHidden hd_deptname;
        protected HtmlInputHidden tbhSelectID;

        public string msg = "";
        public string url = "";
        public string condition = "";
        public string sql = "";
        public string sid = "";

        //type 是类型值 编辑部门树：2,条件查询部门树：1
        public string flag
        {
            // Reads "0" when unset. DataGridDataBind tests only for "1", which limits the list to
            // the department itself; any other value adds the department's descendants.
            get
            {
                object obj = ViewState["flag"];
                if (obj == null) return "0";
                else return (string)obj;
            }
            set
            {
                ViewState["flag"] = value;
            }
        }
        //查询类型
        public string tj
        {
            get
            {
                object obj = ViewState["tj"];
                if (obj == null) return "";
                else return (string)obj;
            }
            set
            {
                ViewState["tj"] = value;
            }
        }

        //查询的字符串
        public string txtvalue
        {
            get
            {
                object obj = ViewState["txtvalue"];
                if (obj == null) return "";
                else return (string)obj;
            }
            set
            {
                ViewState["txtvalue"] = value;
            }
        }
        /// <summary>
        /// Stored as a string and parsed with int.Parse when used. The Session key "page" is shared
        /// with select_mul_per, so a page size chosen there carries over here within the same
        /// session.
        /// </summary>
        public string rownum
        {
            //控制页面的行数
            get
            {
                object obj = Session["page"];
                if (obj == null) return "10";
                else return (string)obj;
            }
            set
            {
                Session["page"] = value;
            }
        }
        /// <summary>
        /// The Session key "CurrentPageIndex" is also shared with select_mul_per, and it reads 1
        /// until a pager click sets it.
        /// </summary>
        public int currentPage//定义当前页
        {
            get
            {
                object obj = Session["CurrentPageIndex"];
                if (obj == null) return 1;
                else return (int)obj;
            }
            set
            {
                Session["CurrentPageIndex"] = value;
            }
        }
        //部门树传入的部门ID
        public string deptid
        {
            // Reads "-1" when no department was passed; DataGridDataBind also turns any
            // non-numeric value into "-1".
            get
            {
                object obj = ViewState["deptid"];
                if (obj == null) return "-1";
                else return (string)obj;
            }
            set
            {
                ViewState["deptid"] = value;
            }
        }

        //部门树传入的部门名称

        public string deptname
        {
            get
            {
                object obj = ViewState["deptname"];
                if (obj == null) return string.Empty;
                else return (string)obj;
            }
            set
            {
                ViewState["deptname"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Event wiring isn't kept between requests, so the handler is attached on every load;
            // without it, pager clicks would never reach Pager1_NavigationClick.
            Pager1.NavigationClick += new EventHandler(Pager1_NavigationClick); //绑定翻页控件事件
            Pager1.btn_add.Visible = false;
            Pager1.btn_del.Visible = false;
            Pager1.btn_modify.Visible = false;
            Pager1.lb_num.Visible = false;
            Pager1.btn_Cancel.Visible = false;
            Pager1.btn_Save.Visible = false;
            Pager1.btnFirstPage.Visible = false;
            Pager1.btnLastPage.Visible = false;
            if (!this.Page.IsPostBack)//判断页面是第一次装入
            {
                // Department values are taken only when deptid is present and not empty; otherwise
                // deptid stays "-1" and flag stays "0".
                if (Request.Params["deptid"] != null && Request.Params["deptid"].ToString() != "")
                {
                    deptid = Request.Params["deptid"];
                    deptname = Request.Params["deptname"];
                    flag = Request.Params["flag"];
                    hd_deptid.Value = deptid;
                    hd_deptname.Value = deptname;
                }


                // The department name comes from the query string, so it is HTML-encoded before it
                // is shown.
                lblShowMsg.Text = Server.HtmlEncode(deptname);
                this.tj = Request.Params["tj"];
                txtvalue = Request.Params["value"];



                // The filter controls are filled in only when a search value came in the query
                // string.
                if (txtvalue != "" && txtvalue != null)
                {
                    tb_value.Text = txtvalue;
                    ddl_tj.SelectedValue = tj;
                }


                // gdv_Sorting reads both keys as strings, so they must exist before the first sort
                // event. Lowercase "asc" doesn't equal "Desc", so the first click on per_id
                // switches to Desc.
                this.ViewState["SortOrder"] = "per_id";
                this.ViewState["OrderDire"] = "asc";
                DataGridDataBind();

            }
        }

        /// <summary>
        /// 翻页控件事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            // The pager's own lists are written to Session first, so DataGridDataBind reads back
            // the same size and index; int.Parse expects both lists to hold numbers.
            rownum = Pager1.listRowNum.SelectedValue;
            currentPage = int.Parse(Pager1.ddl_page.SelectedValue);
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            DataGridDataBind();
        }

        /// <summary>
        /// Depth-first walk that adds each child's id to sid and then recurses into that child.
        /// Example: department 5 has children 7 and 9, and 7 has child 12, so sid becomes "7,12,9".
        /// sid is never cleared here; it starts empty because each request gets a new page object.
        /// </summary>
        private void allid(string id)
        {
            // id is either the number or "-1" that DataGridDataBind has already checked, or an id
            // read back from the department table.
            string strsql = "select * from t_system_department where parent_id='" + id + "'";
            System.Data.DataSet ds = con.getdataset(strsql);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string id1 = ds.Tables[0].Rows[i]["id"].ToString();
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
        /// <summary>
        /// 装载数据
        /// </summary>
        private void DataGridDataBind()
        {
            string conn;

            string txtvalue = this.txtvalue;
            // A column name goes into the SQL only if it matches one of ddl_tj's item values, and
            // the search text has its quotes doubled. Example: tj "per_name" and text "li" give "
            // and per_name like '%li%'".
            if (txtvalue == String.Empty || txtvalue == null || !isSearchField(tj)) conn = " "; else conn = " and " + tj + " like '%" + txtvalue.Replace("'", "''") + "%'";
            string dept = deptid;
            long deptNumber;
            if (!long.TryParse(dept, out deptNumber)) dept = "-1";
            // With flag "1" only the department itself is used. Otherwise its descendants come
            // first and the department is appended, e.g. "7,12,9,5"; a leaf department or -1
            // leaves just that one id.
            if (flag == "1")
            {
                sid = dept;
            }
            else
            {
                allid(dept);
                if (sid == "")
                {
                    sid = dept;
                }
                else
                {
                    sid = sid + "," + dept;
                }
            }

            string strsql = "select p.id,p.per_id,p.per_name,p.sex,p.duty,p.dept_id,d.dept_name,p.work_time,p.duty_type  from t_system_person p,t_system_department d where p.dept_id=d.id and p.dept_id in ("+sid+") " + conn + "";
            System.Data.DataView dv = new DataView();
            try
            {
                dv = con.getdataview(strsql, "a");
            }
            catch
            {
                // A failing query shows a failure and leaves the grid as it was.
                ShowMessage("查询失败!");
                return;
            }
            // Builds DataView.Sort from the two ViewState keys, e.g. "per_id asc", or "dept_name
            // Desc" after sorting.
            string strsort = ((string)ViewState["SortOrder"]) + " " + ((string)ViewState["OrderDire"]);
            dv.Sort = strsort;
            // The pager gets the record count, size and index before it is handed the grid, and
            // before the grid is bound.
            Pager1.RecordCount = dv.Count;
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            Pager1.SetPageGridView(gdv);
            gdv.DataSource = dv;
            // With "id" as the key, gdv_RowDataBound can read each row's id from DataKeys.
            gdv.DataKeyNames = new string[] { "id" };
            gdv.DataBind();
            // The sorted view is cached under the user's id with an absolute expiry of 20 minutes;
            // TimeSpan.Zero means no sliding expiry, and Insert replaces any earlier entry for
            // that user.
            this.Context.Cache.Insert(per.Userid, dv, null, DateTime.Now.AddMinutes(20), TimeSpan.Zero);
        }

        private bool isSearchField(string field)
        {
            // True only for a non-empty value that is also the value of an item in ddl_tj.
            return !string.IsNullOrEmpty(field) && ddl_tj.Items.FindByValue(field) != null;
        }

        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent, which is empty, runs before the base class's OnInit.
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
        ///条件查询按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            // The chosen column and text are stored in ViewState, so later pager clicks and sorts
            // rebind with the same filter.
            tj = ddl_tj.SelectedValue;
            txtvalue = tb_value.Text;
            DataGridDataBind();
        }

        protected void btn_export_Click(object sender, EventArgs e)
        {
            // Passing true ends the current response after the redirect.
            Response.Redirect("../ExpExcel.aspx?Tit=人员信息",true);
        }

        /// <summary>
        /// 列头排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void gdv_Sorting(object sender, GridViewSortEventArgs e)
        {
            // Clicking the current sort column flips the direction; a different column becomes the
            // sort key and keeps the current direction. Example: per_id asc, then per_id gives
            // Desc, and clicking it again gives ASC.
            string strsortorder = e.SortExpression;
            if (ViewState["SortOrder"].ToString() == strsortorder)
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
            foreach (DataControlField column in gdv.Columns)
            {
                // Every header loses its old ▼ or ▲ first, so only the clicked column shows a
                // marker.
                column.HeaderText = column.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
                if (column.SortExpression == e.SortExpression)
                {
                    if (this.ViewState["OrderDire"].ToString() == "Desc")
                        column.HeaderText = column.HeaderText + "▼";
                    else
                        column.HeaderText = column.HeaderText + "▲";
                }
            }
            DataGridDataBind();
        }
        /// <summary>
        ///  绑定数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Each data row gets a client click that calls selected() and OnRowClick with the
                // grid id, the hdSetValue field and that row's key.
                string id = gdv.DataKeys[e.Row.RowIndex].Value.ToString();
                e.Row.Attributes.Add("onclick", "selected();OnRowClick('gdv','hdSetValue','" + id + "')");
            }
        }
    }
}
