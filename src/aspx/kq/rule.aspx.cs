/*
 * Maintains the rule names stored in t_kq_rule_define and shows them as a flat list of tree nodes,
 * each linking to rule_define.aspx with its name. On first load, Page_Load disables the edit
 * buttons when getIfModify returns 0 and fills tvBase through BuildTree0. btnAdd_Click inserts a
 * name that is not yet present and appends its node. btnDelete_Click and btnModify_Click find the
 * row by the selected node's text and set msg to a script that reloads the page. allid and
 * sqlDeleteID work on department rows instead, collecting descendant ids into sid.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.Web.UI.WebControls;
using System.Data.SqlClient;
using selraria.modules;
using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;
namespace selraria.aspx.kq
{
	/// <summary>
	/// rule 的摘要说明。
	/// </summary>
	public class rule : pagebase
	{
		
		/// <summary>
		/// Comma-separated list of the ids gathered by allid, with no leading comma.
		/// </summary>
		public string sid="";
		public string msg;
		public string url;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Button btn_add;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.Button btn_save;
		protected System.Web.UI.WebControls.Label lbl_base_type;
		protected System.Web.UI.WebControls.TextBox tb_info_type;
		protected System.Web.UI.HtmlControls.HtmlGenericControl Div1;
		protected Microsoft.Web.UI.WebControls.TreeView tvBase;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			
			if(! this.Page.IsPostBack)
			{
				if(getIfModify()==0)
				{
					btn_add.Enabled=false;
					btn_save.Enabled=false;
                    btnDelete.Enabled = false;
				}
				
				tvBase.Nodes.Clear();
				BuildTree0();
				btnDelete.Attributes.Add("onClick","javascript:return confirm('确定要删除吗？');");
			}

		}
		
		/// <summary>
		/// Adds a node for name, under pNode or at the root, then adds one child per distinct
		/// info_type, each linking to fieldinfo.aspx with that type as typeId.
		/// </summary>
		private void BuildTree(string name,TreeNode pNode)
		{
			//创建节点
			TreeNode aNode=new TreeNode();
			aNode.Text=name;
			aNode.NodeData=name;
			//增加节点
			if(pNode==null)
				this.tvBase.Nodes.Add(aNode);
			else
				pNode.Nodes.Add(aNode);
			aNode.Expanded=true;
			string sql="select distinct info_type from t_system_baseinfo ";
			DataSet ds=con.getdataset(sql);
			

			string sKey;
			TreeNode cNode;
			 
			//若存在子节点
			foreach(System.Data.DataRow r in  ds.Tables[0].Select())
			{
				sKey=r["info_type"].ToString();
				cNode=new TreeNode();
				cNode.Text=r["menu_name"].ToString();
				cNode.NodeData=sKey;
				aNode.Nodes.Add(cNode);
				cNode.Expanded=true;
				cNode.NavigateUrl="fieldinfo.aspx?typeId="+sKey;
			}
			
		}
		
		private void BuildTree0()
		{
			string sKey;
            // Nodes appear in id order, with the rule name as both text and data.
            string sql = "select rule_name from t_kq_rule_define order by id ";
			DataSet ds=con.getdataset(sql);
			TreeNode cNode;
			//若存在子节点
			foreach(System.Data.DataRow r in  ds.Tables[0].Select())
			{
				
				sKey=r["rule_name"].ToString();
				cNode=new TreeNode();
				cNode.Text=sKey;
				cNode.NodeData=sKey;
                tvBase.Nodes.Add(cNode);
				cNode.Expanded=true;
				// UrlEncode keeps a name with spaces, ampersands or non-ASCII characters intact as
				// a single type value.
				cNode.NavigateUrl="rule_define.aspx?type="+HttpUtility.UrlEncode(sKey);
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

		protected void btnAdd_Click(object sender, System.EventArgs e)
		{
			string name=tb_info_type.Text.Trim();
			// Blank or whitespace-only input does nothing and shows no message.
			if(name.Length==0)
				return;
            string sql = "select * from t_kq_rule_define where rule_name='" + name.Replace("'","''") + "'";
			DataTable dv=con.getdatatable(sql,"a");
			// Exact-name lookup so the same rule name is not inserted twice.
			if(dv.Rows.Count>0)
			{
				ShowMessage("该类型已经存在!");
			}
			else
			{
                sql = " insert into t_kq_rule_define(rule_name) values('" + name.Replace("'","''") + "')";
				try
				{
					con.executesql(sql);
					ShowMessage("保存成功!"); 
				}
				catch
				{
					ShowMessage("保存失败!");
					// Returning here keeps a node from being added for a row that was not saved.
					return;
				}
				
				//显示新类型
				
				TreeNode node=new TreeNode();
				node.Text=name;
				node.NodeData=name;
				node.NavigateUrl="rule_define.aspx?type="+HttpUtility.UrlEncode(name);
				tvBase.Nodes.Add(node);
				// Selecting the new node lets a following delete or modify act on it without
				// another click.
				tvBase.SelectedNodeIndex=node.GetNodeIndex();
			}
		}
		private void sqlDeleteID(string id)
		{
			//根据id，删子节点
			string sql="delete t_system_department where id='"+id+"'";
			con.executesql(sql);
		}
		//根据节点删除子节点
		private void allid(string id)
		{	//遍历子节点
			string sql="select * from t_system_department where parent_id='"+id+"'";
			DataSet ds=con.getdataset(sql);
			//测试记录集是否为0
			for(int i=0;i<ds.Tables[0].Rows.Count;i++)
			{
				string uid=ds.Tables[0].Rows[i]["id"].ToString();
				if(sid=="")
				{
					sid=uid;
				}
				else
				{
					sid=sid+","+uid;
				}
				allid(uid);
			
			}	
		}
		protected void btnDelete_Click(object sender, System.EventArgs e)
		{
            // An empty SelectedNodeIndex means no node is chosen.
            if (tvBase.SelectedNodeIndex == string.Empty)
            {
                ShowMessage("请选择一个类型!");
                return;
            }
			string kind=tvBase.GetNodeFromIndex(tvBase.SelectedNodeIndex).Text;
			
			try
			{
                con.executesql("delete from t_kq_rule_define where rule_name ='" + kind.Replace("'","''") + "'");
			    // The script reloads this page and points the frame named fieldinfo back to
			    // rule_define.aspx, so the deleted rule is no longer displayed there.
			    msg="alert('删除成功!'); window.location=window.location.href;parent.frames.fieldinfo.location='rule_define.aspx'";
            }
            catch
            {
                ShowMessage("删除失败!");
            }
		}
		
		protected void btnModify_Click(object sender, System.EventArgs e)
		{
			if (tvBase.SelectedNodeIndex == string.Empty)
			{
				ShowMessage("请选择一个类型!");
				return;
			}
			string kind=tvBase.GetNodeFromIndex(tvBase.SelectedNodeIndex).Text;

			string name=tb_info_type.Text.Trim();
			if(name.Length==0)
				return;
			try
			{
                // Rows are matched by the old name, because the node text is the only key the tree
                // keeps.
                con.executesql("update t_kq_rule_define set rule_name='" + name.Replace("'","''") + "' where rule_name ='" + kind.Replace("'","''") + "'");
				msg="alert('修改成功!');window.location=window.location.href;";
			}
			catch
			{
				ShowMessage("修改失败!");
			}
		 }
	}
}
