/*
 * Lists monthly attendance summaries per person and lets users with the system role rerun the
 * monthly calculation. The role list read on first load decides both the visible controls and the
 * rows a user may see: system users filter by a department and the ids getalldeptid adds to it,
 * managers see themselves plus their managed departments and people, and other users see only
 * themselves. DataGridDataBind builds the on-screen query and an export query from the same
 * filters. The calculate button calls a stored procedure per department, per person, or once with
 * no target, then rebinds the grid.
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
using System.Data.SqlClient;

namespace selraria.aspx.tj
{
    public partial class attend_month_tj : pagebase
    {
        /// <summary>
        /// Filter fragments built in DataGridDataBind: swhere holds AND conditions, and swhere0
        /// holds OR-joined visibility conditions that the query wraps in parentheses.
        /// </summary>
        private string swhere = "";
        private string swhere0 = "";
        private string sql = "";
        public string msg = "";
        public string url = "";
        public string ym="";
        public string deptname="";
        public string deptid="";
        /// <summary>
        /// Starts true on each request and is set false by any failed tj call. Nothing here sets it
        /// back to true, so one failed department marks the whole run as failed.
        /// </summary>
        public bool tj_ok = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The pager handler is attached on every request because event subscriptions are not
            // kept between requests.
            Pager1.NavigationClick += new EventHandler(Pager1_NavigationClick);
            Pager1.btn_add.Visible = false;
            Pager1.btn_del.Visible = false;
            Pager1.btn_modify.Visible = false;
            if (!IsPostBack)
            {
                // The menuId request parameter feeds getIfModify; without the modify right, the
                // calculate button is disabled.
                menu_id = Request.Params["menuId"].ToString();
                if (this.getIfModify() == 0)
                {
                    btn_tj.Enabled = false;                
                }                                
                // The month filter defaults to the current month in year-month form, which matches
                // the m.ym comparison below.
                txtsdate.Value = System.DateTime.Now.ToString("yyyy-MM");
                rolelist = per.Rolelst;
                curperid = per.Userid;
                curdeptid = per.Deptid;
                manager_dept_id = per.Managerdeptid;
                manager_per_id = per.Managerperid;
                // System users get the department picker, the calculate button and the free
                // filter. Managers get only the free filter. Everyone else gets neither.
                if (rolelist.Contains("system"))
                {
                    btn_tj.Visible = true;
                    lb_dept.Visible = true;
                    tb_dept.Visible = true;
                    btn_dept.Visible = true;
                    ddl_tj.Visible = true;
                    tb_value.Visible = true;
                }
                else
                {
                    btn_tj.Visible = false;
                    lb_dept.Visible = false;
                    tb_dept.Visible = false;
                    btn_dept.Visible = false;
                    if (rolelist.Contains("manager"))
                    {
                        ddl_tj.Visible = true;
                        tb_value.Visible = true;
                    }
                    else
                    {
                        ddl_tj.Visible = false;
                        tb_value.Visible = false;
                    }
                }                
                // The initial sort is per_id ascending; gdv_Sorting changes these two view state
                // values.
                this.ViewState["SortOrder"] = "per_id";
                this.ViewState["OrderDire"] = "asc";
            
            }
        }

        

        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            // The pager's selections are copied into rownum and currentPage first, because
            // DataGridDataBind reads those values.
            rownum = Pager1.listRowNum.SelectedValue;
            currentPage = int.Parse(Pager1.ddl_page.SelectedValue);
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            DataGridDataBind();
        }

        private void DataGridDataBind()
        {
            string ym = this.txtsdate.Value;
            String s_ddl_tj=ddl_tj.SelectedValue;
            String s_tb_value = this.tb_value.Text;
            // The free-text filter applies only when text was typed and the chosen value is one of
            // ddl_tj's own items. The column name goes in as-is, and the text, with quotes
            // doubled, goes into a LIKE pattern: column X with text ab gives " and X like '%ab%'".
            if (s_tb_value == "" || s_tb_value == null || ddl_tj.Items.FindByValue(s_ddl_tj) == null) swhere = "";
            else swhere = " and " + s_ddl_tj + " like '%" + s_tb_value.Replace("'", "''") + "%'";
            if (ym != "")
            {
                swhere = swhere +" and m.ym ='"+ym.Replace("'", "''")+"'";
            }
            
            if (rolelist.Contains("system"))
            {
                String deptid = this.hd_dept_id.Value;
                if (deptid != "")
                {
                    // A department value must be a comma list of numbers; if it is not, a no-data
                    // message is shown and nothing is bound.
                    if (!isIdList(deptid))
                    {
                        this.ShowMessage("没有相关数据!");
                        return;
                    }
                    sid = "";
                    // sid is cleared, filled by getalldeptid, and the chosen id is appended. The
                    // result becomes an IN list.
                    getalldeptid(deptid);
                    if (sid == "") sid = deptid;
                    else sid = sid + "," + deptid;                    
                    swhere = swhere + " and p.dept_id in (" + sid + ") ";
                }
            }
            else
            {                 
                // Users without the system role always see their own rows.
                if (swhere0== "") swhere0 = " (p.per_id='" + curperid + "') ";
                else swhere0 = swhere0 + " or (p.per_id='" + curperid + "') ";

                if (rolelist.Contains("manager"))
                {
                    sid = "";
                    if (manager_dept_id.Length > 0)
                    {
                        // A manager_dept_id with a comma after its first character is used as a
                        // ready list, so "3,7" stays "3,7". A single id such as "3" becomes
                        // whatever getalldeptid leaves in sid, followed by ",3".
                        if(manager_dept_id.IndexOf(",")>0)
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
                        swhere0 = swhere0 + " or (p.dept_id in (" + sid + ")) ";
                    }
                    if (manager_per_id.Length > 0)
                    {
                        // Both sides are wrapped in commas, so per_id 12 matches the list "5,12"
                        // (",12," is found in ",5,12,") but does not match "112".
                        swhere0 = swhere0 + " or (CHARINDEX(','+p.per_id+',','," + manager_per_id + ",')>0) ";
                    }
                }
            }
            // System users add nothing to swhere0, so it becomes 1=1 and only swhere restricts the
            // rows.
            if (swhere0 == "")
            {
                swhere0 += " 1=1 ";
            }
            sql = "select m.id,m.per_id,p.per_name,m.ym ,(select dept_name from t_system_department where id=p.dept_id) dept_name," +
                "m.m_plan ,m.m_real ,m.m_late ,m.m_leave_early ,m.m_absent   " +
                "from t_kq_attend_month m,t_system_person p where m.per_id=p.per_id and (" + swhere0 + ") " + swhere;
            // sql_out uses the same conditions as sql but gives the columns display names; the
            // export button reads it.
            sql_out = "select m.per_id 工号,p.per_name 姓名,m.ym 年月,(select dept_name from t_system_department where id=p.dept_id) 部门,\r\n" +
                "                m.m_plan 应出勤数,m.m_real 实际出勤数,m.m_late 迟到,m.m_leave_early 早退,m.m_absent 旷工 \r\n" +
                "                 from t_kq_attend_month m,t_system_person p where m.per_id=p.per_id and (" + swhere0 + ") " + swhere;
            DataView Dv = new DataView();
            try
            {
                Dv = con.getdataview(sql, "a");
            }
            catch
            {
                this.ShowMessage("查询失败!");
                return;
            }
            // The sort comes from view state, for example "per_id asc", and the DataView applies
            // it in memory after the query.
            string SortOrder = (string)this.ViewState["SortOrder"] + " " + (string)this.ViewState["OrderDire"];
            Dv.Sort = SortOrder;
            Pager1.RecordCount = Dv.Count;
            // rownum must parse as an integer.
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            Pager1.SetPageGridView(gdv);
            gdv.DataSource = Dv;
            gdv.DataKeyNames = new string[] { "id" };
            gdv.DataBind();

        }
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            ym = this.txtsdate.Value;
            deptid = this.hd_dept_id.Value;
            deptname = this.tb_dept.Text;
            DataGridDataBind();

        }
        protected void gdv_Sorting(object sender, GridViewSortEventArgs e)
        {
            string SortOrder = e.SortExpression;
            // Clicking the current sort column flips the direction. A new column keeps the
            // previous direction.
            if (this.ViewState["SortOrder"].ToString() == SortOrder)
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
            foreach (DataControlField columns in gdv.Columns)
            {
                // Arrow marks are removed from every header and added back only on the sorted
                // column.
                columns.HeaderText = columns.HeaderText.Replace("▼", string.Empty).Replace("▲", string.Empty);
                if (columns.SortExpression == e.SortExpression)
                {
                    if (this.ViewState["OrderDire"].ToString() == "Desc")
                        columns.HeaderText = columns.HeaderText + "▼";
                    else
                        columns.HeaderText = columns.HeaderText + "▲";
                }
            }
            this.DataGridDataBind();
            DataGridDataBind();
        }

        protected void gdv_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Row numbers run across pages and treat CurrentPageIndex as 1-based: on page 2
                // with page size 20, the first row shows 0+1+1*20 = 21.
                int rowid = e.Row.RowIndex + 1 + (Pager1.CurrentPageIndex - 1) * Pager1.PageSize;
                e.Row.Cells[0].Text = rowid.ToString();
                String id = gdv.DataKeys[e.Row.RowIndex].Value.ToString();
                // A row click calls the client function OnRowClick with the grid name, the hidden
                // field name and the row's id key.
                e.Row.Attributes.Add("onclick", "OnRowClick('gdv','hd','" + id + "')");
            }
        }
        /// <summary>
        /// Runs the monthly calculation procedure for one month and one target. btn_sum_Click
        /// passes flag 1 with a department id, 0 with a person id, and 2 with an empty target. The
        /// timeout is raised to 180 seconds, and a failure only clears tj_ok.
        /// </summary>
        private void tj(string pi_month,string perordept, int flag)
        {
            SqlCommand cmd = new SqlCommand("PRO_KQ_RESULT_MONTH", con.sqlcon);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("p_month", pi_month);            
            cmd.Parameters.AddWithValue("p_perordept", perordept);
            cmd.Parameters.AddWithValue("flag", flag);                        
            cmd.CommandTimeout = 180;
            try
            {
                con.sqlcon.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                tj_ok = false; return;
            }
            finally
            {
                con.sqlcon.Close();
            }
        }

        protected void btn_sum_Click(object sender, EventArgs e)
        {
            string ym=this.txtsdate.Value;
            string deptid = this.hd_dept_id.Value;
            string perid = this.tb_value.Text;
            // An empty month stops with a message. After that, a chosen department takes priority
            // over a person id typed in tb_value; with neither, a single call with flag 2 is made.
            if (ym == "")
            {
                this.ShowMessage("统计年月不能为空!");
            }
            else
            {
                
                
                if (deptid != "")
                {
                    if (!isIdList(deptid))
                    {
                        this.ShowMessage("统计失败!");
                        return;
                    }
                    sid = "";
                    getalldeptid(deptid);
                    if (sid == "") sid = deptid;
                    else sid = sid + "," + deptid;
                    // deptid becomes the expanded list. For example, if getalldeptid leaves "9,10"
                    // and 4 was chosen, deptid is "9,10,4", and each id is calculated separately.
                    deptid = sid;
                }
                // Splitting an empty deptid gives one empty entry, but the array is used only when
                // deptid is not empty.
                String[] ids = deptid.Split(',');
                if (ym != "")
                {
                    if(deptid!="")
                    {
                        foreach (String dept1 in ids)
                        {
                            this.tj(ym, dept1, 1);

                        }
                        if (tj_ok)
                        {
                            this.ShowMessage("统计完成!");
                            DataGridDataBind();
                        }
                        else
                        {
                            this.ShowMessage("统计失败!");
                        }        
                    }
                    else if (perid != "")
                    {
                        this.tj(ym, perid, 0);
                        if (tj_ok)
                        {
                            this.ShowMessage("统计完成!");
                            DataGridDataBind();
                        }
                        else
                        {
                            this.ShowMessage("统计失败!");
                        } 
                    }
                    else if (deptid=="" && perid=="")
                    {
                        this.tj(ym, "",2);
                        if (tj_ok)
                        {
                            this.ShowMessage("统计完成!");
                            DataGridDataBind();
                        }
                        else
                        {
                            this.ShowMessage("统计失败!");
                        } 
                    }
                    else
                    { }
                }
            }
        }

        /// <summary>
        /// True only when every comma-separated piece parses as a long: "3,7" passes, while "3,,7",
        /// "3;7" and an empty string fail.
        /// </summary>
        private static bool isIdList(string ids)
        {
            long n;
            return ids.Split(',').All(s => long.TryParse(s, out n));
        }

        protected void btn_exp_all_Click(object sender, EventArgs e)
        {
            // The export reads sql_out as last set by DataGridDataBind. It caches the view under
            // the user's id for 20 minutes with no sliding renewal, then redirects to the shared
            // export page with a title.
            DataView Dv = con.getdataview(sql_out, "b");
            HttpContext.Current.Cache.Insert(per.Userid, Dv, null, DateTime.Now.AddMinutes(20), TimeSpan.Zero);
            Response.Redirect("../ExpExcel.aspx?Tit=月考勤统计", true);
            return;
        }
    }
}
