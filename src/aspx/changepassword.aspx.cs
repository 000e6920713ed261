/*
 * Lets the signed-in user change their own password. Page_Load reads a flag query parameter and,
 * when it is "1", puts a first-use prompt script into msg. Button1_Click loads the user's row,
 * checks the old password, rejects a new password that is unchanged or entered differently twice,
 * then updates the row. When the flag is "1", it also redirects to the client frame. Button2_Click
 * empties the three boxes, and md5 turns a string into lowercase MD5 hex text.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using selraria.modules;
namespace selraria.aspx
{
	/// <summary>
	/// changepassword 的摘要说明。
	/// </summary>
	public class changepassword : pagebase
	{
		csqlcon con=new csqlcon();
		public string msg;
		/// <summary>
		/// Set only in Page_Load, so on the postback that runs Button1_Click it is "1" only when
		/// the posted URL still carries the flag query.
		/// </summary>
		private string sflag;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox TextBox1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox TextBox2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox TextBox3;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Button Button2;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			string rawurl=this.Page.Request.RawUrl;
			// Matches "?flag" only when flag is the first query parameter; "&flag=1" is not found.
			if(rawurl.IndexOf("?flag")>0)
			{
				sflag=this.Page.Request.Params["flag"].ToString();
				 if (sflag=="1")
				 {
					 msg="alert('初次使用请修改密码!')";
				}
			
			}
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
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

		protected void Button1_Click(object sender, System.EventArgs e)
		{
			string opwd=TextBox1.Text;
			string npwd=TextBox2.Text;
			string npwd2=TextBox3.Text;
			string sql="select * from t_system_person where per_id='"+per.Userid.ToString()+"'";
			DataSet ds=con.getdataset(sql);
			
			// Rows[0] throws when no row matches the user id; the typed text is compared exactly
			// against the stored pwd column.
			if(opwd!=ds.Tables[0].Rows[0]["pwd"].ToString())
				
			{
				Response.Write("<script language=javascript>window.alert('旧密码输入错误!');</script>"); 
			}
			else if(opwd==npwd)
			{
				msg="alert('新密码不能和旧密码相同!')";
			}
			else if(npwd!=npwd2)
			{
				Response.Write("<script language=javascript>window.alert('重复输入密码必须一致!');</script>");
			}
			else
			{	

				// Repeating the old password in the where clause means the row changes only if it
				// still holds that password.
				string sSql="update t_system_person set pwd='"+npwd.Replace("'","''")+"' where per_id='"+per.Userid.ToString()+"' and pwd='"+opwd.Replace("'","''")+"'";
				try
				{
					con.executesql(sSql);
					Response.Write("<script language=javascript>window.alert('密码修改成功!');</script>"); 
				
				}
				catch
				{
					Response.Write("<script language=javascript>window.alert('旧密码输入错误!');</script>"); 
				}
				if (sflag=="1")
				{
					Page.Response.Redirect("../../frame/client.aspx");
				}
			}
			
			
			
		}
		

		protected void Button2_Click(object sender, System.EventArgs e)
		{
			TextBox1.Text="";
			TextBox2.Text="";
			TextBox3.Text="";
		}
		public string md5(string str,int code)
		{
			if(code==16)
			{
				// The 16-character form is characters 8 to 23 of the 32-character hex digest, so
				// it is the middle half of the full hash; any code other than 16 or 32 returns a
				// fixed 32-character string of zeros.
				return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower().Substring(8,16);
			}
			else if(code==32)
			{
				return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
			}
			return "00000000000000000000000000000000";
		}
	}
}
