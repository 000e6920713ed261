/*
 * Reads a target url from the query string, turns each ~ back into &, and falls back to the title
 * held in session state when the title field is empty, leaving both values in public fields.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace selraria.aspx
{
    /// <summary>
    /// ShowModal 的摘要说明。
    /// </summary>
    public class ShowModal : pagebase
    {

        public string url = "";
        public string title = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            url = Request.QueryString["url"].ToString();
            // Turning ~ into & lets a caller pass a url that has its own query string as a single
            // parameter. For example, url=a.aspx?x=1~y=2 becomes a.aspx?x=1&y=2.
            url = url.Replace("~", "&");
            if (title == null || title == "")
                title = Session["title"].ToString();

        }

        #region Web 窗体设计器生成的代码
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器 
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion

    }
}
