/*
 * Lists users other than admin, with their departments, in a sortable paged GridView, with an
 * optional search on the column chosen in ddl_tj. The search column and text (tj, txtvalue) and
 * the sort column and direction are kept in ViewState. Page size and index are kept in Session
 * under "page" and "CurrentPageIndex", which are shared with other pages in the same session.
 * Every search, sort or page change goes through DataGridDataBind, which rebuilds the query from
 * this state. Clicking a row opens a page for that user in the right-hand frame.
 */
namespace selraria.aspx.sys
{
    using System;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using selraria.modules;

    public class userlist : pagebase
    {
        protected Button btnSearch;
        private csqlcon con = new csqlcon();
        protected DropDownList ddl_tj;
        protected HtmlForm Form1;
        protected GridView gdv;
        protected HtmlInputHidden hdnItemIndex;
        protected HtmlGenericControl Div1;
        protected Pager Pager1;
        private string swhere = "";
        protected TextBox tb_value;

        private void DataGridDataBind()
        {
            DataView dv;
            string SortExpr;
            // The filter is applied only when there is search text and tj equals a value in
            // ddl_tj, because tj is placed in the SQL as a column name.
            if ((this.txtvalue == "") || (this.txtvalue == null) || (this.ddl_tj.Items.FindByValue(this.tj) == null))
            {
                this.swhere = " ";
            }
            else
            {
                // Single quotes in the text are doubled, but % and _ still act as LIKE wildcards.
                // For example, tj per_name with text 张 gives " and per_name like '%张%'".
                this.swhere = " and " + this.tj + " like '%" + this.txtvalue.Replace("'", "''") + "%'";
            }
            string sql = " select p.id,p.per_id,p.per_name,d.dept_name  from t_system_person p,t_system_department d where p.dept_id=d.id and p.per_id<>'admin' " + this.swhere;
            dv = new DataView();
            try
            {
                dv = this.con.getdataview(sql, "a");
            }
            catch
            {
                base.ShowMessage("没有相关数据!");
                return;
            }
            // For example, SortOrder "id" and OrderDire "asc " give "id asc ".
            SortExpr = ((string)base.ViewState["SortOrder"]) + " " + ((string)base.ViewState["OrderDire"]);
            dv.Sort = SortExpr;
            this.Pager1.RecordCount = dv.Count;
            // rownum defaults to "10" when the session holds nothing.
            this.Pager1.PageSize = int.Parse(this.rownum);
            this.Pager1.CurrentPageIndex = this.currentPage;
            this.Pager1.SetPageGridView(this.gdv);
            this.gdv.DataSource = dv;
            this.gdv.DataKeyNames = new string[] { "per_id" };
            this.gdv.DataBind();
        }

        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                string UserID = this.gdv.DataKeys[e.Row.RowIndex].Value.ToString();
                // When opened from frm_power_query.aspx, the row leads to powerlist.aspx;
                // otherwise it leads to userright.aspx. USERID is the row's per_id data key.
                if (this.Page.Request.QueryString["FromPage"] == "frm_power_query.aspx")
                {
                    e.Row.Attributes.Add("onclick", "OnTRClick('gdv','hdnItemIndex','',parent.frames.rightFrame,'powerlist.aspx?FromPage=frm_Power_Query.aspx&USERID=" + UserID + "')");
                }
                else
                {

                    e.Row.Attributes.Add("onclick", "OnTRClick('gdv','hdnItemIndex','',parent.frames.rightFrame,'userright.aspx?FromPage=frm_user_right.aspx&USERID=" + UserID + "')");
                }
            }
        }

        protected void gdv_Sorting(object sender, GridViewSortEventArgs e)
        {
            string SortOrder = e.SortExpression;
            // Clicking the current sort column flips the direction. Clicking another column
            // changes only the column and keeps the current direction. For example, from the
            // initial "asc ", a click on id gives "Desc", and a click on per_name after that sorts
            // per_name Desc.
            if (this.ViewState["SortOrder"].ToString() == SortOrder)
            {
                if (((string)this.ViewState["OrderDire"]) == "Desc")
                {

                    this.ViewState["OrderDire"] = "ASC";
                }
                else
                {
                    this.ViewState["OrderDire"] = "Desc";
                }
            }
            else
            {
                this.ViewState["SortOrder"] = e.SortExpression;
            }
            foreach (DataControlField f in this.gdv.Columns)
            {
                // Arrows are removed from all headers before the sorted column gets ▼ for Desc or
                // ▲ otherwise.
                f.HeaderText = f.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
                if (f.SortExpression == e.SortExpression)
                {
                    if (this.ViewState["OrderDire"].ToString() == "Desc")
                    {
                        f.HeaderText = f.HeaderText + "▼";
                    }
                    else
                    {
                        f.HeaderText = f.HeaderText + "▲";
                    }
                }
            }
            this.DataGridDataBind();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The handler is attached on every request because event subscriptions are not kept
            // between requests.
            this.Pager1.NavigationClick += new EventHandler(this.Pager1_NavigationClick);
            this.Pager1.btnFirstPage.Visible = false;
            this.Pager1.btnLastPage.Visible = false;
            this.Pager1.btn_add.Visible = false;
            this.Pager1.listRowNum.Visible = false;
            this.Pager1.btn_del.Visible = false;
            this.Pager1.btn_modify.Visible = false;
            this.Pager1.lb_num.Visible = false;
            if (!base.IsPostBack)
            {
                // tj and value can arrive in the query string to open the page already filtered.
                // Setting ddl_tj.SelectedValue to a value that is not in its list throws.
                this.tj = base.Request.Params["tj"];
                this.txtvalue = base.Request.Params["value"];
                if (((this.txtvalue != "") && (this.txtvalue != null)))
                {
                    this.tb_value.Text = this.txtvalue;
                    this.ddl_tj.SelectedValue = this.tj;
                }
                // These values must be set before the first bind, because gdv_Sorting calls
                // ToString on SortOrder and would throw on null.
                this.ViewState["SortOrder"] = "id";
                this.ViewState["OrderDire"] = "asc ";
                this.DataGridDataBind();
            }
        }

        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            this.rownum = this.Pager1.listRowNum.SelectedValue;
            this.currentPage = int.Parse(this.Pager1.ddl_page.SelectedValue);
            this.Pager1.PageSize = int.Parse(this.rownum);
            this.Pager1.CurrentPageIndex = this.currentPage;
            this.DataGridDataBind();
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        protected void btnSearch_Click1(object sender, EventArgs e)
        {
            // The search replaces the stored column and text, so later sorting and paging keep
            // filtering by them.
            this.tj = this.ddl_tj.SelectedValue;
            this.txtvalue = this.tb_value.Text;
            this.DataGridDataBind();
        }

        private void InitializeComponent()
        {
        }

        public string id
        {
            get
            {
                object obj = this.ViewState["id"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return "";
            }
            set
            {
                this.ViewState["id"] = value;
            }
        }

        public int currentPage
        {
            get
            {
                object obj = Session["CurrentPageIndex"];
                if (obj == null)
                {
                    return 1;
                }
                return (int)obj;
            }
            set
            {
                Session["CurrentPageIndex"] = value;
            }
        }

        public string rownum
        {
            set
            {
                Session["page"] = value;
            }
            get
            {
                object obj = Session["page"];
                if (obj == null)
                {
                    return "10";
                }
                return (string)obj;
            }
        }

        public string tj
        {
            get
            {
                object obj = this.ViewState["tj"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return "";
            }
            set
            {
                this.ViewState["tj"] = value;
            }
        }

        public string txtvalue
        {
            get
            {
                object obj = this.ViewState["txtvalue"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return "";
            }
            set
            {
                this.ViewState["txtvalue"] = value;
            }
        }
    }
}
