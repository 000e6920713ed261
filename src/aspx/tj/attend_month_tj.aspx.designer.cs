namespace selraria.aspx.tj
{
    public partial class attend_month_tj
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.HtmlControls.HtmlInputText txtsdate;
        protected global::System.Web.UI.WebControls.Label lb_dept;
        protected global::System.Web.UI.WebControls.TextBox tb_dept;
        protected global::System.Web.UI.WebControls.Button btn_dept;
        protected global::System.Web.UI.WebControls.DropDownList ddl_tj;
        protected global::System.Web.UI.WebControls.TextBox tb_value;
        protected global::System.Web.UI.WebControls.Button btnSearch;
        protected global::System.Web.UI.WebControls.Button btn_exp_all;
        protected global::System.Web.UI.WebControls.Button btn_tj;
        protected global::System.Web.UI.WebControls.GridView gdv;
        protected global::selraria.modules.Pager Pager1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hd;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hd_dept_id;
    }
}
