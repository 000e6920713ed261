/*
 * Answers requests selected by the method parameter by writing a fragment of text or HTML and
 * ending the response. getuser returns a greeting with the user name, and getinfo returns either
 * the remaining trial days or the customer name. getmenu builds an accordion menu for the current
 * user: getRole is called first, then createhtml reads role_id, merges role rights with the user's
 * own rights into menuId, and renders each top-level group that has allowed children.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;

namespace selraria.html
{
    public class menu_data : pagebase
    {
        
        protected void Page_Load(object sender, EventArgs e)
        {
            string method = Request.Params["method"];
            // The three branches are checked in turn, but Response.End stops the request after
            // whichever one writes.
            if (method == "getuser")
            {
                string html = "";
                html = "欢迎您，" + per.Username + "!";
                Response.Write(html);  Response.End();
            }
            if (method == "getmenu")
            {
                userid = per.Userid;
                if (userid != null && userid != "")
                {
                    getRole(userid);
                    try
                    {
                        createhtml();
                        Response.Write(strHtml); 
                        Response.End();
                    }
                    catch
                    {
                        Response.Write(""); 
                        Response.End();
                    }
                }
            }
            if (method == "getinfo")//获取读取信息
            {
                //判断如果授权码为空 则进行试用授权 如果不为空则 显示客户名称
                if (per.Sn == null || per.Sn == "")
                {
                    // Remaining days are 60 minus the whole days since per.Start; a start 10 days
                    // ago shows 50.
                    DateTime s = Convert.ToDateTime(per.Start);
                    DateTime a = DateTime.Now.Date;
                    TimeSpan b = a - s;
                    int day = b.Days;                   
                    Response.Write("<div style='text-align:center; line-height:30px;'>试用期还剩 " + Convert.ToString(60 - day) + " 天!</div>");
                    Response.End();
                }
                else
                {
                    custom = per.Custom;
                    // An empty customer name is shown as the default name instead.
                    if (custom == "") custom = "样例软件";
                    Response.Write("<div style='text-align:center; line-height:30px; '>" + custom + "</div>");           
                    Response.End();
                }
            }
        }
        private csqlcon con = new csqlcon();
        public string userid = "";
        public string custom = "";
        private void createhtml()
        {
            string str = "";
            //一级菜单
            string menu_name, menu_id;          
            string html = "";
            string user_name = "";
            user_name = per.Username;
            if (user_name != null && user_name != "")
            {
                s_name = user_name;
            }
            string strSql = "select * from t_system_menu where parent_id=0 order by sort_id";
            DataSet ds_p = con.getdataset(strSql);
            //根据角色ID获取菜单权权限
            string strSql_role = "select menu_id from t_system_role_right where role_id in (" + role_id + ") and if_query=1";
            DataSet ds_p_role = con.getdataset(strSql_role);

            for (int a = 0; a < ds_p_role.Tables[0].Rows.Count; a++)
            {
                // Role and user rights are appended into one list, each id followed by a comma.
                // Duplicates are kept, which the IN clause ignores.
                menuId = menuId + ds_p_role.Tables[0].Rows[a]["menu_id"].ToString() + ",";
            }
            string strSqluser = "select menu_id from t_system_user_right where per_id=@per_id and if_query=1";
            DataSet ds_p_user = con.getdataset(strSqluser, new SqlParameter("@per_id", userid));
            for (int b = 0; b < ds_p_user.Tables[0].Rows.Count; b++)
            {
                menuId = menuId + ds_p_user.Tables[0].Rows[b]["menu_id"].ToString() + ",";
            }
            // The trailing comma is cut, so "3,5,7," becomes "3,5,7". With no rights, the list
            // becomes '' so the IN clauses below match nothing.
            if (menuId.IndexOf(',') > 0) menuId = menuId.Substring(0, menuId.LastIndexOf(','));
            else menuId = "''";

            html = "<div id='acc' class='easyui-accordion' data-options='fit:true,border:false,animate:false'>";
            for (int i = 0; i < ds_p.Tables[0].Rows.Count; i++)
            {
                menu_name = ds_p.Tables[0].Rows[i]["MENU_NAME"].ToString();
                menu_id = ds_p.Tables[0].Rows[i]["ID"].ToString();
                // One query per top-level menu fetches its children that are within the allowed
                // ids.
                string strSql1 = "select * from t_system_menu where id in (" + menuId + ") and parent_id=" + menu_id + " order by sort_id";
                DataSet ds_p1 = con.getdataset(strSql1);
                // A group is emitted when it has at least one allowed child, even though a child
                // with an empty url adds no link.
                if (ds_p1.Tables[0].Rows.Count > 0)
                {
                    html = html + "<div title='" + menu_name + "' style='padding:1px;'>";
                    for (int j = 0; j < ds_p1.Tables[0].Rows.Count; j++)
                    {
                        string url, menu_name1,menu_id1;
                        url = ds_p1.Tables[0].Rows[j]["url"].ToString();
                        menu_name1 = ds_p1.Tables[0].Rows[j]["MENU_NAME"].ToString();
                        menu_id1 = ds_p1.Tables[0].Rows[j]["id"].ToString();
                        if (url != "" && url != null)
                        {
                            // The tab's url carries the child's id as a menuId query parameter.
                            url = url + "?menuId=" + menu_id1;
                            html = html + "<a href='#' class='easyui-linkbutton' plain='true' onclick=\"addTab('" + menu_name1 + "','" + url + "')\" style='width:144px; padding-left:20px' >" + menu_name1 + "</a>";
                        }
                    }
                    html += "</div>";
                }
            }
            strHtml = html + "</div>";
        }
        //生成列表
        public string strHtml = "";
        public string msg = "";
        public string s_sex = "";
        public string s_name = "";
        /// <summary>
        /// Accumulates across both rights queries during one request; each request builds a new
        /// page instance, so it starts empty.
        /// </summary>
        public string menuId = "";
        public int num = 0;
    }
}
