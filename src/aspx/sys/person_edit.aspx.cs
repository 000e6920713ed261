/*
 * Adds or edits one person record together with that person's role links. On first load it fills
 * the marital-status list and the role checklist from t_system_baseinfo. It then either prepares a
 * new record prefilled with the department passed in the request, or loads the row named by the id
 * query parameter and ticks that person's roles. Saving sends one transaction that inserts or
 * updates the person and writes a t_system_role_user row for each ticked role. The isnew and id
 * properties carry the mode and the row key across postbacks through view state.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;



namespace selraria.aspx.sys
{
	/// <summary>
	/// person_edit 的摘要说明。
	/// </summary>
	public class person_edit : pagebase
	{
		/// <summary>
		/// This page creates its own csqlcon. Each read below closes con.sqlcon when it is done.
		/// </summary>
		private csqlcon con=new csqlcon();

		protected System.Web.UI.WebControls.RadioButton rbtMale;
		protected System.Web.UI.WebControls.RadioButton rbtFemale;
		protected System.Web.UI.WebControls.DropDownList dropDept;
		/// <summary>
		/// show_person declares a local sql for its person query but assigns this field for its
		/// role query.
		/// </summary>
		public string sql;
		public string msg;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Button btn_save;
		protected System.Web.UI.WebControls.Button btn_close;
		protected System.Web.UI.WebControls.Label Label12;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlInputText tb_per_id;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Label Label14;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.HtmlControls.HtmlInputText tb_per_name;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.Label lblPro_Type;
		protected System.Web.UI.WebControls.RadioButton rb_man;
		protected System.Web.UI.WebControls.RadioButton rb_woman;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.DropDownList ddl_marriage;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.Label lbl_work_time;
		protected System.Web.UI.HtmlControls.HtmlInputText txt_work_time;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.TextBox tb_duty;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.TextBox tb_dept;
		protected System.Web.UI.WebControls.Button btn_dept;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd_dept;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.Label lbl_pwd;
		protected System.Web.UI.WebControls.TextBox tb_pwd;
		protected System.Web.UI.WebControls.Button btn_pwd_view;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.TextBox tb_kq_dept;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd_kq_dept;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.TextBox tb_kq_pername;
		protected System.Web.UI.WebControls.Button Button2;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd_perid;
		protected System.Web.UI.WebControls.Label Label13;
		protected System.Web.UI.WebControls.TextBox tb_memo;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.CheckBoxList cklist_role;

		/// <summary>
		/// Stays false until Page_Load sets it. It is true for a new person, and false for an
		/// existing one or after a successful insert.
		/// </summary>
		public bool isnew		//用作ViewState             
		{  
			get{
				object o=ViewState["isnew"];
				if (o==null) return false;
				return (bool) o;
			}
			set{ViewState["isnew"]=value;}
		}
		
		/// <summary>
		/// Row id of the person in t_system_person. It holds -1 while the record is new and the
		/// database id after the first save, which the update's where clause uses.
		/// </summary>
		public string id
		{
			get
			{
				object o=ViewState["id"];
				if (o==null) return "";
				return (string) o;
			}
			set{ViewState["id"]=value;}
		}

		/// <summary>
		/// Department taken from the request for a new person. btn_save_Click declares a local
		/// deptid read from hd_dept, so saving does not use this property.
		/// </summary>
		public string deptid		
		{
			get
			{
				object o=ViewState["deptid"];
				if (o==null) return string.Empty;
				return (string) o;
			}
			set{ViewState["deptid"]=value;}
		}

		public string deptname		
		{
			get
			{
				object o=ViewState["deptname"];
				if (o==null) return string.Empty;
				return (string) o;
			}
			set{ViewState["deptname"]=value;}
		}

		/// <summary>
		/// Doubles single quotes for use inside a quoted SQL literal, so O'Neil becomes O''Neil.
		/// Null becomes an empty string.
		/// </summary>
		private static string sqlstr(string s)
		{
			if (s==null) return "";
			return s.Replace("'","''");
		}


		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (! IsPostBack)
			{
				// Both lists are bound before show_person runs, because it selects values in them;
				// before binding they have no items to select.
				bind_marriage();
				list_role();
				string key=this.Page.Request.QueryString["id"];
				// For a new person these request values prefill both the department fields and the
				// kq department fields.
				deptname=Request.Params["deptname"];
				deptid=Request.Params["deptid"];
				//将人员编号、姓名作为keystring传过来。新加人员时，人员ID为空，只有deptname,deptid
				if (key =="" || key == null)
				{
					isnew=true;
					// -1 marks an unsaved record. While isnew is true, saving takes the insert
					// branch, so this id never reaches a where clause.
					id="-1";
					tb_dept.Text=deptname;
					hd_dept.Value=deptid;
					//考勤部门
					tb_kq_dept.Text=deptname;
					hd_kq_dept.Value=deptid;
					
					//设定初始时间格式
					txt_work_time.Value=DateTime.Now.ToString("yyyy-MM-dd");
				}
				else
				{
					isnew=false;
					id=key;
					show_person(key);
				}
			}
		}

		//婚姻状况
		private void bind_marriage()
		{
			sql="select * from t_system_baseinfo where info_type='婚姻状况' order by sort_id";
			DataTable dt=con.getdatatable(sql,"a");
			ddl_marriage.DataSource=dt;
			ddl_marriage.DataTextField="info_name";
			ddl_marriage.DataValueField="info_name";
			ddl_marriage.DataBind();
			// The leading item has an empty value, so a new record starts with no marital status
			// chosen.
			ddl_marriage.Items.Insert(0,new ListItem("=婚姻状况=",""));
		}
		//角色类型
		private void list_role()
		{
			sql="select id,info_name,info_code from t_system_baseinfo where info_type='角色类型' order by sort_id";
			DataTable dt=con.getdatatable(sql,"a");
			cklist_role.DataSource=dt;
			cklist_role.DataTextField="info_name";
			// Item values are t_system_baseinfo ids, and saving writes them as role_id into
			// t_system_role_user.
			cklist_role.DataValueField="id";
			cklist_role.DataBind();
		}
		
		#region 根据记录号显示数据
		public void show_person(string id)
		{
			// The subquery supplies the department name shown in tb_dept, while dept_id goes to
			// the hidden field.
			string sql="select per_id,per_name,duty,sex,marriage_state,dept_id,(select dept_name from t_system_department where id=dept_id) deptname,work_time,pwd,memo,manager_dept_id,manager_dept_name,manager_per_id,manager_per_name   from t_system_person where id='"+sqlstr(id)+"'";
			SqlDataReader dr=con.getdatareader(sql);
			if (dr.Read())
			{
				tb_per_id.Value=dr["per_id"].ToString();
				tb_per_name.Value=dr["per_name"].ToString();
				// Any sex value other than the tested one ticks the second radio button, including
				// an empty one.
				if (dr["sex"].ToString()=="男")
					rb_man.Checked=true;
				else
					rb_woman.Checked=true;
				// A stored value missing from the bound list makes this assignment throw.
				ddl_marriage.SelectedValue=dr["marriage_state"].ToString();
				tb_duty.Text=dr["duty"].ToString();
				tb_dept.Text=dr["deptname"].ToString();
				hd_dept.Value=dr["dept_id"].ToString();
				// A null work_time turns into an empty string and leaves the field blank.
				// Otherwise the column is cast to DateTime and written as a four-digit year, a
				// two-digit month and a two-digit day, joined by dashes.
				txt_work_time.Value=(dr["work_time"].ToString() != null && dr["work_time"].ToString() !="")?((DateTime) dr["work_time"]).ToString("yyyy-MM-dd"):"";
				// In password mode a TextBox does not render its Text, so the stored password is
				// placed in the value attribute to appear in the rendered input.
				tb_pwd.Attributes.Add("value",dr["pwd"].ToString());
				tb_memo.Text=dr["memo"].ToString();

				hd_kq_dept.Value=dr["manager_dept_id"].ToString();
				tb_kq_dept.Text=dr["manager_dept_name"].ToString();
				tb_kq_pername.Text=dr["manager_per_name"].ToString();
				hd_perid.Value=dr["manager_per_id"].ToString();

			}
			dr.Close();
			con.sqlcon.Close();

			//分解角色类型
			ListItem item=new ListItem();
			// Roles are looked up by the employee number just placed in tb_per_id, not by the row
			// id.
			sql="select u.per_id,u.role_id,b.info_name,b.info_code from t_system_role_user u,t_system_baseinfo b where u.role_id=b.id and b.info_type='角色类型' and u.per_id='"+sqlstr(tb_per_id.Value)+"'";
			SqlDataReader dr2=con.getdatareader(sql);
			while (dr2.Read())
			{
				item.Value=dr2["role_id"].ToString();
				item.Text=dr2["info_name"].ToString();

				if (cklist_role.Items.Contains(item) )  //避免item.value="" 相同
				{
					// Each of the person's current roles is ticked and coloured red.
					cklist_role.Items.FindByValue(item.Value).Selected=true;
					cklist_role.Items.FindByValue(item.Value).Attributes.CssStyle.Add("color","red");
				}
			}
			dr2.Close();
			con.sqlcon.Close();


		}
		#endregion

		#region Web Form 设计器生成的代码

		override protected void OnInit(EventArgs e)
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

		/// <summary>
		/// Validates the form and reads every field. A new person first has their per_id checked
		/// against existing rows, then is inserted with one role row per ticked item. An existing
		/// person's row is updated by id, and their role rows are deleted and reinserted.
		/// </summary>
		protected void btn_save_Click(object sender, System.EventArgs e)
		{
			if (!Page.IsValid)
				return;
			sql="";
			string per_id=tb_per_id.Value;
			string per_name=tb_per_name.Value;
			if (per_id=="" || per_id==null)
			{
				ShowMessage("员工编号不能为空!");
				return;
			}
			if (per_name=="" || per_name==null)
			{
				ShowMessage("员工姓名不能为空!");
				return;
			}
			string sex;
			if (rb_man.Checked)
				sex="男";
			else
				sex="女";
			string marriage=ddl_marriage.SelectedValue;
			string deptid=hd_dept.Value;
			string prof=tb_duty.Text;
			string memo=tb_memo.Text;
			string pwd=tb_pwd.Text;
			string jobtime;
			// jobtime is either the SQL literal null or a quoted, escaped string assigned to
			// @worktime in the batch. For example, an empty field yields set @worktime=null.
			if (txt_work_time.Value=="") jobtime="null"; else jobtime="'"+sqlstr(txt_work_time.Value)+"'";
			//考勤部门
			string managerdeptid=hd_kq_dept.Value;
			string managerdeptname=tb_kq_dept.Text;
			string managerperid=hd_perid.Value;
			string managerpername=tb_kq_pername.Text;
			

			string role_id="";
			SqlDataReader dr;
			if (isnew)
			{ 
				// An existing row with the same per_id stops the save before anything is written.
				dr=con.getdatareader("select per_id from t_system_person where per_id='"+sqlstr(per_id)+"'");
				if(dr.Read())
				{
					ShowMessage("该员工编号已存在,请重输入！");
					dr.Close();
					con.sqlcon.Close();
					return;
				}
				dr.Close();
				con.sqlcon.Close();
				// XACT_ABORT ON makes a run-time error abort and roll back the whole transaction,
				// so the person row and the role rows succeed or fail together.
				sql="declare @worktime datetime " +
					" set XACT_ABORT ON begin tran " +
					" set @worktime="+jobtime+
					" insert into t_system_person(per_id,per_name,sex,dept_id,duty,marriage_state,work_time,pwd,memo,manager_dept_id,manager_dept_name,manager_per_id,manager_per_name) values('"+sqlstr(per_id)+"','"+sqlstr(per_name)+"','"+sex+"','"+sqlstr(deptid)+"','"+sqlstr(prof)+"','"+sqlstr(marriage)+"',@worktime,'"+sqlstr(pwd)+"','"+sqlstr(memo)+"','"+sqlstr(managerdeptid)+"','"+sqlstr(managerdeptname)+"','"+sqlstr(managerperid)+"','"+sqlstr(managerpername)+"')";
				try
				{
					for (int i=0;i<cklist_role.Items.Count;i++)
					{
						if (cklist_role.Items[i].Selected)
						{
							role_id=cklist_role.Items[i].Value;
							sql=sql+" insert into t_system_role_user(role_id,per_id) values('"+sqlstr(role_id)+"','"+sqlstr(per_id)+"') ";
						}

					}

					// @@ERROR holds only the status of the statement just before it, so this check
					// covers the last insert; earlier errors are handled by XACT_ABORT.
					sql=sql+" if(@@ERROR<>0) begin rollback transaction return end commit tran ";
					con.executesql(sql);
					ShowMessage("保存成功!");
					// After a successful insert the page switches to edit mode and keeps the new
					// row id, so a second click updates instead of inserting again.
					isnew=false;
					// The new row id is found again through the per_id that was just inserted.
					id=con.getdatatable("select id from t_system_person where per_id=@per_id","a",new SqlParameter("@per_id",per_id)).Rows[0]["id"].ToString();
				}
				catch (Exception ex)
				{
                    ShowMessage("保存失败!" + ex.Message);
				}
				finally
				{
					dr.Close();
					con.sqlcon.Close();
				}
			}
			else
			{
				// Updates the row found by the id property, including per_id itself.
				sql="declare @worktime datetime " +
					" set XACT_ABORT ON begin tran " +
					" set @worktime="+jobtime+"" +
					"  update t_system_person " +
					"set per_id='"+sqlstr(per_id)+"',per_name='"+sqlstr(per_name)+"',sex='"+sex+"',dept_id='"+sqlstr(deptid)+"',duty='"+sqlstr(prof)+"',marriage_state='"+sqlstr(marriage)+"',work_time=@worktime,pwd='"+sqlstr(pwd)+"',memo='"+sqlstr(memo)+"',manager_dept_id='"+sqlstr(managerdeptid)+"',manager_dept_name='"+sqlstr(managerdeptname)+"',manager_per_id='"+sqlstr(managerperid)+"',manager_per_name='"+sqlstr(managerpername)+"' where id='"+sqlstr(id)+"'";
				try
				{
					// Deleting every role row for the per_id before inserting the ticked ones
					// makes the stored roles match the current ticks. Unticking all roles leaves
					// none.
					sql=sql+" delete from t_system_role_user where per_id='"+sqlstr(per_id)+"' ";
					for (int i=0;i<cklist_role.Items.Count;i++)
					{
						if (cklist_role.Items[i].Selected)
						{
							role_id=cklist_role.Items[i].Value;
							sql=sql+" insert into t_system_role_user(role_id,per_id) values('"+sqlstr(role_id)+"','"+sqlstr(per_id)+"') ";
						}

					}

					sql=sql+" if(@@ERROR<>0) begin rollback tran return end commit tran ";
					con.executesql(sql);
					ShowMessage("保存成功!");
				}
				catch
				{
					ShowMessage("保存失败!");
				}
				finally
				{
					con.sqlcon.Close();
				}
			}

		}

		/// <summary>
		/// Switching to SingleLine shows the password as plain text.
		/// </summary>
		protected void btn_pwd_view_Click(object sender, System.EventArgs e)
		{
			this.tb_pwd.TextMode=TextBoxMode.SingleLine;
		}


	}
}
