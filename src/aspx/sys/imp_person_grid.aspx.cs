/*
 * Imports people from an uploaded Excel workbook into t_system_person and gives each one the role
 * whose info_code is 'common'. The upload is saved under upfile with a 14-digit timestamp in front
 * of its name. Every sheet is then read into a DataSet, using its first row as column names, and
 * the import goes on only if the first sheet is named sheet1. Each data row of that sheet is sent
 * as its own batch inside a transaction, and the department name in the fourth column is looked up
 * as an id or created. Failed rows are counted and their row numbers are reported in one message.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using ExcelDataReader;
using System.IO;

namespace selraria.aspx.sys
{
    public class imp_person_grid : pagebase
    {
        protected HtmlForm form1;
        protected HyperLink HyperLink1;
        protected HtmlInputFile fileup;
        protected Button btn_imp;
        protected Button Button1;
        protected Label Label1;

        csqlcon con = new csqlcon();

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btn_imp_Click(object sender, EventArgs e)
        {
            try
            {
                string fn = fileup.PostedFile.FileName;

                // If no file was chosen, the click does nothing.
                if (fn == "" || fn == null)
                {
                    return;
                }

                fn = Path.GetFileName(fn);
                string ext = Path.GetExtension(fn);
                // The comparison is exact, so ".XLS" or ".Xlsx" is rejected.
                if (ext!=".xls" && ext!=".xlsx")
                {
                    ShowMessage("上传文件扩展名必须是xls或xlsx!");
                    return;
                }
                //定义文件名 当前日期和时间 + 上传文件名
                string newfn = System.DateTime.Now.ToString("yyyyMMddHHmmss");               
                // MapPath resolves the upfile folder two levels above this page's URL path. The
                // timestamp prefix keeps uploads with the same name apart, unless they arrive
                // within the same second.
                string pfn = Server.MapPath("../../upfile/") + newfn  + fn; //完整文件名                
                try
                {
                    fileup.PostedFile.SaveAs(pfn);
                }
                catch
                {
                    ShowMessage("上传文件失败，请修改upfile目录的完全访问权限!");
                    return;
                }

                // Mono has no OleDb (new OleDbConnection throws, and its finalizer ends the process), so
                // ExcelDataReader reads each sheet into ds, its first row giving the column names as
                // HDR=Yes did; dt1 lists the sheets as the OleDb schema did.
                DataSet ds = new DataSet();
                DataTable dt1 = new DataTable();
                dt1.Columns.Add("TABLE_NAME");
                try
                {
                    using (IExcelDataReader rd = ExcelReaderFactory.CreateReader(File.OpenRead(pfn)))
                        do
                        {
                            // A table is added before any row is read, so table indexes follow
                            // sheet order, and an empty sheet still yields a table with no columns
                            // or rows. Because this is a do-while loop, there is always at least
                            // one table and one dt1 row.
                            DataTable t = ds.Tables.Add();
                            dt1.Rows.Add(rd.Name + "$");
                            while (rd.Read())
                            {
                                object[] row = new object[rd.FieldCount];
                                rd.GetValues(row);
                                // The first row read becomes the column names. A repeated header
                                // name makes Columns.Add throw, which ends in the format message
                                // below.
                                if (t.Columns.Count == 0) foreach (object h in row) t.Columns.Add(Convert.ToString(h));
                                else t.Rows.Add(row);
                            }
                        } while (rd.NextResult());
                }
                catch
                {
                    ShowMessage("1、请另存文件为标准Excel2003格式 2、请检查电脑中是否安装Excel2003或2007");
                    return;
                }

                // Only the first sheet's name is checked, without regard to case, and only
                // ds.Tables[0] is imported.
                if (dt1.Rows[0]["TABLE_NAME"].ToString().ToLower() != "sheet1$")
                {
                    ShowMessage("Excel工作表名称必须为‘sheet1’");
                    return;
                }

                if (ds.Tables[0].Rows.Count > 0)
                {
                    string sql = "";

                    // This connection carries the insert batches. Department lookups and creations
                    // go through con instead, so they are not part of the row's transaction and
                    // stay in place even when that row's insert fails.
                    SqlConnection conn = new SqlConnection(ConfigurationSettings.AppSettings["SqlConn"]);
                    conn.Open();
                    SqlCommand cmd = null;

                    int cols = ds.Tables[0].Columns.Count;
                    string val = "";
                    try
                    {
                        //excel中有数据
                        int suc = 0, fail = 0;
                        string excelrow = "", perid = "";
                        //循环excel中数据并插入系统  这里不采用 批量插入或while循环插入是因为可以在错误中捕获它的行，方便找到哪行有问题
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)  //循环数据行 从0开始
                        {
                            // With XACT_ABORT ON, a runtime error anywhere in the batch rolls back
                            // both the person insert and the role insert for this row.
                            sql = "set XACT_ABORT ON begin tran insert into t_system_person(per_id,per_name,sex,dept_id,duty,work_time,pwd) values(";
                            cmd = new SqlCommand();
                            // Sheet column j fills the jth column of the insert list. The values
                            // line up with the seven named columns only when the sheet has exactly
                            // seven columns; otherwise the batch fails and the row counts as
                            // failed.
                            for (int j = 0; j < cols; j++)  //循环数据列 从0开始
                            {
                                val = ds.Tables[0].Rows[i].ItemArray[j].ToString();
                                // The first column is always bound as @p0, even when it is empty,
                                // because the role insert reuses it.
                                if (j == 0)
                                {
                                    sql = sql + "@p0";
                                    cmd.Parameters.AddWithValue("@p0", val);
                                    perid = val;
                                }
                                else if (j == 3)
                                {
                                    // An empty department name stores department id 0.
                                    int deptid = 0;
                                    if (val != "")
                                    {
                                        string sql1 = string.Format("select id from t_system_department where dept_name='{0}'", val.Replace("'", "''"));
                                        DataTable dt2 = con.getdatatable(sql1, "a");
                                        if (dt2.Rows.Count > 0)
                                        {
                                            deptid = int.Parse(dt2.Rows[0]["id"].ToString());
                                        }
                                        else
                                        {
                                            con.executesql("insert into t_system_department(parent_id,dept_name) values(0,'" + val.Replace("'", "''") + "')");
                                            // The new department's id is taken as the largest id
                                            // after the insert.
                                            dt2 = con.getdatatable("select max(id) id from t_system_department", "b");
                                            deptid = int.Parse(dt2.Rows[0]["id"].ToString());                                          
                                        }
                                    }
                                    sql = sql + "," + deptid;                                    //判断是否是所属机构，因为部门名称可以直接转换成部门id,如果部门不存在，自动创建默认部门（自动创建的部门会在机构维护页面的左侧框的根节点，需维护）
                                }
                                else
                                {
                                    // Empty cells become SQL null. Other values are bound as
                                    // string parameters named after their column index.
                                    if (val == "" || val == null) sql = sql + ",null";
                                    else
                                    {
                                        sql = sql + ",@p" + j;
                                        cmd.Parameters.AddWithValue("@p" + j, val);
                                    }
                                }
                            }
                            sql += ")";
                            // @id takes the id of the 'common' baseinfo row, and that id is then
                            // linked to the new person's per_id.
                            sql = sql + "declare @id varchar(30) set @id=(select convert(varchar,id) from t_system_baseinfo where info_code='common')  insert into t_system_role_user(role_id,per_id) values(@id,@p0) commit tran ";

                            // suc is raised before the batch runs, so it counts attempted rows. It
                            // also serves as the 1-based data row number, not counting the header,
                            // that is recorded on failure; for example, if the third data row
                            // fails, excelrow becomes ",3".
                            suc++;
                            try
                            {
                                cmd.CommandText = sql;
                                cmd.Connection = conn;
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                fail++;
                                excelrow = excelrow + "," + suc;
                            }
                        }

                        string msg = "";
                          
                        // At least one row was attempted, so suc equal to fail means every row
                        // failed. The number of successful rows is suc minus fail.
                        if (fail ==0) 
                        {
                            msg = "数据成功上传" + suc + "条,成功率为100%！";
                        }
                        else if (suc ==fail)
                        {
                            msg = "全部数据导入失败，请检查是否导入的数据在系统中是否存在！";
                        }
                        else
                        {
                            msg = "数据成功上传" + (suc-fail) + "条,有" + fail + "条失败！分别在第" + excelrow + "行,请整理出失败的数据重新导入！";
                        }
                        
                        ShowMessage(msg);
                    }
                    catch
                    {
                        // This is reached when something other than a row insert fails, such as a
                        // department lookup. The finally block still closes the connection.
                        ShowMessage("上传失败，请检验Execl文件是否正确或数据是否正确！");
                        return;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches anything else, including a failure to open the connection.
                ShowMessage("Excel文件格式不正确或Excel文件占用,请检查!");
            }
        }
    }
}
