/*
 * Shows one person's menu rights and lets them be edited. On first load the person id comes from
 * the query string and is kept in view state; then the person's name, the top-level menu filter,
 * the person's roles and the rights grid are bound, in that order. The rights grid merges rights
 * granted directly to the person with rights from each role the person holds, limited to the menu
 * branch chosen in the drop-down. Saving writes only the grid rows flagged as changed on the
 * client, one stored procedure call per row, and then rebinds the grid from the database.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace selraria.aspx.sys
{
    public partial class userright : pagebase
    {
        /// <summary>
        /// Person whose rights are shown. It is kept in view state so paging, filter changes and
        /// saving can read it on postback; it returns an empty string until something has been
        /// stored.
        /// </summary>
        public string USERID
        {
            get
            {

                if (ViewState["USERID"] == null)
                    return "";
                else
                    return ViewState["USERID"].ToString();
            }
            set
            {
                ViewState["USERID"] = value;
            }
        }


        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The pager handler is attached on every request, not only the first, because event
            // subscriptions are not kept between requests.
            Pager1.NavigationClick += new EventHandler(Pager1_NavigationClick);
            // The pager's add, delete and modify buttons are hidden; edits go through the grid
            // checkboxes and the save button instead.
            Pager1.btn_add.Visible = false;
            Pager1.btn_del.Visible = false;
            Pager1.btn_modify.Visible = false;
            if (!Page.IsPostBack)
            {
                // Without a person id the page writes a prompt and ends the response, so nothing
                // below runs.
                if (Page.Request.QueryString["USERID"] == null)
                {
                    string ss = "<font size=4><strong><center>请从左边列表选择人员</font>";
                    Page.Response.Write(ss);
                    Page.Response.End();
                }
                else
                {
                    USERID = Page.Request.QueryString["USERID"];
                    // Single quotes are doubled before the id goes into the SQL text. If no person
                    // row matches, the name label is left unchanged.
                    SqlDataReader sdtr = con.getdatareader("select per_name from t_system_person where per_id='" + USERID.Replace("'", "''") + "'");
                    if (sdtr.Read())
                    {
                        lblUserName.Text = sdtr["per_name"].ToString();
                    }
                    sdtr.Close();
                    con.sqlcon.Close();
                    // BindAppList must run before BindData, because BindData reads ddlApp's
                    // selection; on first load that is the inserted first item with value "0".
                    BindAppList();
                    BindGroup(USERID);
                    BindData(USERID, ddlApp.SelectedItem.Value);
                }

            }
        }
        /// <summary>
        /// One connection helper per page instance; the reader, the datasets and the save commands
        /// all use its sqlcon.
        /// </summary>
        private csqlcon con = new csqlcon();
        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            BindData(USERID, this.ddlApp.SelectedValue);
        }

        private void BindAppList()
        {
            // Only top-level menus (parent_id 0) fill the filter, ordered by sort_id. The "all"
            // entry with value "0" is inserted after DataBind so the binding does not drop it.
            DataSet ds = con.getdataset("select ID,MENU_NAME,parent_id from t_system_menu where parent_id=0 order by sort_id");
            ddlApp.DataSource = ds;
            ddlApp.DataTextField = "MENU_NAME";
            ddlApp.DataValueField = "ID";
            ddlApp.DataBind();
            ddlApp.Items.Insert(0, new ListItem("=全部=", "0"));
        }

        private void BindGroup(string userid)
        {
            // Roles come from the role-user link table, and the baseinfo rows with those ids are
            // shown; a person with no roles gets an empty grid.
            string strSQL = "select * from t_system_baseinfo where id in (select role_id from t_system_role_user where per_id='" + userid.Replace("'", "''") + "')";
            DataView dv = new DataView();
            dv = con.getdataview(strSQL, "a");
            this.dgGroup.DataSource = dv;
            dgGroup.DataKeyField = "id";
            //bind grid
            dgGroup.DataBind();
        }

        /// <summary>
        /// Builds one row per menu item with summed modify and query flags. The inner UNION merges
        /// the person's own rights with the rights of each of the person's roles, and the sum adds
        /// them per menu_id, so a value above 1 means several sources grant it. The left join keeps
        /// menus that have no right at all, with null flags.
        /// </summary>
        private void BindData(string strUserKey, string App)
        {
            string strSQL = "";
            strUserKey = strUserKey.Replace("'", "''");
            // App "0" means all: every menu whose parent is not 0. Any other value shows only the
            // children of that top-level menu; for example, App "5" ends the query with
            // parent_id=5.
            if (App == "0")
            {
                strSQL = "select m.id,m.menu_name,m.parent_id,b.menu_id,b.modify as if_modify,b.query as if_query"
                + " from t_system_menu m "
                + "left join (select menu_id,sum(if_modify) modify ,sum(if_query) query "
                + "from " +
                "(select id,menu_id,if_modify,if_query from t_system_user_right where per_id='" + strUserKey + "'" +
                "   union select id,menu_id,if_modify,if_query from t_system_role_right where role_id in" +
                "(select role_id from t_system_role_user where per_id ='" + strUserKey + "')" +
                "  ) a group by menu_id ) b  on m.id=b.menu_id where m.parent_id!=" + App;
            }
            else
            {
                strSQL = "select m.id,m.menu_name,m.parent_id,b.menu_id,b.modify as if_modify,b.query as if_query"
                + " from t_system_menu m "
                + "left join (select menu_id,sum(if_modify) modify ,sum(if_query) query "
                + "from " +
                "(select id,menu_id,if_modify,if_query from t_system_user_right where per_id='" + strUserKey + "'" +
                "   union select id,menu_id,if_modify,if_query from t_system_role_right where role_id in" +
                "(select role_id from t_system_role_user where per_id ='" + strUserKey + "')" +
                "  ) a group by menu_id ) b  on m.id=b.menu_id where m.parent_id=" + App;
            }
            strSQL = strSQL + " order by m.id";
            DataSet ds = con.getdataset(strSQL);
            // The pager receives the full row count before the grid is bound.
            Pager1.RecordCount = ds.Tables[0].Rows.Count;
            this.Pager1.SetPageGrid(dgrdRight);
            dgrdRight.DataSource = ds;
            dgrdRight.DataKeyField = "id";
            dgrdRight.DataBind();

        }



        #region web form code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion
        protected void ddlApp_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.BindData(USERID, ddlApp.SelectedItem.Value);
            // The page-level change flag is cleared because the rows that carried the earlier
            // edits are no longer shown.
            hdnDgChanged.Value = string.Empty;
        }

        protected void btnSave_Click(object sender, System.EventArgs e)
        {
            // Nothing is saved unless the page-level hidden flag is "1". Within that, only rows
            // whose own hdnChanged is "1" are written, each with its own open and close of the
            // connection.
            if (hdnDgChanged.Value == "1")
            {
                foreach (DataGridItem dgi in this.dgrdRight.Items)
                {
                    if (dgi.ItemIndex >= 0)
                    {
                        if (((HtmlInputHidden)dgi.FindControl("hdnChanged")).Value == "1")
                        {
                            SqlCommand cmd = new SqlCommand("proc_SYSTEM_USER_RIGHT_Update", con.sqlcon);
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("USER_ID", USERID);
                            // The menu id comes from DataKeys at the row's index, which is the id
                            // column set as DataKeyField in BindData.
                            cmd.Parameters.AddWithValue("MENU_ID", dgrdRight.DataKeys[dgi.ItemIndex].ToString());
                            // Checkbox states are sent as 1 or 0.
                            cmd.Parameters.AddWithValue("IF_MODIFY", (((CheckBox)dgi.FindControl("chkIsModify")).Checked == true ? 1 : 0));
                            cmd.Parameters.AddWithValue("IF_QUERY", (((CheckBox)dgi.FindControl("chkIsQuery")).Checked == true ? 1 : 0));
                            try
                            {
                                con.sqlcon.Open();
                                cmd.ExecuteNonQuery();
                                // A message is shown for each row. A failure on one row does not
                                // stop the loop, so later rows are still tried.
                                ShowMessage("保存成功!");
                            }
                            catch (Exception err)
                            {
                                ShowMessage("保存失败!");
                            }
                            finally
                            {
                                con.sqlcon.Close();
                            }
                        }
                    }
                }
                // Rebinding reloads the sums from the database, so the grid shows what was stored.
                BindData(USERID, ddlApp.SelectedItem.Value);


            }
        }
        /// <summary>
        /// Turns a summed flag into a yes or no: any value of 1 or more gives true. A value of 0, a
        /// negative number, null, or anything that cannot be converted (such as DBNull for a menu
        /// with no rights) gives false. For example, a sum of 2 from the person plus a role gives
        /// true.
        /// </summary>
        public bool if_check(Object i_tmp)
        {
            try
            {
                if (Convert.ToInt32(i_tmp) < 1)
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
