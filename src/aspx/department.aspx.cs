/*
 * Builds a department tree whose nodes link to one of three pages, chosen by the flag query
 * parameter. On the first request it clears the tree and recursively adds t_system_department
 * rows, starting from parent_id 0, with each node passing its ID as deptid. The flag is kept in
 * ViewState, and the tree is not rebuilt on postback.
 */
namespace selraria.aspx
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Microsoft.Web.UI.WebControls;

    public class department : pagebase
    {
        csqlcon con = new csqlcon();
        protected HtmlForm form1;
        protected System.Web.UI.WebControls.Label lblDepartment;
        protected System.Web.UI.WebControls.Label lblSelectDepartment;
        public string msg;
        protected HtmlGenericControl Div1;
        protected TreeView tvDepartment;

        /// <summary>
        /// Adds every row whose parent_id equals intFather, ordered by sort_id, under pNode, or as
        /// a root when pNode is null. It then recurses with that row's ID. Each call runs the full
        /// select again and filters it in memory. The parent_id links must form no cycle, or the
        /// recursion never ends.
        /// </summary>
        private void BuildTree(int intFather, TreeNode pNode)
        {
            TreeNode nodeIn;
            string filterExpression = "parent_id = " + intFather.ToString();
            string sort = "sort_id";
            string sqlString = "select * from t_system_department";
            System.Data.DataSet ds = this.con.getdataset(sqlString);
            System.Data.DataRow[] drrSub = ds.Tables[0].Select(filterExpression, sort);
            foreach (System.Data.DataRow row in drrSub)
            {
                nodeIn = new TreeNode();
                nodeIn.Text = row["dept_Name"].ToString();
                nodeIn.NodeData = row["ID"].ToString();
                // Roots are shown expanded, and deeper levels start collapsed.
                if (pNode == null)
                {
                    this.tvDepartment.Nodes.Add(nodeIn);
                    nodeIn.Expanded = true;
                }
                else
                {
                    pNode.Nodes.Add(nodeIn);
                    nodeIn.Expanded = false;
                }
                // flag "1" targets selectper_pwd.aspx and "3" targets select_manager.aspx.
                // Anything else, including the default "0", targets selectper.aspx.
                if (this.flag == "1")
                {
                    nodeIn.NavigateUrl = "selectper_pwd.aspx?deptid=" + row["ID"].ToString();
                }
                else if (this.flag == "3")
                {
                    nodeIn.NavigateUrl = "select_manager.aspx?deptid=" + row["ID"].ToString();
                }
                else
                {
                    nodeIn.NavigateUrl = "selectper.aspx?deptid=" + row["ID"].ToString();
                }
                // int.Parse throws if an ID is not an integer.
                this.BuildTree(int.Parse(row["ID"].ToString()), nodeIn);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!base.IsPostBack)
            {
                this.flag = base.Request.Params["flag"];
                this.tvDepartment.Nodes.Clear();
                this.BuildTree(0, null);
            }
        }

        protected void tvDepartment_SelectedNodeChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns "0" until a value has been stored in ViewState.
        /// </summary>
        public string flag
        {
            get
            {
                object obj = this.ViewState["flag"];
                if (obj == null)
                {
                    return "0";
                }
                return (string)obj;
            }
            set
            {
                this.ViewState["flag"] = value;
            }
        }
    }
}
