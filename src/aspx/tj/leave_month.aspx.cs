/*
 * Reports approved leave days per person and leave type for one month, and can write those totals
 * into t_holiday_tj. bind_hd fills the leave-type filter, and on first load Page_Load copies the
 * user's roles and manager scope. DataGridDataBind builds the month, type, search and visibility
 * filters into two queries: sql for the grid and sql_out for export. btn_sum_Click aggregates the
 * chosen month into t_holiday_tj, the table that holiday_year_tj sums by year. Sorting and paging
 * use the same ViewState and Session keys as the other list pages.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.tj
{
    public class leave_month : pagebase
    {
        protected HtmlForm form1;
        protected Label Label1;
        protected HtmlInputText txtsdate;
        protected Label lb_dept;
        protected TextBox tb_dept;
        protected Button btn_dept;
        protected DropDownList ddl_hd;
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
            Pager1.btn_add.Visible = false;
            Pager1.btn_del.Visible = false;
            Pager1.btn_modify.Visible = false;
            if (!this.IsPostBack)
            {
                // Leave types are loaded on first load only; on postbacks the drop-down keeps its
                // items and selection.
                bind_hd();

                //权限
                rolelist = per.Rolelst;
                curperid = per.Userid;
                curdeptid = per.Deptid;
                manager_dept_id = per.Managerdeptid;
                manager_per_id = per.Managerperid;
                // The default month has the "yyyy-MM" shape that the queries compare s_date
                // against.
                txtsdate.Value = DateTime.Now.ToString("yyyy-MM");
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
                this.ViewState["SortOrder"] = "per_id";
                this.ViewState["OrderDire"] = "asc";
                this.DataGridDataBind();
            }
        }
        // Paging
        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            rownum = Pager1.listRowNum.SelectedValue;
            currentPage = int.Parse(Pager1.ddl_page.SelectedValue);
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            DataGridDataBind();
        }

        private void bind_hd()
        {
            sql = "select * from t_holiday_set order by sort_id";
            DataTable dt = con.getdatatable(sql,"a");
            ddl_hd.DataSource = dt;
            ddl_hd.DataTextField = "hd_name";
            ddl_hd.DataValueField = "id";
            ddl_hd.DataBind();
            // The blank-valued first item means all leave types, and DataGridDataBind skips the
            // hd_id filter for it.
            ddl_hd.Items.Insert(0, new ListItem("=请假类型=", ""));
        }

        private void DataGridDataBind()
        {
            // Quotes are doubled once here, because date1 is used both in the filter and in the
            // select list.
            string date1 = txtsdate.Value.Replace("'", "''");
            string tj = ddl_tj.SelectedValue;
            string txtvalue = tb_value.Text;

            if ((txtvalue == "") || (txtvalue == null))
                swhere = "";
            else
                swhere = " and " + tj + " like '%" + txtvalue.Replace("'", "''") + "%'";

            // convert with style 121 gives "yyyy-mm-dd hh:mi:ss.mmm", so varchar(7) keeps only the
            // year and month.
            if (date1 != "")
            {
                swhere = swhere + " and (convert(varchar(7),s_date,121)='" +
                    date1 + "')";
            }
            else
            {
                // An empty month stops the bind with a prompt and no query runs.
                this.ShowMessage("请选择起止日期");
                return;
            }
            if (ddl_hd.SelectedValue != "")
            {
                // ddl_hd values are the t_holiday_set ids loaded by bind_hd.
                swhere = swhere + " and hd_id='" + ddl_hd.SelectedValue + "'";
            }

            if (rolelist.Contains("system"))
            {
                string deptid = hd_dept_id.Value;
                if (deptid != "")
                {
                    long n;
                    if (!long.TryParse(deptid, out n))
                    {
                        this.ShowMessage("没有相关数据!");
                        return;
                    }
                    // Departments are expanded as in holiday_year_tj: sid is reset, descendants
                    // are added, and then the chosen id is appended.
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
                
                // Non-system users see their own applications, plus managed departments and people
                // when their roles contain "manager".
                if (swhere0 == "")
                    swhere0 = " (per_id='" + curperid + "') ";
                else
                    swhere0 = swhere0 + " or (per_id='" + curperid + "') ";

                sid = "";
                if ((manager_dept_id.Length > 0) && (rolelist.Contains("manager")))
                {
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
                    // Comma wrapping makes each id match only as a whole, as in holiday_year_tj.
                    swhere0 = swhere0 + " or (charindex(','+per_id+',','," + manager_per_id + ",')>0) ";
                }
            }

            // "1=1" keeps the parenthesised condition valid when no visibility clause was added.
            if (swhere0 == "")
            {
                swhere0 = swhere0 + " 1=1 ";
            }
            // Only approve_state 3 is counted. Days come from approve_days when hd_cancel is 0 and
            // from real_days when it is 1; other values give null, which sum ignores. The month
            // string is echoed back as s_date for the grid.
            sql = "select t.*,p.per_name,d.dept_name,'" + date1 + "' as s_date from (select per_id, hd_id,(select hd_name from t_holiday_set where id=hd_id) hd_name,sum(case hd_cancel when 0 then approve_days when 1 then real_days end) days from t_holiday_apply where approve_state=3 and (" + swhere0 + ") " + swhere + " group by per_id,hd_id) t,t_system_person p,t_system_department d where t.per_id=p.per_id and p.dept_id=d.id ";
            // Uses the same inner aggregation as sql, with export column aliases and a fixed
            // per_id order that the grid sort does not affect.
            sql_out = "select t.per_id 工号,p.per_name 姓名,d.dept_name 部门,'" + date1 + "' as  年月,t.hd_name 假期类型,t.days 天数 from ( select per_id, hd_id,(select hd_name from t_holiday_set where id=hd_id) hd_name,sum(case hd_cancel when 0 then approve_days when 1 then real_days end) days from t_holiday_apply where approve_state=3 and (" + swhere0 + ") " + swhere + " group by per_id,hd_id) t, t_system_person p,t_system_department d where t.per_id=p.per_id and p.dept_id=d.id order by p.per_id ";
            DataView dv = new DataView();

            try
            {
                dv = con.getdataview(sql, "a");
            }
            catch
            {
                this.ShowMessage("查询失败!");
                return;
            }

            // The initial sort is per_id asc from Page_Load, and gdv_Sorting toggles it as on the
            // other pages.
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
                string perid = drv["per_id"].ToString();
                string hd = drv["hd_id"].ToString();

                string ssyx = "1";

                e.Row.Attributes.Add("onclick", "OnRowClick('gdv','hd','" + ssyx + "')");
                
                string url = "tj/leave_month_record.aspx";
                // A double click passes both the person and the leave type, along with url, to the
                // client function Ondbclk.
                e.Row.Attributes.Add("ondblclick", "Ondbclk('"+url+"','"+ perid+"','"+hd+"')");
            }
        }

        protected void btn_sum_Click(object sender, EventArgs e)
        {
            // 所选月份审批完毕的天数按人员、假期类型写入 t_holiday_tj, 表中没有的假期类型列先加上
            string ym = txtsdate.Value;
            string cols = "", sums = "";
            // The "where 1=0" query returns no rows, only t_holiday_tj's columns, which are used
            // to see which type columns already exist.
            DataTable cur = con.getdatatable("select * from t_holiday_tj where 1=0", "b");
            DataTable dt = con.getdatatable("select id,info_code from t_holiday_set where info_code<>'' and info_code is not null", "a");
            SqlParameter[] pars = new SqlParameter[dt.Rows.Count + 1];
            pars[0] = new SqlParameter("@ym", ym);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string code = dt.Rows[i]["info_code"].ToString();
                // A missing info_code column is added as numeric(18,2) before the insert refers to
                // it.
                if (!cur.Columns.Contains(code)) con.executesql("alter table t_holiday_tj add " + code + " numeric(18,2)");
                cols = cols + "," + code;
                // Builds one conditional sum per type, each with its own parameter. For types with
                // ids 4 and 6 and codes nj and bj, cols is ",nj,bj", pars holds @ym, @h0=4 and
                // @h1=6, and each person gets one row with both totals.
                sums = sums + ",sum(case when hd_id=@h" + i + " then (case hd_cancel when 0 then approve_days when 1 then real_days end) else 0 end)";
                pars[i + 1] = new SqlParameter("@h" + i, dt.Rows[i]["id"]);
            }
            // Deleting the month first lets a rerun replace its totals instead of adding duplicate
            // rows.
            con.executesql("delete from t_holiday_tj where ym=@ym", new SqlParameter("@ym", ym));
            // With no qualifying types, cols and sums are empty, so only per_id and ym are
            // inserted.
            con.executesql("insert into t_holiday_tj(per_id,ym" + cols + ") select per_id,@ym" + sums + " from t_holiday_apply where approve_state=3 and convert(varchar(7),s_date,121)=@ym group by per_id", pars);
            this.ShowMessage("统计完成!");
        }

        protected void btn_exp_all_Click(object sender, EventArgs e)
        {
            // Reruns sql_out and caches the view under the user's id for 20 minutes before
            // redirecting to the export page.
            DataView dv = con.getdataview(sql_out, "b");
            this.Context.Cache.Insert(per.Userid, dv, null, DateTime.Now.AddMinutes(20), TimeSpan.Zero);
            Response.Redirect("../ExpExcel.aspx?Tit=月请假汇总", true);
        }

        /// <summary>
        /// Changing the type filter rebinds the grid immediately.
        /// </summary>
        protected void ddl_hd_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataGridDataBind();
        }
    }
}
