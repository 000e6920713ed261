namespace selraria.aspx.jq
{
    public partial class holiday_apply_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Button btn_save;
        protected global::System.Web.UI.WebControls.Button btn_submit;
        protected global::System.Web.UI.WebControls.Button btn_back;
        protected global::System.Web.UI.WebControls.Button btn_close;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.DropDownList ddl_approve_state;
        protected global::System.Web.UI.WebControls.Label Label11;
        protected global::System.Web.UI.HtmlControls.HtmlInputText txt_apply_date;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator6;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.DropDownList ddl_flow;
        protected global::System.Web.UI.WebControls.Label Label14;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hd_perid;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox tb_per_name;
        protected global::System.Web.UI.WebControls.Button btnSelect;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.Label Label6;
        protected global::System.Web.UI.WebControls.DropDownList ddl_hd;
        protected global::System.Web.UI.WebControls.Button Button2;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow tr_date;
        protected global::System.Web.UI.WebControls.Label lb_stime;
        protected global::System.Web.UI.HtmlControls.HtmlInputText txt_stime;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.Label lb_etime;
        protected global::System.Web.UI.HtmlControls.HtmlInputText txt_etime;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow tr_qj;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tb_apply_days;
        protected global::System.Web.UI.WebControls.Label lb_days;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tb_approve_days;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::System.Web.UI.WebControls.TextBox tb_reason;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hd_creater;
        protected global::System.Web.UI.WebControls.Label Label9;
        protected global::System.Web.UI.WebControls.TextBox tb_creater;
        protected global::System.Web.UI.WebControls.Label Label10;
        protected global::System.Web.UI.WebControls.TextBox tb_create_date;
        protected global::System.Web.UI.WebControls.Label Label8;
        protected global::System.Web.UI.WebControls.FileUpload fileup;
        protected global::System.Web.UI.WebControls.Button btn_upload;
        protected global::System.Web.UI.WebControls.GridView fgv;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow tr_note;
        protected global::System.Web.UI.WebControls.Label Label12;
        protected global::System.Web.UI.WebControls.TextBox tb_note;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow tr_approve;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hd_next_approve_id;
        protected global::System.Web.UI.WebControls.Label Label7;
        protected global::System.Web.UI.WebControls.TextBox tb_next_approve_man;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Button Button3;
        protected global::System.Web.UI.WebControls.Label Label13;
        protected global::System.Web.UI.HtmlControls.HtmlTable mytable;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div1;
        protected global::System.Web.UI.WebControls.GridView gdv;
    }
}
