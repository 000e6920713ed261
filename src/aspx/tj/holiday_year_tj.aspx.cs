/*
 * Shows a per-person yearly leave summary with one column per leave type, read from the monthly
 * totals in t_holiday_tj. On first load Page_Load sets the year and copies the user's roles and
 * manager scope from per. DataGridDataBind then builds the visibility filter, discovers the
 * leave-type columns from t_holiday_set, and binds a sortable paged grid. The final query text
 * goes into sql_out, which btn_exp_all_Click reruns for export. Users whose role list contains
 * "system" may filter by any department; other users see their own rows plus whatever they manage.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.tj
{
    public class holiday_year_tj : pagebase
    {
        protected HtmlForm form1;
        protected Label Label1;
        protected HtmlInputText txtsdate;
        protected Label lb_dept;
        protected TextBox tb_dept;
        protected Button btn_dept;
        protected DropDownList ddl_tj;
        protected TextBox tb_value;
        protected Button btnSearch;
        protected Button btn_exp_all;
        protected GridView gdv;
        protected selraria.modules.Pager Pager1;
        protected HtmlInputHidden hd;
        protected HtmlInputHidden hd_dept_id;
        protected HtmlTable table_info;
        protected Label lb_sysinfo;

        csqlcon con = new csqlcon();
        string swhere = "";
        string swhere0 = "";
        string sql = "";
        public string msg = "";
        public string url = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            Pager1.NavigationClick += new EventHandler(this.Pager1_NavigationClick);
            // The pager's add, delete and modify buttons are hidden on every request; only its
            // paging is used here.
            Pager1.btn_add.Visible = false;
            Pager1.btn_del.Visible = false;
            Pager1.btn_modify.Visible = false;
            if (!this.IsPostBack)
            {
                // The default year is the current one as four digits, which is compared with the
                // first four characters of ym.
                txtsdate.Value = DateTime.Now.ToString("yyyy");

                //权限
                rolelist = per.Rolelst;
                rolelist_id = per.Rolelst_id;
                curperid = per.Userid;
                curdeptid = per.Deptid;
                manager_dept_id = per.Managerdeptid;
                manager_per_id = per.Managerperid;
                // Contains on rolelist decides what is shown. "system" users get the department
                // picker and search box, while other users lose the department controls and
                // table_info.
                if (rolelist.Contains("system"))
                {
                    lb_dept.Visible = true;
                    tb_dept.Visible = true;
                    btn_dept.Visible = true;
                    ddl_tj.Visible = true;
                    tb_value.Visible = true;
                }
                else
                {
                    lb_dept.Visible = false;
                    tb_dept.Visible = false;
                    btn_dept.Visible = false;
                    table_info.Visible = false;
                }
                // "工号" is the alias given to per_id in sql_out, so sorting works on the aliased
                // view columns.
                this.ViewState["SortOrder"] = "工号";
                this.ViewState["OrderDire"] = "asc";
                this.DataGridDataBind();
            }
        }

        // Paging
        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            // Paging works as in person: page size and number go to rownum and currentPage before
            // the rebind.
            rownum = Pager1.listRowNum.SelectedValue;
            currentPage = int.Parse(Pager1.ddl_page.SelectedValue);
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            DataGridDataBind();
        }

        private void DataGridDataBind()
        {
            string tj = ddl_tj.SelectedValue;
            string txtvalue = tb_value.Text;

            // No check against ddl_tj's items is made here; the selected value is used as the
            // column name directly.
            if ((txtvalue == "") || (txtvalue == null))
                swhere = "";
            else
                swhere = " and " + tj + " like '%" + txtvalue.Replace("'", "''") + "%'";

            if (rolelist.Contains("system"))
            {
                // An empty hd_dept_id means no department filter is applied.
                string deptid = hd_dept_id.Value;
                if (deptid != "")
                {
                    long n;
                    // A non-numeric department id stops the bind with a no-data message.
                    if (!long.TryParse(deptid, out n))
                    {
                        this.ShowMessage("没有相关数据!");
                        return;
                    }
                    // sid is cleared before getalldeptid appends descendants, and then the chosen
                    // department is added at the end.
                    sid = "";
                    getalldeptid(deptid);
                    if (sid == "")
                        sid = deptid;
                    else
                        sid = sid + "," + deptid;
                    swhere = swhere + " and (dept_id in (" + sid + ")) ";
                }
            }
            else
            {

                // Non-system users always see their own rows; the manager clauses below are OR-ed
                // onto that.
                if (swhere0 == "")
                    swhere0 = " (p.per_id='" + curperid + "') ";
                else
                    swhere0 = swhere0 + " or (p.per_id='" + curperid + "') ";

                sid = "";
                if ((manager_dept_id.Length > 0) && (rolelist.Contains("manager")))
                {
                    // A manager department list that already contains a comma is used as given,
                    // while a single id is expanded to its sub-departments. IndexOf > 0 means a
                    // comma in the first position does not count.
                    if (manager_dept_id.IndexOf(",") > 0)
                    {
                        sid = manager_dept_id;
                    }
                    else
                    {
                        getalldeptid(manager_dept_id);
                        if (sid == "")
                        {
                            sid = manager_dept_id;
                        }
                        else
                        {
                            sid = sid + "," + manager_dept_id;
                        }
                    }
                    swhere0 = swhere0 + " or (dept_id in (" + sid + ")) ";
                }
                if ((manager_per_id.Length > 0) && (rolelist.Contains("manager")))
                {
                    // Both sides are wrapped in commas so that whole ids match. With
                    // manager_per_id "A1,B2", the text ",A1,B2," contains ",B2," but not ",B,".
                    swhere0 = swhere0 + " or (charindex(','+p.per_id+',','," + manager_per_id + ",')>0) ";
                }
            }

            // The filter is still empty only for the system role, and "1=1" keeps the
            // parenthesised condition valid.
            if (swhere0 == "")
            {
                swhere0 = swhere0 + " 1=1 ";
            }

            string sqlcaseyear = "";
            string asname = "";
            
            // Each leave type with a non-empty info_code becomes a column, and sort_id fixes the
            // column order.
            sql = "select * from t_holiday_set where info_code<>'' and info_code is not null order by sort_id";
            SqlDataReader dr = con.getdatareader(sql);
            while (dr.Read())
            {
                // For info_code nj and hd_name X, this adds "sum(nj) as nj," to the inner select
                // and "nj as X," to the outer select.
                sqlcaseyear = sqlcaseyear + " sum(" + dr["info_code"].ToString() + ") as " + dr["info_code"].ToString() + ",";
                asname = asname + dr["info_code"].ToString() + " as " + dr["hd_name"].ToString() + ",";
            }
            dr.Close();
            con.sqlcon.Close();

            // Drops the trailing comma. With no qualifying leave types the length becomes -1 and
            // Substring throws.
            sqlcaseyear = sqlcaseyear.Substring(0, sqlcaseyear.Length - 1);
            asname = asname.Substring(0, asname.Length - 1);

            // The inner query sums each type per person over the matching year's months; the outer
            // query joins person and department names. Only txtsdate has its quotes doubled here.
            sql_out = "select t.per_id 工号,p.per_name 姓名,d.dept_name 部门," + asname + " from (select per_id," + sqlcaseyear + " from t_holiday_tj where substring(ym,1,4)='" + txtsdate.Value.Replace("'", "''") + "' group by per_id ) t,t_system_person p,t_system_department d where t.per_id=p.per_id and p.dept_id=d.id and (" + swhere0 + ") " + swhere;
            DataView dv = new DataView();

            try
            {
                dv = con.getdataview(sql_out, "a");
            }
            catch
            {
                this.ShowMessage("查询失败!");
                return;
            }

            // The sort is applied to the DataView after the query, using the ViewState keys that
            // gdv_Sorting toggles.
            string sortOrder = this.ViewState["SortOrder"] + " " + this.ViewState["OrderDire"];
            dv.Sort = sortOrder;
            Pager1.RecordCount = dv.Count;
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            Pager1.SetPageGridView(gdv);
            gdv.DataSource = dv;
            gdv.DataBind();
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            this.DataGridDataBind();
        }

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
                DataRowView drv = (DataRowView)e.Row.DataItem;
                string perid = drv["工号"].ToString();

                // Every row passes the same constant "1" to OnRowClick, and a double click passes
                // the person's 工号 value to holiday_year_record.aspx.
                string ssyx = "1";

                e.Row.Attributes.Add("onclick", "OnRowClick('gdv','hd','" + ssyx + "')");
                
                string url = "tj/holiday_year_record.aspx";
                e.Row.Attributes.Add("ondblclick", "Ondbclk('" + url + "','" + perid + "')");
            }
        }

        protected void btn_exp_all_Click(object sender, EventArgs e)
        {
            // Reruns the query held in sql_out and caches its view under the user's id for 20
            // minutes before redirecting to the export page.
            DataView dv = con.getdataview(sql_out,"b");
            this.Context.Cache.Insert(per.Userid, dv, null, DateTime.Now.AddMinutes(20), TimeSpan.Zero);
            Response.Redirect("../ExpExcel.aspx?Tit=年请假汇总",true);
        }

        protected void ddl_hd_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataGridDataBind();
        }
    }
}
