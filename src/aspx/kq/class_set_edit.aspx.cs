/*
 * Edits one attendance shift: its name, sort order, and a first pair of clock-in and clock-out
 * types, times and punch windows. A second pair of the same fields is shown when the second radio
 * button sets card_type to "1". Page_Load decides between add and edit from the query-string id,
 * keeps isnew and id in ViewState, and calls show for edits. btnSave_Click checks the eight window
 * times and, on insert, the name, then writes every column in one statement. The table named
 * second, holding the second pair, is hidden for new records and for card_type "0".
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace selraria.aspx.kq
{
	public class class_set_edit : pagebase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Label Label;
		protected System.Web.UI.WebControls.TextBox tb_class_name;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox tb_sortid;
		protected System.Web.UI.WebControls.RadioButton rdbtn1;
		protected System.Web.UI.WebControls.RadioButton rdbtn2;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.TextBox tb_on_time;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator5;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator6;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.TextBox tb_off_time;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator6;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator7;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.DropDownList ddl_on_type;
		protected System.Web.UI.WebControls.Label lb;
		protected System.Web.UI.WebControls.TextBox tb_on_s_time;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.TextBox tb_on_e_time;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Label lbl_finish_state;
		protected System.Web.UI.WebControls.DropDownList ddl_off_type;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox tb_off_s_time;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.TextBox tb_off_e_time;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator4;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.HtmlControls.HtmlTable second;
		protected System.Web.UI.WebControls.Label Label18;
		protected System.Web.UI.WebControls.TextBox tb_on_time1;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator11;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator10;
		protected System.Web.UI.WebControls.Label Label19;
		protected System.Web.UI.WebControls.TextBox tb_off_time1;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator12;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator11;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.DropDownList ddl_on_type1;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.TextBox tb_on_s_time1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator8;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator7;
		protected System.Web.UI.WebControls.Label Label12;
		protected System.Web.UI.WebControls.TextBox tb_on_e_time1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator12;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator8;
		protected System.Web.UI.WebControls.Label Label13;
		protected System.Web.UI.WebControls.Label Label14;
		protected System.Web.UI.WebControls.DropDownList ddl_off_type1;
		protected System.Web.UI.WebControls.Label Label15;
		protected System.Web.UI.WebControls.TextBox tb_off_s_time1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator9;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator9;
		protected System.Web.UI.WebControls.Label Label16;
		protected System.Web.UI.WebControls.TextBox tb_off_e_time1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator13;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator10;
		protected System.Web.UI.WebControls.Label Label17;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hd_id;

		public string url = "";
        public bool isnew
        {
            get
            {
				// Defaults to false when unset, so btnSave_Click falls into the update branch.
				object o = ViewState["isnew"];
				if ( o == null )
					return false;
				else
					return (bool)o;
            }
            set {ViewState["isnew"] = value;}
        }
        public string id
        {
            get
            {
				object o = this.ViewState["id"];
				if ( o == null )
					return "";
				else
					return (string)o;
            }
            set {this.ViewState["id"] = value;}
        }
		private string sql="";

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if ( !IsPostBack)
			{
				if ( getIfModify()==0 )
				{
					this.btnSave.Enabled=false;
				}
				// A missing or empty id starts a new record with the second pair hidden. The
				// hiding is style only, so those fields are still posted and checked on save.
				string sid=this.Page.Request.QueryString["id"];
				if (sid=="" || sid==null)
				{
					isnew=true;
					id="";	
					second.Style.Add("display","none");		
				}
				else
				{
					isnew=false;
					id=sid;
					show(id);
				}
			
			}

		}
		
		private void show(string id)
		{
			// If no row matches, the fields stay blank while the page remains in edit mode.
			string sql="select * from t_kq_class where id="+int.Parse(id);
			SqlDataReader dr=con.getdatareader(sql);
			if (dr.Read())
			{
				tb_class_name.Text=dr["class_name"].ToString();
				tb_sortid.Text=dr["sort_id"].ToString();
				// Setting SelectedValue to a value the list does not contain throws, so stored
				// type values must match the list items.
				ddl_on_type.SelectedValue=dr["on_type"].ToString();
				tb_on_s_time.Text=dr["on_s_time"].ToString();
				tb_on_e_time.Text=dr["on_e_time"].ToString();
				ddl_off_type.SelectedValue=dr["off_type"].ToString();
				tb_off_s_time.Text=dr["off_s_time"].ToString();
				tb_off_e_time.Text=dr["off_e_time"].ToString();
				tb_on_time.Text=dr["on_time"].ToString();
				tb_off_time.Text=dr["off_time"].ToString();
				

				ddl_on_type1.SelectedValue=dr["on_type1"].ToString();
				ddl_off_type1.SelectedValue=dr["off_type1"].ToString();
				tb_on_time1.Text=dr["on_time1"].ToString();
				tb_off_time1.Text=dr["off_time1"].ToString();


				tb_on_s_time1.Text=dr["on_s_time1"].ToString();
				tb_on_e_time1.Text=dr["on_e_time1"].ToString();
				tb_off_s_time1.Text=dr["off_s_time1"].ToString();
				tb_off_e_time1.Text=dr["off_e_time1"].ToString();

				
				// Only "0" selects the first radio button and hides the second pair. Any other
				// value, including an empty one, selects the second and shows it.
				string tp=dr["card_type"].ToString();
				if (tp=="0")
				{
					this.rdbtn1.Checked=true;
					second.Style.Add("display","none");	
				}
				else
				{
					this.rdbtn2.Checked=true;
					second.Style.Add("display","inline");	
				}
			}
			dr.Close();
			con.sqlcon.Close();

		}

		private bool valid(string dt1,string tm1,string msg)
		{
			// An empty time gets a generic message, and msg names the field only when parsing
			// fails. The parsed value is discarded: "08:30" passes, while "25:00" fails. A false
			// return tells the caller to stop.
			if (tm1=="")
			{
				ShowMessage("打卡时间不能为空!");
				return false;
			}
			try
			{
				DateTime tt1=Convert.ToDateTime(dt1 + " " +tm1);
			}
			catch
			{
				ShowMessage("'"+msg +"'"+ "输入错误!");
				return false;
			}
			return true;
		}
		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			if (!Page.IsValid)
			{
				return;
			}
			string bc=tb_class_name.Text.Replace("'","''");
			string sortid=tb_sortid.Text.Replace("'","''");
			// The type values come from the drop-downs unescaped and are later put through
			// int.Parse. Text fields have their quotes doubled.
			string radio1=ddl_on_type.SelectedValue;
			string s_time1=tb_on_s_time.Text.Replace("'","''");
			string e_time1=tb_on_e_time.Text.Replace("'","''");

			string radio2=ddl_off_type.SelectedValue;
			string s_time2=tb_off_s_time.Text.Replace("'","''");
			string e_time2=tb_off_e_time.Text.Replace("'","''");

			string radio3=ddl_on_type1.SelectedValue;
			string radio4=ddl_off_type1.SelectedValue;
			string s_time3=tb_on_s_time1.Text.Replace("'","''");
			string e_time3=tb_on_e_time1.Text.Replace("'","''");
			string s_time4=tb_off_s_time1.Text.Replace("'","''");
			string e_time4=tb_off_e_time1.Text.Replace("'","''");

			string con_time=tb_on_time.Text.Replace("'","''");
			string off_time=tb_off_time.Text.Replace("'","''");
			string con_time1=tb_on_time1.Text.Replace("'","''");
			string off_time1=tb_off_time1.Text.Replace("'","''");



			// tp starts as "0". If both buttons were somehow checked, rdbtn2 wins because it is
			// tested last.
			string tp="0";
			if (rdbtn1.Checked)tp="0";
			if (rdbtn2.Checked)tp="1";


			// The date is only a prefix so that valid can parse a full date-time. Its own value
			// does not affect the result.
			string cnt_time=System.DateTime.Today.ToString("yyyy-MM-dd");
			// The eight checks run in a fixed order and stop at the first failure. Both pairs
			// share the same two messages, so a message does not say which pair failed. The second
			// pair is checked even when card_type is "0", and the four on/off times are not
			// checked here.
			if (!valid(cnt_time,s_time1,"开始打卡时间"))
			{
				return;
			}
			if (!valid(cnt_time,e_time1,"结束打卡时间"))
			{
				return;
			}
			if (!valid(cnt_time,s_time2,"开始打卡时间"))
			{
				return;
			}
			if (!valid(cnt_time,e_time2,"结束打卡时间"))
			{
				return;
			}
			if (!valid(cnt_time,s_time3,"开始打卡时间"))
			{
				return;
			}
			if (!valid(cnt_time,e_time3,"结束打卡时间"))
			{
				return;
			}
			if (!valid(cnt_time,s_time4,"开始打卡时间"))
			{
				return;
			}
			if (!valid(cnt_time,e_time4,"结束打卡时间"))
			{
				return;
			}


			
			//保存基础数据
			//增加
			if (isnew)
			{
				//判断班次名称是否重复
				SqlDataReader dr=con.getdatareader("select class_name from t_kq_class where class_name='"+bc+"'");
				// Duplicate names are checked only on insert. An edit can rename a shift to a name
				// that already exists.
				if (dr.Read())
				{
					ShowMessage("班次名称已存在,请重输入！");
					dr.Close();
					con.sqlcon.Close();
					return;
				}
				dr.Close();
				con.sqlcon.Close();
				try
				{
					// The four type values are int.Parse'd while the statement is built, inside
					// the try. An empty or non-numeric selection therefore shows the save-failed
					// message without running any SQL.
					sql="insert into t_kq_class(class_name,on_type,on_s_time,on_e_time,off_type,off_s_time,off_e_time,sort_id,on_s_time1,on_e_time1,off_s_time1,off_e_time1,on_time,off_time,on_time1,off_time1,on_type1,off_type1,card_type) values('"+bc+"',"+int.Parse(radio1)+",'"+s_time1+"','"+e_time1+"',"+int.Parse(radio2)+",'"+s_time2+"','"+e_time2+"','"+sortid+"','"+s_time3+"','"+e_time3+"','"+s_time4+"','"+e_time4+"','"+con_time+"','"+off_time+"','"+con_time1+"','"+off_time1+"',"+int.Parse(radio3)+","+int.Parse(radio4)+","+tp+")";
					con.executesql(sql);
					ShowMessage("保存成功!");
					isnew=false;
					// The new shift's id is read back as the table's highest id, and later saves
					// on this page update that row.
					id=con.sql_excutescan("select max(id) from t_kq_class").ToString();
				}
				catch
				{
					ShowMessage("保存失败!");
				}

				
				
			}	
			else
			{
				try
				{	
					// Rewrites every column, including both pairs and card_type, whichever pair is
					// visible. int.Parse(id) inside the try turns an invalid id into the
					// update-failed message.
					sql="update t_kq_class set class_name='"+ bc +"',on_type="+int.Parse(radio1)+",on_s_time='"+s_time1+"',on_e_time='"+e_time1+"',off_type="+int.Parse(radio2)+",off_s_time='"+s_time2+"',off_e_time='"+e_time2+"',sort_id='"+sortid+"',on_type1='"+int.Parse(radio3)+"',off_type1='"+int.Parse(radio4)+"',on_s_time1='"+s_time3+"',on_e_time1='"+e_time3+"',off_s_time1='"+s_time4+"',off_e_time1='"+e_time4+"',on_time='"+con_time+"',off_time='"+off_time+"',on_time1='"+con_time1+"',off_time1='"+off_time1+"',card_type="+tp+" where id="+int.Parse(id);
					con.executesql(sql);

					ShowMessage("修改成功!");

				}
				catch
				{
					ShowMessage("修改失败!");
				}
			}
			
			
			
	
		}
	}
}
