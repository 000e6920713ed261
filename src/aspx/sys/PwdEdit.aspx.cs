/*
 * Lets the signed-in user change their password. btnOK_Click loads the user's t_system_person row
 * by per.Userid, compares the typed old password with its pwd column, checks that both new entries
 * match, and then updates pwd. btnCancel_Click only clears the three boxes. Every outcome is
 * reported as a script alert written into the response.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace selraria.aspx.sys
{
	public class PwdEdit : pagebase
	{
		protected HtmlForm Form1;
		protected Image Image1;
		protected Label Label1;
		protected TextBox txtOldPwd;
		protected Label Label2;
		protected TextBox txtNew;
		protected Label Label3;
		protected TextBox txtReNew;
		protected Button btnOK;
		protected Button btnCancel;

		public string msg="";
		csqlcon	 con=new csqlcon();
	
		protected void Page_Load(object sender, System.EventArgs e)
		{			
		}
		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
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

		/// <summary>
		/// Only empties the text boxes; nothing is written to the database.
		/// </summary>
		protected void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.txtOldPwd.Text="";
			this.txtNew.Text="";
			this.txtReNew.Text="";
		}

		protected void btnOK_Click(object sender, System.EventArgs e)
		{
			string txtPwd=txtOldPwd.Text;
			string s_new=txtNew.Text;
			string s_newone=txtReNew.Text;
			
			string sqlstr = "select * from t_system_person where per_id='" + per.Userid + "'";
            System.Data.DataSet dsPassword = con.getdataset(sqlstr);
			try
			{
				// If the query returns no row for the user, Rows[0] throws and the catch below
				// shows the same wrong-old-password alert.
				if (txtPwd!=dsPassword.Tables[0].Rows[0]["pwd"].ToString()) 
				{
					Response.Write("<script language=javascript>window.alert('旧密码输入错误!');</script>");
					return;
				}

				// The comparison is exact and case-sensitive, and two empty boxes pass it.
				if (s_new != s_newone)
				{
					Response.Write("<script language=javascript>window.alert('重复输入密码必须一致!');</script>");
					return;
				}

				// The where clause also requires the old password, so the update changes no row if
				// pwd no longer matches the value checked above.
				string sql1="update t_system_person set pwd='"+s_new.Replace("'", "''")+"' where per_id='"+per.Userid+"' and pwd='"+txtPwd.Replace("'", "''")+"'";
				con.executesql(sql1);
				Response.Write("<script language=javascript>window.alert('密码修改成功!');</script>");
			}
			catch
			{
				Response.Write("<script language=javascript>window.alert('旧密码输入错误!');</script>");
			}
				
		}
	}
}
