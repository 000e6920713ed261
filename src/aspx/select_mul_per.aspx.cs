/*
 * Lists every person with their department in a paged, sortable grid with an optional LIKE filter,
 * and has a close button that returns an empty selection. Each bind reads the filter column and
 * text straight from ddl_tj and tb_value, so pager clicks and sorts use whatever the controls hold
 * at that moment. Page size and page index share the Session keys "page" and "CurrentPageIndex"
 * with person. First load, pager clicks, searches and sorts all end in DataGridDataBind.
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
using Microsoft.Web.UI.WebControls;

namespace selraria.aspx
{
    public class select_mul_per : pagebase
    {
        protected HtmlForm form1;
        protected System.Web.UI.WebControls.Label lb;
        protected System.Web.UI.WebControls.Button btn_ok;
        protected System.Web.UI.WebControls.Button btn_close;
        protected System.Web.UI.WebControls.DropDownList ddl_tj;
        protected System.Web.UI.WebControls.TextBox tb_value;
        protected System.Web.UI.WebControls.Button btnSearch;
        protected HtmlGenericControl Div1;
        protected System.Web.UI.WebControls.GridView gdv;
        protected selraria.modules.Pager Pager1;
        protected HtmlInputHidden tbhSelectName;
        protected HtmlInputHidden tbhSelectID;

        csqlcon con = new csqlcon();
        public string msg = "";

        /// <summary>
        /// Reads "10" when unset; the value is parsed with int.Parse wherever a page size is
        /// needed.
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
/// <summary>
/// 页面装载，页面事件
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>

        protected void Page_Load(object sender, EventArgs e)
        {

            Pager1.btn_add.Visible = false;
            Pager1.btn_Cancel.Visible = false;
            Pager1.btn_del.Visible = false;
            Pager1.btn_modify.Visible = false;
            // Attached on every load, because event wiring isn't carried between requests.
            Pager1.NavigationClick += new EventHandler(Pager1_NavigationClick); //绑定翻页控件事件
            if (!this.IsPostBack)//判断页面是第一次装入
            {
                // Starts sorted by per_id in descending order, so the first click on per_id
                // switches to ASC.
                this.ViewState["SortOrder"] = "per_id";
                this.ViewState["OrderDire"] = "Desc";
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
            // The chosen size and page index go to Session before the rebind, which reads them
            // back from there.
            rownum = Pager1.listRowNum.SelectedValue;
            currentPage = int.Parse(Pager1.ddl_page.SelectedValue);
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            DataGridDataBind();
        }
        /// <summary>
        /// 数据装载
        /// </summary>
        private void DataGridDataBind()
        {
            // The filter comes from the controls on every bind rather than from ViewState, which
            // is why btnSearch_Click only needs to rebind.
            string tj = ddl_tj.SelectedValue;
            string txtvalue = tb_value.Text;
            string conn = "";
            // Only a column that appears among ddl_tj's item values reaches the SQL, and quotes in
            // the text are doubled. Example: tj "per_id" and text "01" give " and per_id like
            // '%01%'".
            if (txtvalue == String.Empty || txtvalue == null || !isSearchField(tj)) conn = ""; else conn = " and " + tj + " like '%" + txtvalue.Replace("'", "''") + "%'";

            // No department limit applies; every person joined to their department is listed
            // unless a filter is set.
            string strsql = "select p.id,p.per_id,p.per_name,p.duty,p.dept_id,d.dept_name  from t_system_person p,t_system_department d where p.dept_id=d.id " + conn +"";
            System.Data.DataView dv = new DataView();
            try
            {
                dv = con.getdataview(strsql, "a");
            }
            catch
            {
                // When the query fails, the message is shown and the grid keeps its previous
                // contents.
                ShowMessage("没有相关数据!");
                return;
            }
            // Sort expression such as "per_id Desc", built from the ViewState keys set on first
            // load or by gdv_Sorting.
            string strsort = ((string)ViewState["SortOrder"]) + " " + ((string)ViewState["OrderDire"]);
            dv.Sort = strsort;
            Pager1.RecordCount = dv.Count;
            Pager1.PageSize = int.Parse(rownum);
            Pager1.CurrentPageIndex = currentPage;
            Pager1.SetPageGridView(gdv);
            gdv.DataSource = dv;
            // "id" is declared as the row key for the grid.
            gdv.DataKeyNames = new string[] {"id" };
            gdv.DataBind();
        }

        private bool isSearchField(string field)
        {
            // True only when the value is non-empty and matches an item value in ddl_tj.
            return !string.IsNullOrEmpty(field) && ddl_tj.Items.FindByValue(field) != null;
        }

        /// <summary>
        /// 列头排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        protected void gdv_Sorting(object sender, GridViewSortEventArgs e)
        {
            string strsortorder = e.SortExpression;
            // Same toggle rule as person: the same column flips between Desc and ASC, and a new
            // column keeps the current direction.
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
                // The old arrow is removed from every header before the clicked column gets its
                // new one.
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
        /// 条件查询按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            // The filter is read from the controls inside DataGridDataBind, so no state needs to
            // be stored here.
            DataGridDataBind();
        }
        protected void btn_close_Click(object sender, EventArgs e)
        {
            // The script sets window.returnValue to an object with an empty ID and Name and then
            // closes the top window; here it is only stored in the public msg field and not sent
            // by this handler.
            msg = "var ret = new Object();ret.ID='';ret.Name=''; window.returnValue =ret;window.top.close();";
        }
    }
}
