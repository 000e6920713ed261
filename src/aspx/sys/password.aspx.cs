/*
 * Handles the password-recovery button. It reads SMTP settings from the first row of
 * t_system_info, looks up the stored pwd for the entered per_id in t_system_person, and emails it
 * to the entered address. The checks run in order: page validators, user existence, email match,
 * then sending. Each outcome is stored in msg as a JavaScript alert snippet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net.Mail;
using System.Text;
namespace selraria.aspx.sys
{
    public partial class password : System.Web.UI.Page
    {
        csqlcon con = new csqlcon();
       /// <summary>
       /// Stays empty on loads without a click. Every path past the validator check in
       /// btn_pwd_Click sets it.
       /// </summary>
       public string msg="";
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
        protected void btn_pwd_Click(object sender, EventArgs e)
        {
            // Stops when any validator on the page failed.
            if (!IsValid)
                return;
            string a_pwd = "";
            string pwd = "";
            string smtp_email = "";
            string smtp_username = "";
            string smtp_server = "";
            string smtp_password = "";
           
            string smtp_port = "";
            string mail_subject = "";
            string mail_body = "";
            // Only the first row is read. If the table is empty, the smtp strings stay empty,
            // Convert.ToInt32("") throws, and the outer catch handles it.
            SqlDataReader dr = con.getdatareader("select * from t_system_info");
            if (dr.Read())
            {
                smtp_email = dr["email"].ToString();
                smtp_username = dr["email_user"].ToString();
                smtp_server = dr["email_smtp"].ToString();
                smtp_password = dr["email_pwd"].ToString();
                smtp_port = dr["email_port"].ToString();
            }
            dr.Close();
            // Closes the reader and connection from getdatareader before the next query.
            con.sqlcon.Close();
            // Single quotes are doubled so the typed id stays inside the literal: O'Neil becomes
            // O''Neil.
            DataTable dt = con.getdatatable("select pwd from t_system_person where per_id='"+tb_perid.Text.Replace("'", "''")+"'","a");
            if (dt.Rows.Count > 0)
                a_pwd = dt.Rows[0]["pwd"].ToString();
            else
            {
                msg = "alert('该用户不存在,请重输!')";
                return;
            }
            if (tb_email.Text != tb_perid.Text + "@mail.example")
            {
                msg = "alert('邮箱不是该用户的邮箱,请重输!')";
                return;
            }
            try
            {
               
                SmtpClient s = new SmtpClient();
                s.DeliveryMethod = SmtpDeliveryMethod.Network;
               
                s.Host = smtp_server;
                s.Port = Convert.ToInt32(smtp_port);
                s.Credentials = new System.Net.NetworkCredential(smtp_username, smtp_password);
                mail_subject = "找回密码";
                mail_body = tb_perid.Text + " 登录密码：" + a_pwd;
              
                MailMessage mailmessage = new MailMessage(smtp_email, tb_email.Text);
                mailmessage.Subject = mail_subject;
                mailmessage.Body = mail_body;
                mailmessage.BodyEncoding = System.Text.Encoding.UTF8;
                mailmessage.IsBodyHtml = true;
                mailmessage.Priority = MailPriority.High;
                // The inner catch handles send failures apart from setup errors such as a bad
                // port, which the outer catch handles.
                try
                {
                    s.Send(mailmessage);
                    msg = "alert('发送成功!');window.top.close();";
                }
                catch
                {
                    msg = "alert('发送失败,请联系管理员!')";
                    return;
                }
            }
            catch
            {
                msg = "alert('请联系管理员检查系统邮箱设置!')";
                return;
            }
        }

    }
}
