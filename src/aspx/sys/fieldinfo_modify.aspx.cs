/*
 * Edits one t_system_baseinfo record through four text boxes. On first load with an id in the
 * query string, it fills the boxes from that row. On save, it writes them back with a
 * parameterized insert or update. The result is left in msg as client script: an alert plus
 * closing the top window on success, or only an alert when executesql throws.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

namespace selraria.aspx.sys
{
	/// <summary>
	/// fieldinfo_modify 增加(id为空, 类型为typeid)或修改一条基础数据。
	/// </summary>
	public class fieldinfo_modify : pagebase
	{
		private csqlcon con=new csqlcon();
		public string msg="";
		protected TextBox tb_sort_id;
		protected TextBox tb_info_code;
		protected TextBox tb_info_name;
		protected TextBox tb_info_desc;
		protected Button btnsave;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			string id=Request.QueryString["id"];
			if(!this.IsPostBack && id!=null && id!="")
			{
				DataTable dt=con.getdatatable("select * from t_system_baseinfo where id=@id","a",new SqlParameter("@id",id));
				if(dt.Rows.Count>0)
				{
					tb_sort_id.Text=dt.Rows[0]["sort_id"].ToString();
					tb_info_code.Text=dt.Rows[0]["info_code"].ToString();
					tb_info_name.Text=dt.Rows[0]["info_name"].ToString();
					tb_info_desc.Text=dt.Rows[0]["info_desc"].ToString();
				}
			}
		}

		protected void btnsave_Click(object sender, System.EventArgs e)
		{
			string id=Request.QueryString["id"];
			string sql;
			// A missing or empty id inserts a row of type typeid. Any other id updates that row,
			// and the update's id>8 condition leaves rows with id 8 or below unchanged.
			if(id==null || id=="")
				sql="insert into t_system_baseinfo(info_type,sort_id,info_code,info_name,info_desc) values(@type,@sort_id,@info_code,@info_name,@info_desc)";
			else
				sql="update t_system_baseinfo set sort_id=@sort_id,info_code=@info_code,info_name=@info_name,info_desc=@info_desc where id=@id and id>8";
			try
			{
				// Both @id and @type are always supplied, as empty strings when the query value is
				// missing, though each statement uses only one of them.
				con.executesql(sql,new SqlParameter("@id",id==null?"":id),new SqlParameter("@type",Request.QueryString["typeid"]==null?"":Request.QueryString["typeid"]),
					new SqlParameter("@sort_id",tb_sort_id.Text),new SqlParameter("@info_code",tb_info_code.Text),new SqlParameter("@info_name",tb_info_name.Text),new SqlParameter("@info_desc",tb_info_desc.Text));
				msg="alert('保存成功!');window.top.close();";
			}
			catch
			{
				msg="alert('保存失败!');";
			}
		}
	}
}
