/*
 * Lists, creates, restores and deletes SQL Server backup files in the BAK folder two levels above
 * the page. Every request rebinds the file list through MyFileBind. Every file name taken from the
 * text box first goes through GetBackupFilePath, which returns null for names that resolve outside
 * that folder. Backup and restore each run as one command batch on master over the Sqlconn1
 * connection string, using the database name from the DBname setting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Configuration;

namespace selraria.aspx.sys
{
	/// <summary>
	/// backup 的摘要说明。
	/// </summary>
	public class backup : System.Web.UI.Page
	{
        protected selraria.modules.Pager Pager1;
		public string msg="";
		private int  CurrentPage;
		string ConnStr=ConfigurationSettings.AppSettings["Sqlconn1"]; 
		string conn=ConfigurationSettings.AppSettings["SqlConn"];
		string DBname =ConfigurationSettings.AppSettings["DBname"];
		string tmpConnectionString = ConfigurationSettings.AppSettings["Sqlconn2"]; 
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlInputText pathTextBox;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Button backupButton;
		protected System.Web.UI.WebControls.Button restoreButton;
		protected System.Web.UI.WebControls.DataGrid grdSQ;
		protected System.Web.UI.WebControls.Label infoLabel;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Pager1.NavigationClick +=new System.EventHandler(Pager1_NavigationClick);
			this.Pager1.btn_add.Visible=false;
			this.Pager1.btn_modify.Visible=false;
            backupButton.Attributes.Add("onclick", "javascript:return confirm('如果有相同文件名，将会覆盖，是否确认用此文件名？');");
			// On first load the default backup name is DBname followed by a two-digit year, month
			// and day.
			if(!IsPostBack)
				pathTextBox.Value=DBname+DateTime.Now.ToString("yyMMdd");
			// Opening and closing the SqlConn connection makes the page fail on load when that
			// server cannot be reached.
			SqlConnection conn1=new SqlConnection(conn);
			conn1.Open();
			conn1.Close();
			MyFileBind();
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
			this.grdSQ.ItemDataBound+=new DataGridItemEventHandler(grdSQ_ItemDataBound);	

		}
		#endregion

		
		private void Pager1_NavigationClick(object sender, EventArgs e)
		{
            // The pager's msg value "del" means delete the file named in the text box; any other
            // navigation only rebinds the list for the new page.
            if (Pager1.msg == "del")
            {
								string fileName = pathTextBox.Value;
								if (fileName == "") infoLabel.Text = "请选择一条记录!";
								else
								{
									string tmpPath = GetBackupFilePath(pathTextBox.Value);
									if (tmpPath != null && File.Exists(tmpPath))
									{
										try
										{
											File.Delete(tmpPath);
										}
										catch
										{
											infoLabel.Text = "文件删除权限不够，请设置bak目录的完全访问权限。";
										} //文件被占用删除不了
									}
								}
								// Rebinding shows the list without the deleted file.
								MyFileBind();
								hd.Value = "";
            }
            else
            {         
            MyFileBind();
            }
		}

		//取得BAK目录下的备份文件路径，不在BAK目录内时返回null
		private string GetBackupFilePath(string fileName)
		{
			string baseDir = Path.GetFullPath(Server.MapPath("../../BAK/"));
			// The trailing separator keeps the prefix check from accepting a sibling folder whose
			// name only starts with BAK, such as BAK2.
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			// GetFullPath resolves any .. segments, so a name like ..\web yields a path outside
			// BAK and the next check returns null. A rooted name makes Combine drop baseDir and is
			// rejected the same way.
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName + ".bak"));
			if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
				return null;
			return fullPath;
		}

		//取得文件列表
		public void MyFileBind()
		{
			DirectoryInfo dir = new DirectoryInfo(Server.MapPath("../../BAK/"));
            grdSQ.DataSource = dir.GetFiles("*.bak");
            Pager1.RecordCount = dir.GetFiles("*.bak").Length;
            Pager1.SetPageGrid(grdSQ);
			grdSQ.DataBind();
            

		}
	

		//备份按钮事件
		protected void backupButton_Click(object sender, System.EventArgs e)
		{
			string tmpPath = GetBackupFilePath(pathTextBox.Value);
			if (tmpPath == null)
			{
				infoLabel.Text = "备份失败";
				return;
			}
			string tmpDBName =DBname;
			//生成SQL语句
			string tmpSQL = "use master;";
			// BACKUP DATABASE accepts variables for both the database name and the disk path, so
			// neither value is pasted into the SQL text.
			tmpSQL += "backup database @dbname to disk = @path;";
			SqlCommand tmpCommand = new SqlCommand(tmpSQL, new SqlConnection(ConnStr));

			//获取参数
			tmpCommand.Parameters.Add("@dbname", SqlDbType.Char);
			tmpCommand.Parameters["@dbname"].Value = tmpDBName;
			tmpCommand.Parameters.Add("@path", SqlDbType.Char);
			tmpCommand.Parameters["@path"].Value = tmpPath;

			//执行备份
			try
			{
				tmpCommand.Connection.Open();
				tmpCommand.ExecuteNonQuery();
				infoLabel.Text="备份成功! 您备份的文件名是:"+pathTextBox.Value+".bak";
			}
			catch(Exception Err)
			{
				infoLabel.Text="备份失败<br>" + Err.ToString();			
			}
			finally
			{
				// Runs on success and on failure, so the connection is closed and a newly written
				// file appears in the list.
				tmpCommand.Connection.Close();
				//重新加载文件夹数据，显示新的目录
				MyFileBind();         
			}
		}


		//按钮事件
		protected void restoreButton_Click(object sender, System.EventArgs e)
		{		
			string tmpPath = GetBackupFilePath(pathTextBox.Value);
			if (tmpPath == null)
			{
				infoLabel.Text = "恢复失败";
				return;
			}
			string tmpDBName =DBname; 
			//生成SQL语句
			string tmpSQL = "use master;";
			// Taking the database offline with ROLLBACK IMMEDIATE ends other sessions' open work
			// so RESTORE with REPLACE can overwrite it. The batch starts in master because the
			// target database must not be in use.
			tmpSQL= tmpSQL+" ALTER DATABASE " +tmpDBName+ " SET OFFLINE WITH ROLLBACK IMMEDIATE ";//强行断开数据库所有连接
			tmpSQL = tmpSQL + " Restore Database "+tmpDBName+" From Disk= @path with REPLACE " ;
			// Brings the restored database back online as the last statement of the same batch.
			tmpSQL =tmpSQL+ "ALTER DATABASE " +tmpDBName+ " SET ONLINE WITH ROLLBACK IMMEDIATE";//重新联上数据库
			SqlCommand tmpCommand = new SqlCommand(tmpSQL, new SqlConnection(ConnStr));
			tmpCommand.Parameters.Add("@path", SqlDbType.NVarChar);
			tmpCommand.Parameters["@path"].Value = tmpPath;
			//执行恢复
			try
			{
				tmpCommand.Connection.Open();
				tmpCommand.ExecuteNonQuery();
				infoLabel.Text="恢复成功!因数据库已经关闭,请重新登陆";
			}
			catch(Exception Err)
			{
                infoLabel.Text = "恢复失败<br>" + Err.ToString();				
			}
			finally
			{
				tmpCommand.Connection.Close();
				//重新加载文件夹数据，显示新的目录
				MyFileBind();         
			}

			}

		
		private void KillSPID(string DBName)
 {
     String strDBName=DBName;
     //查看连接数据库的进程 
			string sql = String.Empty;
			string strKill = String.Empty;
			try
			{
				SqlConnection conn = new SqlConnection();
				// A second connection runs the kill commands, because the first stays busy with
				// the open reader until it is closed.
				SqlConnection kconn = new SqlConnection();
				conn.ConnectionString = tmpConnectionString;
				kconn.ConnectionString = tmpConnectionString;
				conn.Open();
				kconn.Open();
				sql = "select spid from master..sysprocesses where dbid=db_id(@dbname)";
				SqlCommand cmd =new SqlCommand(sql,conn);
				cmd.Parameters.AddWithValue("@dbname", strDBName);
				SqlDataReader dr = cmd.ExecuteReader();
				SqlCommand cmdKill= new SqlCommand();
				cmdKill.Connection = kconn;
				while (dr.Read())
				{
					strKill ="kill " + dr["spid"].ToString();
					cmdKill.CommandText = strKill;
					cmdKill.CommandType = System.Data.CommandType.Text;
					cmdKill.ExecuteNonQuery();
				}
				dr.Close();
				conn.Close();
				kconn.Close();
			}
			catch(Exception ex)
			{
                infoLabel.Text = ex.ToString();
			}
 }

 

		//绑定文件夹中的内容
		private void grdSQ_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
           
			//绑定行索引
			if(e.Item.ItemIndex!=-1)
			{
				// Numbers rows across pages: index 0 on page 3 with page size 10 gives 0+1+2*10 =
				// 21. The header row has index -1 and gets no number.
				int Number=e.Item.ItemIndex+1+(Pager1.CurrentPageIndex-1)*Pager1.PageSize;
				this.CurrentPage=Number;
				e.Item.Cells[0].Text = Number.ToString();
			}
			if(e.Item.ItemType== ListItemType.Item ||e.Item.ItemType== ListItemType.AlternatingItem)			
			{
				// Drops the last four characters, the .bak extension, so clicking the row for
				// db1.bak passes db1 to the client script. That is the form GetBackupFilePath
				// expects.
				string tmp_filename=e.Item.Cells[1].Text.Substring(0,e.Item.Cells[1].Text.Length-4);
				e.Item.Attributes.Add("onclick","OnRowClick('grdSQ','pathTextBox','"+tmp_filename+"')");				
			}			
		}
	}
}
