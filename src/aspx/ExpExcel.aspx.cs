/*
 * Sends back the grid data that an earlier query left in the cache under the current user's id, as
 * a download that Excel opens. On the first request it HTML-encodes the two labels and binds the
 * cached DataView through BindData. Only when binding succeeds does it switch the response to the
 * Excel content type, with an attachment name built from the URL-encoded Tit parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

namespace selraria.aspx
{
	/// <summary>
	/// ExpExcel 的摘要说明。
	/// </summary>
	public class ExpExcel : selraria.pagebase
	{
        
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label lblTit;
		protected System.Web.UI.WebControls.Label lb_title;
		protected System.Web.UI.WebControls.DataGrid dg;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
            
			// The number format @ makes Excel treat every cell as text, so values such as codes
			// with leading zeros keep those zeros.
			this.dg.Attributes.Add("style","vnd.ms-excel.numberformat:@");
			if(!IsPostBack)
			{
				lblTit.Text =Server.HtmlEncode(Request.Params["Tit"]);				
				lb_title.Text =Server.HtmlEncode(Request.Params["title"]);
                string strname = System.Web.HttpUtility.UrlEncode(Request.Params["Tit"], System.Text.Encoding.GetEncoding("UTF-8"));
				try
				{
					// When nothing is cached, the method returns before any header changes, so the
					// message shows in a normal page rather than a download.
					if (this.BindData()==0)
					{
                        ShowMessage("数据不存在,可能需要重新查询！");
						return;

					}	
				}
				catch
				{
                    ShowMessage("出现异常,确认是否操作正确或重新查询！");
					return;
				}
				

				Response.ContentType = "application/vnd.ms-excel";
				Response.ContentEncoding = System.Text.Encoding.UTF8;
				Response.Write("<meta http-equiv=Content-Type content=text/html;charset=UTF-8>");
                Response.AddHeader("Content-Disposition", "attachment; filename=" + strname + ".xls");
               
						
			}
		}
	
		private int BindData()
		{
            if (Cache[per.Userid] != null)
            {
                DataView dv = (DataView)Cache[per.Userid];
                dg.Visible = true;
                dg.DataSource = dv;
                dg.DataBind();
                return 1;

            }
            else return 0;
			
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion

		
	}
}
