namespace selraria.aspx.sys
{
    public partial class userright
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
        protected global::System.Web.UI.WebControls.DataGrid dgGroup;
        protected global::System.Web.UI.WebControls.Label lblUserName;
        protected global::System.Web.UI.WebControls.Label lblMenu;
        protected global::System.Web.UI.WebControls.DropDownList ddlApp;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdnDgChanged;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.DataGrid dgrdRight;
        protected global::selraria.modules.Pager Pager1;
    }
}
