using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace selraria.aspx
{
    public class frm_dept_manager : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Request.Params covers the query string, form, cookies and server variables, so flag
            // becomes null rather than "" when none of them has it.
            flag = Request.Params["flag"];
        }

        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #region 外部接收属性

        /// <summary>
        /// Public so the .aspx markup can write it back out.
        /// </summary>
        public string flag = "";

        #endregion
       
    }
}
