/*
 * Edits the clock times of one class for one date. On first load it looks for a date-specific row
 * in t_kq_class_exc and, if there is none, falls back to the base row in t_kq_class, filling
 * paired on and off fields for a first and a second period. Saving replaces the date-specific row
 * for that class and date with the current form values, so the next load shows the saved copy. The
 * class id and the date are read from the request both when showing and when saving.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;


namespace selraria.aspx.kq
{
	/// <summary>
	/// class_info 的摘要说明。
	/// </summary>
	public class class_info : pagebase
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Button btnSave;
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
		/// <summary>
		/// Table holding the second period's controls. show hides or shows it according to
		/// card_type.
		/// </summary>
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

		/// <summary>
		/// Returns false while view state has no entry. The value lives only in view state, so it
		/// lasts across postbacks of this page.
		/// </summary>
		public bool isnew  //用作ViewState             
		{  
			get{
				object o=ViewState["isnew"];
				if (o==null) return false;
				return (bool) o;
			}
			set{ViewState["isnew"]=value;}
		}
		public string url="";
		/// <summary>
		/// Returns an empty string until it is set.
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
		/// Instance field that show overwrites with each statement it builds.
		/// </summary>
		private string sql="";
    
		protected void Page_Load(object sender, System.EventArgs e)
		{
      
			if(!IsPostBack)
			{
				// Params searches the query string, form, cookies and server variables. A missing
				// value arrives as null and becomes an empty string through sqlstr in show.
				string class_id=Page.Request.Params["class_id"];
				string dt1=Page.Request.Params["date1"];
				show(class_id,dt1);
			}
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
		/// O'Neil becomes O''Neil, and null gives an empty string.
		/// </summary>
		private static string sqlstr(string s)
		{
			if (s==null) return "";
			return s.Replace("'","''");
		}
    
    #region 根据记录号显示数据
		/// <summary>
		/// The first query only tests whether a date-specific row exists. The second query then
		/// reads either the joined row, whose class_name and sort_id come from t_kq_class, or the
		/// base class row. Both result shapes must contain every column read below, or the reader's
		/// indexer throws.
		/// </summary>
		private void show(string id,string d)
		{

			//先查是否存在该日期的时间配置，存在则显示该条记录，否则显示班次基本信息
			sql="select * from t_kq_class_exc where class_id='"+sqlstr(id)+"' and exc_date='"+sqlstr(d)+"'";
			
			// Only the row count of this table is used.
			DataTable dt=con.getdatatable(sql,"a");
			if (dt.Rows.Count>0)
			{
				sql="select e.*,c.class_name,c.sort_id from t_kq_class_exc e,t_kq_class c where e.class_id=c.id and e.class_id='"+sqlstr(id)+"' and e.exc_date='"+sqlstr(d)+"'";
			}
			else
			{
				sql="select * from t_kq_class where id='"+sqlstr(id)+"'";
			}
			System.Data.SqlClient.SqlDataReader dr=con.getdatareader(sql);

			if (dr.Read())
			{
				tb_class_name.Text=dr["class_name"].ToString();
				tb_sortid.Text=dr["sort_id"].ToString();
				// Setting SelectedValue to a value that is not among the drop-down's items throws.
				// Each stored type column must therefore match one of the listed values.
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

				// A card_type of 0 checks the first radio button and hides the second-period
				// table. Any other value checks the second button and shows the table; this
				// includes the empty string that a null column turns into.
				string card_type=dr["card_type"].ToString();
				if (card_type=="0")
				{
					rdbtn1.Checked=true;
					//设一次不可见
					second.Style.Add("display","none");
				}
				else
				{
					rdbtn2.Checked=true;
					second.Style.Add("display","inline");
				}
				

			}
			// Closing sqlcon as well as the reader releases the connection held by con for the
			// next query.
			dr.Close();
			con.sqlcon.Close();
		}
    #endregion

    #region 验证班次的有效性·
		/// <summary>
		/// Returns true only when tm1 is non-empty and the date dt1 joined to it parses as a
		/// DateTime. For example, a valid date with 08:30 passes, while 25:00 fails. On failure it
		/// shows a message naming msg.
		/// </summary>
		private bool valid(string dt1,string tm1,string msg)
		{
			if (tm1=="")
			{
				ShowMessage("打卡时间不能为空!");
				return false;
			}
			else
			{
				try
				{
					// The parsed value is discarded; only whether Convert.ToDateTime throws
					// decides the result.
					DateTime dt=Convert.ToDateTime(dt1+" "+tm1);
				}
				catch
				{
					ShowMessage("'"+msg+"'输入错误!");
					return false;
				}
				return true;
			}

		}
    #endregion

		/// <summary>
		/// Re-reads the class id and date from the request, then runs one batch that deletes the
		/// existing row for that pair and inserts a fresh one. Each save therefore leaves one row
		/// per class and date from this page.
		/// </summary>
		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			//保存为该日期的时间配置(t_kq_class_exc)，show()据此显示
			if (!Page.IsValid) return;
			string class_id=Page.Request.Params["class_id"];
			string d=Page.Request.Params["date1"];
			// A checked rdbtn2 stores card_type 1 and otherwise 0, matching the test in show that
			// shows the second table for any value other than 0.
			string tp=rdbtn2.Checked?"1":"0";
			// The delete and the insert share one command text, so they run as one batch. Without
			// the delete, a second save for the same date would add another row for the same pair.
			sql="delete from t_kq_class_exc where class_id=@class_id and exc_date=@exc_date "+
				"insert into t_kq_class_exc(class_id,exc_date,on_type,on_s_time,on_e_time,off_type,off_s_time,off_e_time,on_time,off_time,on_type1,off_type1,on_time1,off_time1,on_s_time1,on_e_time1,off_s_time1,off_e_time1,card_type) "+
				"values(@class_id,@exc_date,@on_type,@on_s_time,@on_e_time,@off_type,@off_s_time,@off_e_time,@on_time,@off_time,@on_type1,@off_type1,@on_time1,@off_time1,@on_s_time1,@on_e_time1,@off_s_time1,@off_e_time1,@card_type)";
			try
			{
				// int.Parse and Convert.ToDateTime run while the parameters are built. A
				// non-numeric class id, an empty drop-down value or a bad date therefore throws
				// here and ends in the generic failure message.
				con.executesql(sql,new SqlParameter("@class_id",int.Parse(class_id)),new SqlParameter("@exc_date",Convert.ToDateTime(d)),
					new SqlParameter("@on_type",int.Parse(ddl_on_type.SelectedValue)),new SqlParameter("@on_s_time",tb_on_s_time.Text),new SqlParameter("@on_e_time",tb_on_e_time.Text),
					new SqlParameter("@off_type",int.Parse(ddl_off_type.SelectedValue)),new SqlParameter("@off_s_time",tb_off_s_time.Text),new SqlParameter("@off_e_time",tb_off_e_time.Text),
					new SqlParameter("@on_time",tb_on_time.Text),new SqlParameter("@off_time",tb_off_time.Text),
					new SqlParameter("@on_type1",int.Parse(ddl_on_type1.SelectedValue)),new SqlParameter("@off_type1",int.Parse(ddl_off_type1.SelectedValue)),
					new SqlParameter("@on_time1",tb_on_time1.Text),new SqlParameter("@off_time1",tb_off_time1.Text),
					new SqlParameter("@on_s_time1",tb_on_s_time1.Text),new SqlParameter("@on_e_time1",tb_on_e_time1.Text),
					new SqlParameter("@off_s_time1",tb_off_s_time1.Text),new SqlParameter("@off_e_time1",tb_off_e_time1.Text),
					new SqlParameter("@card_type",int.Parse(tp)));
				ShowMessage("保存成功!");
			}
			catch
			{
				ShowMessage("保存失败!");
			}
		}

	}
}
