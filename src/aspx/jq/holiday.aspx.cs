/*
 * Regenerates the annual leave entitlements for one year when called with method=nxj, writing a
 * JSON object with type and msg fields and ending the response. get_nxj loads the seniority
 * brackets from t_nxj and looks up the annual-leave holiday id. It then deletes that year's
 * existing entries and inserts one t_person_holiday row for each person other than admin. The
 * inserts go through a separate connection, tempcon, while the person reader is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;

namespace selraria.aspx.jq
{
    public class holiday : System.Web.UI.Page
    {
        csqlcon con = new csqlcon();
        public SqlConnection tempcon = new SqlConnection(ConfigurationManager.AppSettings["SqlConn"].ToString());

        /// <summary>
        /// Any other method value writes nothing here and leaves the normal page rendering in
        /// place.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            string method = Request.Params["method"];
            string nian = Request.Params["nian"];
            string result = "";
            if (method == "nxj")
            {
                result = get_nxj(nian);
                Response.Write(result);
                Response.End();
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        //年休假
        private string get_nxj(string nian)
        {
            string msg = "";
            StringBuilder sb = new StringBuilder();
            Type_nxj nxj;
            List<Type_nxj> tolist = new List<Type_nxj>();
            // Each row becomes one bracket, and the brackets keep the order in which the query
            // returns them.
            SqlDataReader dr = con.getdatareader("select * from t_nxj");
            while (dr.Read())
            {
                nxj.min1 = Convert.ToDouble(dr["min1"].ToString());
                nxj.max1 = Convert.ToDouble(dr["max1"].ToString());
                nxj.jq_days = Convert.ToDouble(dr["jq_days"].ToString());
                tolist.Add(nxj);
            }
            dr.Close(); con.sqlcon.Close();


            string hd_id = "";
            // The holiday type is found by its fixed name 年休假. Without it, nothing is deleted or
            // inserted and an error JSON is returned.
            DataTable dt = con.getdatatable("select id from t_holiday_set where hd_name='年休假' ", "a");
            if (dt.Rows.Count > 0)
            {
                hd_id = dt.Rows[0]["id"].ToString();
            }
            else
            {
                sb.Append("{\"type\":\"error\",\"msg\":\"假期设置中没有定义年休假\"}");
                return sb.ToString();
            }

            try
            {
                // Removing the year's rows first means that running the job twice for the same
                // year replaces the entitlements instead of duplicating them.
                con.executesql("delete from t_person_holiday where nian='" + SqlText(nian) + "' and hd_id='" + SqlText(hd_id) + "'");

            }
            catch
            {
                sb.Append("{\"type\":\"error\",\"msg\":\"删除当年年休假错误，请联系管理员！\"}");
                return sb.ToString();
            }
            string working_date = "";
            int jl_age = 0;
            // Every entitlement spans the whole calendar year; for example, nian "2024" gives
            // 2024-01-01 to 2024-12-31.
            string s_date = SqlText(nian) + "-01-01";
            string e_date = SqlText(nian) + "-12-31";

            string sql = "select per_id,work_time from t_system_person where per_id<>'admin'";
            string per_id = "";
            int success_num=0;
            int fail_num=0;

            System.Data.SqlClient.SqlDataReader mydr = con.getdatareader(sql);
            while (mydr.Read())
            {
                // Counts every person read, failed inserts included, so the message reports the
                // total and the number of failures.
                success_num += 1;
                if (string.IsNullOrEmpty(mydr["work_time"].ToString()))
                {

                    // With no start date, the seniority is nian minus the current year, for
                    // example 0 when nian is the current year.
                    working_date = DateTime.Today.Year.ToString();
                }
                else
                {
                    // Takes the first four characters as the year, so the text of work_time must
                    // start with a four-digit year.
                    working_date = mydr["work_time"].ToString().Substring(0, 4);
                }
                per_id = mydr["per_id"].ToString();
                double jq_days = 0.0;
                jl_age = int.Parse(nian) - int.Parse(working_date);
                // Brackets are half-open, min1 <= age < max1, and the first match wins. For
                // example, nian 2024 and start year 2010 give age 14, which matches a 10-20
                // bracket but not a 0-10 one. With no match, jq_days stays 0 and a row with zero
                // days is still inserted.
                for (int i = 0; i < tolist.Count; i++)
                {
                    if (jl_age >= tolist[i].min1 && jl_age < tolist[i].max1)
                    {
                        jq_days = tolist[i].jq_days;
                        break;
                    }
                }
                sql = "insert into t_person_holiday(per_id,nian,hd_days,s_date,e_date,hd_id)  values('" + SqlText(per_id) + "','" + SqlText(nian) + "'," + jq_days + ",'" + s_date + "','" + e_date + "'," + hd_id + ")";
                try
                {
                    // A failed insert only increments fail_num and the loop continues. finally
                    // closes tempcon, so it is opened afresh for each person.
                    SqlCommand com = new SqlCommand(sql, tempcon);
                    tempcon.Open();
                    com.ExecuteNonQuery();
                }
                catch (Exception E)
                {
                    fail_num += 1;
                }
                finally
                {
                    tempcon.Close(); 
                }
            }
            mydr.Close(); con.sqlcon.Close();

            msg = "共计 " + Convert.ToString(success_num) + " 条记录," + Convert.ToString(fail_num) + " 条失败!";
            sb.Append("{\"type\":\"success\",\"msg\":\"" + msg + "\"}");
            return sb.ToString();
            
        }

        public struct Result
        {
            public string stype;
            public string smsg;
        }

        /// <summary>
        /// One t_nxj bracket: a seniority range and the leave days granted within it.
        /// </summary>
        public struct Type_nxj
        {
            public double min1;
            public double max1;
            public double jq_days;
        }
    }
}
