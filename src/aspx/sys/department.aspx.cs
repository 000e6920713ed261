/*
 * Shows the department hierarchy as a tree and starts add, modify and delete actions for the
 * selected node. BuildTree follows parent_id links down from root 0. It gives each node its
 * department id as NodeData and a link to person.aspx for that department. Add and modify only set
 * url to a ShowModal.aspx address. Delete gathers the selected department and all its descendants
 * and removes them, together with their people, in one batch.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.Web.UI.WebControls;

namespace selraria.aspx.sys
{
	/// <summary>
	/// department 的摘要说明。
	/// </summary>
	public class department : pagebase
	{
		public string msg;
		csqlcon con=new csqlcon();
		public string url;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.Button btnModify;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl Div1;
		protected Microsoft.Web.UI.WebControls.TreeView tvDept;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if(!this.IsPostBack)
			{
				this.tvDept.Nodes.Clear();
				this.BuildTree(0,null);
				// The browser confirm dialog runs before the postback; cancelling it stops the
				// delete.
				btnDelete.Attributes.Add("onClick","javascript:return confirm('操作会同时删除子部门和此部门人员,且不可恢复。确定要删除吗？');");

			}
		}

		#region 建立部门树
		/// <summary>
		/// Recursive: for each child of intFather, in sort_id order, adds a node and recurses with
		/// that child's id. Only top-level nodes start expanded. The whole department table is
		/// queried again on every call, that is, once per node plus the first call.
		/// </summary>
		private void BuildTree(int intFather,Microsoft.Web.UI.WebControls.TreeNode pNode)
		{
			string strFilter="parent_id = "+intFather.ToString();
			string strSort="sort_id";
			string cmdString="select * from t_system_department";
			DataSet ds=con.getdataset(cmdString);
			DataRow[] drrSub=ds.Tables[0].Select(strFilter,strSort);
			foreach(DataRow dr in drrSub)
			{
				Microsoft.Web.UI.WebControls.TreeNode tn=new Microsoft.Web.UI.WebControls.TreeNode();
				tn.Text=dr["dept_Name"].ToString();
				tn.NodeData=dr["ID"].ToString();
				if(pNode==null)
				{
					tvDept.Nodes.Add(tn);
					tn.Expanded=true;
				}
				else
				{
					pNode.Nodes.Add(tn);
					tn.Expanded=false;
				}
				tn.NavigateUrl=("person.aspx?deptid=" +dr["ID"].ToString()) + "&deptname=" + dr["dept_Name"].ToString() ;
				this.BuildTree(int.Parse(dr["ID"].ToString()),tn);
			}
		}
		#endregion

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

		#region 事件
		protected void btnAdd_Click(object sender, System.EventArgs e)
		{
			string id="";
			// An empty SelectedNodeIndex means nothing is selected, so the new department goes
			// under root 0.
			if(tvDept.SelectedNodeIndex=="")
				id="0";
			else
				id=tvDept.GetNodeFromIndex(tvDept.SelectedNodeIndex).NodeData;
			
			Session["title"]="部门信息";
			// The inner page's parameters are joined with ~ rather than &, so the whole inner
			// address travels as one url value.
			url="../ShowModal.aspx?url=sys/department_edit.aspx?action=add~id=" + id + "~title=部门信息";
	
		}

		private void sqlDeleteID(string id)
		{
			string strSql;
			strSql= "delete t_system_department where id='"+ id +"'";            
			con.executesql(strSql);
		}
		/// <summary>
		/// Comma-separated ids filled by allid; being a field, it starts empty on each request.
		/// </summary>
		public string sid="";
		/// <summary>
		/// Depth-first: appends each child id of id to sid, then that child's descendants. Example:
		/// children 5 and 6, with 7 under 5, give "5,7,6".
		/// </summary>
		private void allid(string id)
		{
			string strSql;
			strSql = "select * from t_system_department where parent_id='" + id + "'";
			DataSet ds = con.getdataset(strSql);
			for(int i=0;i<ds.Tables[0].Rows.Count;i++)
			{
				string tempid = ds.Tables[0].Rows[i]["id"].ToString();
				if(sid == "")
				{
					sid = tempid;
				}
				else
				{
					sid = sid + "," + tempid;
				}
				allid(tempid);
			}
		}

		protected void btnDelete_Click(object sender, System.EventArgs e)
		{
			if(tvDept.SelectedNodeIndex==string.Empty)
			{
				ShowMessage("请选择一个部门!");
				return;
			}	
			string strid=tvDept.GetNodeFromIndex(tvDept.SelectedNodeIndex).NodeData;
			try
			{
				allid(strid);
				if(sid=="")
				{
					sid=strid;
				}
				else
				{
					// The selected id goes last, so the list covers the whole subtree.
					sid=sid + "," + strid;
				}
				// Both deletes run as one batch, so the people of every listed department are
				// removed too. On success, the script reloads this page and resets the person
				// frame.
				string strSql2="begin delete from t_system_department where id in (" + sid + "); "; 
				strSql2=strSql2+ "delete from t_system_person where dept_id in (" + sid + "); end;";
				con.executesql(strSql2);
				msg="alert('删除成功！');window.location=window.location.href;window.parent.person.location.href='person.aspx';";
			}
			catch
			{
				msg="alert('删除失败！')";
			}
		    
		}

		protected void btnModify_Click(object sender, System.EventArgs e)
		{
			if(tvDept.SelectedNodeIndex==string.Empty)
			{
				ShowMessage("请选择一个部门!");
				return;
			}
			string id=tvDept.GetNodeFromIndex(tvDept.SelectedNodeIndex).NodeData;
			url="../ShowModal.aspx?url=sys/department_edit.aspx?action=modi~id=" + id + "~title=部门信息";
		}
		#endregion
	}
}
