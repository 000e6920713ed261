/*
 * Edits the menu rights of one role. The first request takes roleid and rolename from the query
 * string and keeps them in ViewState. It fills ddlApp with the top-level menus plus an "all"
 * entry, and binds a grid of menu items showing the role's modify and query flags. Saving walks
 * the grid rows marked as changed, writes each one through proc_SYSTEM_ROLE_RIGHT_Update, and then
 * rebinds. Page size and page index live in Session under "page" and "CurrentPageIndex", keys that
 * userlist also uses, so paging choices carry across those pages within a session.
 */
namespace selraria.aspx.sys
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using selraria.modules;

    public class menu : pagebase
    {
        private csqlcon con = new csqlcon();
        protected HtmlForm Form1;
        protected HtmlInputHidden hdnDgChanged;
        protected Label lblGroupName;
        protected Label lblMenu;
        protected Pager Pager1;
        protected DropDownList ddlApp;
        protected Button btnSave;
        protected DataGrid dgrdRight;

        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Item 0 is "所有" with value 0, so the grid first shows all applications. The other items
        /// are menus whose parent_id is 0, ordered by sort_id.
        /// </summary>
        private void BindAppList()
        {
            DataSet ds;
            ds = this.con.getdataset("select ID,MENU_NAME,parent_id from t_system_menu where parent_id=0 order by sort_id");
            this.ddlApp.DataSource = ds;
            this.ddlApp.DataTextField = "MENU_NAME";
            this.ddlApp.DataValueField = "ID";
            this.ddlApp.DataBind();
            this.ddlApp.Items.Insert(0, new ListItem("所有", "0"));
        }

        private void BindData(string strGroupID, string strApp)
        {
            string sqlstr = "";
            // Value 0 selects every menu whose parent_id is not 0, that is, all items below the
            // top level. Any other value selects the children of that one menu. The subqueries
            // yield null flags for menus that have no t_system_role_right row for the role.
            if (strApp == "0")
            {
                sqlstr = "select id,menu_name,(select if_modify from t_system_role_right where role_id='" + SqlText(strGroupID) + "' and menu_id=m.id) if_modify,(select if_query from t_system_role_right where role_id='" + SqlText(strGroupID) + "' and menu_id=m.id) if_query from t_system_menu m where parent_id  !='" + SqlText(strApp) + "' order by id ";
            }
            else
            {
                sqlstr = "select id,menu_name,(select if_modify from t_system_role_right where role_id='" + SqlText(strGroupID) + "' and menu_id=m.id) if_modify,(select if_query from t_system_role_right where role_id='" + SqlText(strGroupID) + "' and menu_id=m.id) if_query from t_system_menu m where parent_id = '" + SqlText(strApp) + "' order by id ";
            }
            DataSet ds = this.con.getdataset(sqlstr);
            // The pager is given the total row count before the grid is bound.
            this.Pager1.RecordCount = ds.Tables[0].Rows.Count;
            this.Pager1.SetPageGrid(this.dgrdRight);
            this.dgrdRight.DataSource = ds;
            this.dgrdRight.DataKeyField = "ID";
            this.dgrdRight.DataBind();
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Nothing is written unless the page-level hidden field holds 1. Rows are then
            // filtered by their own hdnChanged field.
            if (this.hdnDgChanged.Value == "1")
            {
                foreach (DataGridItem d in this.dgrdRight.Items)
                {
                    if (d.ItemIndex >= 0)
                    {
                        HtmlInputHidden hdnChanged = (HtmlInputHidden)d.FindControl("hdnChanged");
                        if (hdnChanged.Value == "1")
                        {
                            SqlCommand cmd = new SqlCommand("proc_SYSTEM_ROLE_RIGHT_Update", this.con.sqlcon);
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("ROLE_ID", this.roleid);
                            // MENU_ID comes from DataKeys, which hold the ID column of the bound
                            // rows. Each checkbox is stored as 1 or 0.
                            cmd.Parameters.AddWithValue("MENU_ID", this.dgrdRight.DataKeys[d.ItemIndex].ToString());
                            cmd.Parameters.AddWithValue("IF_MODIFY", ((CheckBox)d.FindControl("chkIsModify")).Checked ? 1 : 0);
                            cmd.Parameters.AddWithValue("IF_QUERY", ((CheckBox)d.FindControl("chkIsQuery")).Checked ? 1 : 0);
                            try
                            {
                                // The shared connection is opened and closed for each changed row,
                                // and a message is shown for each row, so one failure does not
                                // stop later rows.
                                this.con.sqlcon.Open();
                                cmd.ExecuteNonQuery();
                                base.ShowMessage("保存成功!");
                            }
                            catch (Exception ex)
                            {
                                base.ShowMessage("保存失败!" + ex.Message);
                            }
                            finally
                            {
                                this.con.sqlcon.Close();
                            }
                        }
                    }
                }
                // Rebinding after the save shows the flags as they are now stored.
                this.BindData(this.roleid, this.ddlApp.SelectedItem.Value);
            }
        }

        protected void ddlApp_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.BindData(this.roleid, this.ddlApp.SelectedItem.Value);
            // Clearing the marker drops any pending change flag, since the grid now shows other
            // rows.
            this.hdnDgChanged.Value = string.Empty;
        }

        private void Pager1_NavigationClick(object sender, EventArgs e)
        {
            // The chosen page size and page are stored in Session before rebinding; for example,
            // 20 rows on page 2 gives PageSize 20 and CurrentPageIndex 2.
            this.rownum = this.Pager1.listRowNum.SelectedValue;
            this.currentPage = int.Parse(this.Pager1.ddl_page.SelectedValue);
            this.Pager1.PageSize = int.Parse(this.rownum);
            this.Pager1.CurrentPageIndex = this.currentPage;
            this.BindData(this.roleid, this.ddlApp.SelectedValue);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The handler is attached on every request, postbacks included, because event
            // subscriptions are not kept between requests.
            this.Pager1.NavigationClick += new EventHandler(this.Pager1_NavigationClick);
            this.Pager1.btn_add.Visible = false;
            this.Pager1.btn_del.Visible = false;
            this.Pager1.btn_modify.Visible = false;
            if (!this.Page.IsPostBack)
            {
                // Without roleid, the page only writes a prompt and ends the response.
                if (this.Page.Request.Params["roleid"] == null)
                {
                    string strScript = "<font size=2 Font-Bold=True><strong><center>请从左边列表选择角色</font>";
                    this.Page.Response.Write(strScript);
                    this.Page.Response.End();
                }
                else
                {
                    this.roleid = this.Page.Request.Params["roleid"];
                    this.rolename = this.Page.Request.Params["rolename"];
                    // rolename comes from the query string and is HTML-encoded before it is shown.
                    this.lblGroupName.Text = "当前角色：" + HttpUtility.HtmlEncode(this.rolename);
                    this.BindAppList();
                    this.BindData(this.roleid, this.ddlApp.SelectedItem.Value);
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

        public string rolename
        {
            get
            {
                object obj = this.ViewState["rolename"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return "";
            }
            set
            {
                this.ViewState["rolename"] = value;
            }
        }

        /// <summary>
        /// Returns "-1" when no role has been stored.
        /// </summary>
        public string roleid
        {
            get
            {
                object obj = this.ViewState["roleid"];
                if (obj != null)
                {
                    return (string)obj;
                }
                return "-1";
            }
            set
            {
                this.ViewState["roleid"] = value;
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

        /// <summary>
        /// Defaults to 15 rows when the session holds no page size.
        /// </summary>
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
                    return "15";
                }
                return (string)obj;
            }
        }
    }
}
