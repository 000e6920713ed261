/*
 * Manages the settings row in t_system_info: notice text, customer name and serial, and the system
 * mailbox. It also handles registration against a hardware id, a full data reset and date-bounded
 * purges of selected tables. Page_Load fills the form from the first row and records in ViewState
 * whether a row existed; Button1_Click uses that to choose insert or update. Most statements are
 * built as strings with single quotes doubled and run through csqlcon.executesql. The update
 * statements have no WHERE clause, so they change every row.
 */
using System;
using System.Management;
using System.Text;

namespace selraria.aspx.sys
{
	/// <summary>
	/// system_set 的摘要说明。
	/// </summary>
	public class system_set : selraria.pagebase
	{
		#region Web 窗体设计器生成的代码
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.HtmlControls.HtmlTable table_info;
		protected System.Web.UI.HtmlControls.HtmlTextArea content;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden content2;
		protected System.Web.UI.HtmlControls.HtmlTable table_reg;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox tb_custom;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox tb_jq;
		protected System.Web.UI.WebControls.Button btn_jq;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox tb_sn;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.Button btn_register;
		protected System.Web.UI.HtmlControls.HtmlTable table_email;
		protected System.Web.UI.WebControls.Label Label14;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.TextBox tb_email;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator7;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected System.Web.UI.WebControls.Label Label15;
		protected System.Web.UI.WebControls.TextBox tb_user;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.TextBox tb_pwd;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.TextBox tb_smtp;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.TextBox tb_port;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator6;
		protected System.Web.UI.WebControls.CheckBox ck;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Button btn_test;
		protected System.Web.UI.WebControls.Button btn_save_eamil;
		protected System.Web.UI.HtmlControls.HtmlTable tb_cs;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.Button btn_cs;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.CheckBoxList tb_list;
		protected System.Web.UI.WebControls.RadioButton rb1;
		protected System.Web.UI.WebControls.RadioButton rb2;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.HtmlControls.HtmlInputText txt_e_date;
		protected System.Web.UI.WebControls.Button btn_ok;
			
	

		private csqlcon con=new csqlcon();
		private DES des=new DES();
    protected System.Web.UI.WebControls.Button btn_del;
		/// <summary>
		/// Kept in ViewState so the value set on first load survives postbacks; it reads false when
		/// never set.
		/// </summary>
		public bool isnew
		{
			set{this.ViewState["isnew"]=value;}
			get
			{
				Object r=this.ViewState["isnew"];
				if(r==null)return false;
				return (bool)r;
			}
		}



		#endregion



		#region 页面加载

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				string sql="select * from t_system_info ";
				System.Data.DataTable dt=con.getdatatable(sql,"a");
				// With no row the form stays empty and isnew is set, so the first save inserts
				// instead of updating.
				if(dt.Rows.Count>0)
				{
                    content.Value = dt.Rows[0]["content"].ToString();                  
					tb_custom.Text =dt.Rows[0]["custom"].ToString();
					tb_sn.Text =dt.Rows[0]["sn"].ToString();

					tb_email.Text =dt.Rows[0]["email"].ToString();//系统邮箱地址
					tb_user.Text =dt.Rows[0]["email_user"].ToString();//用户名
					// The password goes into the value attribute rather than Text, so the stored
					// password is present in the page's markup.
					tb_pwd.Attributes.Add("value",dt.Rows[0]["email_pwd"].ToString());//密码
					tb_smtp.Text =dt.Rows[0]["email_smtp"].ToString();//SMTP
					tb_port.Text =dt.Rows[0]["email_port"].ToString();//端口
					// if_use holds "1" for enabled; any other value leaves the box unchecked.
					ck.Checked=dt.Rows[0]["if_use"].ToString()=="1"?true:false;//使用启用

					isnew=false;
				}
				else
				{
					isnew=true;
				}
			}

		}
		#endregion

		#region 保存信息按钮
		protected void Button1_Click(object sender, System.EventArgs e)
		{
			// Doubling single quotes keeps the text inside the SQL string literal, so it's becomes
			// it''s.
			string cont=content.Value.Replace("'","''");
			string sql="";
			if(isnew)sql="insert into t_system_info(content) values('"+cont+"')";
			else sql="update t_system_info set content='"+cont+"'";
			try
			{
				con.executesql(sql);
				ShowMessage("保存成功!");

			}
			catch
			{
				ShowMessage("保存失败,请联系管理员!");
			}
		}
		#endregion

		#region 注册按钮单击
		protected void btn_register_Click(object sender, System.EventArgs e)
		{

			// Page.IsValid is false when any validator failed, since server-side validation runs
			// before click handlers.
			if(!Page.IsValid)return;
			string st_username=tb_custom.Text;
			string st_password=tb_sn.Text;
			string cpu=getcpu();//得到硬件
			string tmp=st_password;
			try
			{
				// The serial is expected to be this machine's id from getcpu, encrypted with the
				// fixed key shown. DesDecrypt returns an empty string instead of throwing on a bad
				// serial, and that then fails the comparison below.
				tmp=des.DesDecrypt(tmp,"CHANGEME");
			}
			catch
			{
				tmp="";
                tb_sn.Text = "";
                ShowMessage("注册号不正确!");
                return;
			}
			// Registration succeeds only when the decrypted serial equals this machine's trimmed
			// id, so a serial made for one server is rejected on another.
			if(cpu.Trim()!=tmp)
			{
				tb_sn.Text="";
				ShowMessage("注册号不正确!");
			}
			else 
			{
				// Stores the serial as entered, still encrypted, next to the customer name.
				string sql="update t_system_info set custom='"+st_username.Replace("'","''")+"',sn='"+st_password.Replace("'","''")+"'";
				try
				{
					con.executesql(sql);
					ShowMessage("注册成功!");
					
				}
				catch 
				{
					ShowMessage("注册失败!");
				}
			}
		}
		#endregion



		#region 得到硬件信息
		public string getmac()
		{
			string st=null;
			ManagementClass mc=new ManagementClass("Win32_NetworkAdapterConfiguration");
			ManagementObjectCollection moc = mc.GetInstances();
			// Takes the first adapter with IP enabled; if none has it, st stays null and the
			// Replace below throws.
			foreach(ManagementObject mo in moc)
			{
				if((bool)mo["IPEnabled"])
				{
					st=mo["MacAddress"].ToString();
					break;
				}
			}
			mc.Dispose();
			moc.Dispose();
			// Strips the colons, so 00:1A:2B:3C:4D:5E becomes 001A2B3C4D5E.
			st=st.Replace(":","");
			return st;
		}

        ///

        /// 获取CPU序列号代码

        ///

        /// string
        public string getcpu()
        {

            string strCpu = null;

            ManagementClass myCpu = null;

            try
            {
                myCpu = new ManagementClass("Win32_Processor");//Mono 的构造函数即抛出异常,须在 try 内才能取得下面的替代值
                ManagementObjectCollection myCpuConnection = myCpu.GetInstances();
                foreach (ManagementObject myObject in myCpuConnection)
                {
                    // Only the first processor's ProcessorId is used.
                    strCpu = myObject.Properties["ProcessorId"].Value.ToString();
                    break;
                }
            }
            catch (Exception)
            {
                // When WMI cannot be queried, the id falls back to the Base64 of the application's
                // base directory, so it then depends on the install path rather than the hardware.
                strCpu = EnBase64(AppDomain.CurrentDomain.BaseDirectory);//如果servername是null请改为Application["temppath"].ToString();

            }
            finally
            {
                if (myCpu != null) myCpu.Dispose();
            }

            return strCpu;
        }

        public string EnBase64(string s)
        {

            // Encoding.Default makes the result depend on the server's code page when the path has
            // non-ASCII characters.
            return Convert.ToBase64String(Encoding.Default.GetBytes(s));

        }
		#endregion

		#region 取得激清码按钮单击
		protected void btn_jq_Click(object sender, System.EventArgs e)
		{
			// Shows the same id that btn_register_Click later compares with the decrypted serial.
			tb_jq.Text=getcpu();
		}
		#endregion
		#region 保存邮箱信息
		protected void btn_save_eamil_Click(object sender, System.EventArgs e)
		{
			string sql="";
			string use="";
			// Saves only when all validators passed; the checkbox is stored as "1" or "0" in
			// if_use.
			if(!IsValid)return;
			if(ck.Checked)use="1";else use="0";
			sql="update t_system_info set email='"+tb_email.Text.Replace("'","''")+"',email_user='"+tb_user.Text.Replace("'","''")+"',email_pwd='"+tb_pwd.Text.Replace("'","''")+"',email_smtp='"+tb_smtp.Text.Replace("'","''")+"',email_port='"+tb_port.Text.Replace("'","''")+"',if_use='"+use+"'";
			con.executesql(sql);
			ShowMessage("系统邮箱保存成功!");

		}
		#endregion

        //初始化系统
        protected void btn_cs_Click(object sender, System.EventArgs e)
        {
            
            
            
            // XACT_ABORT ON makes a runtime error roll back the whole transaction and end the
            // batch. Rows kept: the two named classes, baseinfo ids up to 10, the admin person,
            // holiday settings up to id 6, and role 1's rights and users. The settings row is
            // blanked, not deleted.
            string sql = @"set XACT_ABORT ON begin tran 
                    TRUNCATE TABLE t_kq_arrange_class
                    TRUNCATE TABLE t_kq_arrange_define
                    TRUNCATE TABLE t_kq_attend_day
                    TRUNCATE TABLE t_kq_attend_month
                    TRUNCATE TABLE t_kq_attend_month_mx
                    delete from t_kq_class where class_name not in ('休息','节日')
                    TRUNCATE TABLE t_kq_class_exc
                    TRUNCATE TABLE t_kq_feast
                    TRUNCATE TABLE t_kq_log
                    TRUNCATE TABLE t_kq_rule_define

                    delete from t_system_baseinfo where id>10
                    TRUNCATE TABLE t_system_department 
                    delete from t_system_person where per_id<>'admin' 
                    TRUNCATE TABLE t_person_holiday 
                    delete from t_holiday_set where id>6 
                    TRUNCATE TABLE t_flow_define   
                    TRUNCATE TABLE t_holiday_apply
                    TRUNCATE TABLE t_holiday_approve
                    TRUNCATE TABLE t_holiday_tj
                    TRUNCATE TABLE t_leave_count 
                    TRUNCATE TABLE t_nxj 
                    TRUNCATE TABLE t_file 
                    update t_system_info set content='',custom='',sn='',num='',start='',
                         email='',email_user='',email_pwd='',email_smtp='',email_port='',if_use='0' 

                    delete from t_system_role_right where role_id<>1  
                    delete from t_system_role_user where role_id<>1 
                    TRUNCATE TABLE t_system_user_right 
                    if(@@ERROR<>0) begin rollback tran return end commit tran";
            try
            {
                con.executesql(sql);
                ShowMessage("初始化完成!");
            }
            catch
            {
                ShowMessage("初始化失败!");
            }
        }


        //清除时间数据
        protected void btn_ok_Click(object sender, System.EventArgs e)
        {
            // Both branches append to one transaction. If neither radio button is checked or no
            // item is selected, only the empty begin and commit run.
            string sql = "set XACT_ABORT ON begin tran ";
            string e_date=txt_e_date.Value;
            if (rb1.Checked)
            {
                // Items are read by position, so the list must hold at least four entries, and
                // each item's value is used as the table name.
                if (tb_list.Items[0].Selected) sql += " delete from " + tb_list.Items[0].Value;
                if (tb_list.Items[1].Selected) sql += " delete from " + tb_list.Items[1].Value;
                if (tb_list.Items[2].Selected) sql += " delete from " + tb_list.Items[2].Value;
                if (tb_list.Items[3].Selected) sql += " delete from " + tb_list.Items[3].Value;
            }
            if (rb2.Checked)
            {   
                // The date is required only for the bounded purge.
                if (e_date == "")
                {
                    ShowMessage("日期不能为空!");
                    return ;
                }
                e_date = e_date.Replace("'", "''");
                // Each table is filtered on its own date column, matched by position: log_date,
                // ac_date, kq_date, apply_date. Rows on or before the entered date are deleted.
                if (tb_list.Items[0].Selected)
                    sql += " delete from " + tb_list.Items[0].Value+" where log_date<='"+e_date+"'";
                if (tb_list.Items[1].Selected)
                    sql += " delete from " + tb_list.Items[1].Value + " where ac_date<='" + e_date + "'";
                if (tb_list.Items[2].Selected)
                    sql += " delete from " + tb_list.Items[2].Value + " where kq_date<='" + e_date + "'";
                if (tb_list.Items[3].Selected)
                    sql += " delete from " + tb_list.Items[3].Value + " where apply_date<='" + e_date + "'";
            }
            sql += " if(@@ERROR<>0) begin rollback tran return end commit tran  ";
            try
            {
                con.executesql(sql);
                ShowMessage("完成!");
            }
            catch
            {
                ShowMessage("失败!");
            }
            
     }


        //测试邮件
     protected void btn_test_Click(object sender, System.EventArgs e)
     {
         System.Net.Mail.SmtpClient client =new System.Net.Mail.SmtpClient();
         client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
         client.Host = tb_smtp.Text; //替换邮箱SMTP服务器
         // The port is parsed outside the try, so a non-numeric port throws out of the handler
         // instead of showing the failure message.
         client.Port = Convert.ToInt32(tb_port.Text);
         client.Credentials = new System.Net.NetworkCredential(tb_user.Text, tb_pwd.Text); //替换身份验证的用户名和口令


         // Sends from the entered mailbox to itself using the values now in the form, so settings
         // can be tested before they are saved.
         System.Net.Mail.MailMessage msg = new  System.Net.Mail.MailMessage(tb_email.Text,tb_email.Text);

        

         msg.Subject="测试邮件";
         msg.Body = "测试邮件";

         msg.BodyEncoding=System.Text.Encoding.UTF8;
         msg.IsBodyHtml = true;
         msg.Priority= System.Net.Mail.MailPriority.High;
         try
         {
             client.Send(msg);
             ShowMessage("成功!");
         }
         catch
         {
             ShowMessage("失败，重新设置参数!");
         }
          }
	}
}
