/*
 * Imports holiday allowances for persons from an uploaded Excel workbook into t_person_holiday.
 * btn_imp_Click saves the upload under upfile with a timestamp prefix and opens it with
 * ExcelDataReader. It then finds the sheet named sheet1 and copies every row after the header into
 * an in-memory DataTable. Each data row is validated column by column, looking up the person and
 * holiday type through the csqlcon helper, and rows that pass are inserted through a separate
 * connection opened for the whole import. Failed rows are counted and their numbers collected into
 * one summary message, while errors before the row loop end the import with a message of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace selraria.aspx.jq
{
    public class imp_person_holiday : pagebase
    {
        protected HtmlForm form1;
        protected HyperLink HyperLink1;
        protected Label Label1;
        protected HtmlInputFile fileup;
        protected Button btn_imp;
        protected Button Button1;

        csqlcon con = new csqlcon();
        string id = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Each early exit reports through ShowMessage and returns before any database write.
        /// </summary>
        protected void btn_imp_Click(object sender, EventArgs e)
        {
            string baseinfo = "";
            try
            {
                string fileName = fileup.PostedFile.FileName;
                // GetFileName drops any client-side directory part that the browser may include in
                // the posted name.
                fileName = System.IO.Path.GetFileName(fileName);
                // Lower-casing makes the check case-insensitive, so "DATA.XLSX" passes.
                string fExt = System.IO.Path.GetExtension(fileName).ToLower();
                if (fExt != ".xls" && fExt != ".xlsx")
                {
                    //流出错误信息--必须导入2003或2007的Excel文件!
                    ShowMessage("上传文件扩展名必须是xls或xlsx!");
                    return;
                }
                // A 14-digit year-to-second timestamp is prefixed, so repeated uploads of the same
                // file name get different server paths unless they arrive within the same second.
                string fileName2 = DateTime.Now.ToString("yyyyMMddHHmmss");
                string upFileName = Server.MapPath("../../upfile/") + fileName2 + fileName;
                try
                {
                    fileup.PostedFile.SaveAs(upFileName);

                }
                catch
                {
                    ShowMessage("上传文件失败，请修改upfile目录的完全访问权限!");
                    return;
                }

                ExcelDataReader.IExcelDataReader reader;
                try
                {
                    // CreateReader detects the format from the stream contents; a file it cannot
                    // read ends the import here.
                    reader = ExcelDataReader.ExcelReaderFactory.CreateReader(System.IO.File.OpenRead(upFileName));
                }
                catch
                {
                    ShowMessage("1、请另存文件为标准Excel2003格式 2、请检查电脑中是否安装Excel2003或2007");
                    return;
                }
                // Advances sheet by sheet until the current one is named sheet1 in any letter case
                // or no sheets remain; the check below tells the two cases apart.
                while (reader.Name.ToLower() != "sheet1" && reader.NextResult()) { }
                
                
                // The null-conditional operator covers a sheet without a name.
                if (reader.Name?.ToLower() != "sheet1")
                {
                    reader.Close();
                    ShowMessage("Excel工作表名称必须为‘sheet1’");
                    return;
                }
                //获取与某个特定Excel表格中的内容
                DataSet dt_excelContent = new DataSet();

                //在try里检查导入的文件格式 try内检查是否发生异常 因为初始化适配器的时候不会检查格式的正确性
                try
                {
                    DataTable dt_sheet = dt_excelContent.Tables.Add();
                    // The header row is consumed and discarded, and the column count comes from
                    // that row. The table therefore has unnamed columns, and every later row is
                    // stored by position.
                    reader.Read(); //首行为列名(HDR=Yes)
                    for (int c = 0; c < reader.FieldCount; c++) dt_sheet.Columns.Add();
                    while (reader.Read()) { object[] v = new object[reader.FieldCount]; reader.GetValues(v); dt_sheet.Rows.Add(v); }
                    reader.Close();
                }
                catch (Exception ex)
                {
                    ShowMessage("上传文件格式错误，请检查Excel工作表名称或有效数据区域!");
                    return;

                }
                // A sheet with only a header row writes nothing and shows no message.
                if (dt_excelContent.Tables[0].Rows.Count > 0)
                {
                    string insertStr = "";
                    //建立并打开数据库
                    SqlConnection dataconn = new SqlConnection(ConfigurationSettings.AppSettings["SqlConn"]);
                    dataconn.Open();
                    SqlCommand insertCmd = null;
                    // Column positions drive the switch below: column 0 feeds per_id, 2 feeds
                    // nian, 3 feeds hd_id, 4 to 7 feed hd_days, hd_times, use_days and use_times,
                    // and 8 and 9 feed s_date and e_date. Column 1 and any column past 9 are read
                    // but not inserted.
                    int colCount = dt_excelContent.Tables[0].Columns.Count;
                    string val = "";
                    // Once any column fails, ifcheck stays false for the rest of that row. It is
                    // set back to true only after the row is counted as failed.
                    bool ifcheck = true;
                    decimal num = 0;
                    try
                    {
                        // Counts data rows from 1, so the header is not counted and the first row
                        // after it is reported as 1.
                        int rows=0;//行数
                        int fals = 0;//失败数
                        string ss = "";//未能正常写入数据的行
                        //根据Excel中的行数来读取数据
                        for (int i = 0; i < dt_excelContent.Tables[0].Rows.Count; i++)
                        {
                            // The statement is rebuilt for each row. Parameters are named after
                            // the column index, so @p0 and @p2 to @p9 line up with the nine target
                            // columns.
                            insertStr = "insert into t_person_holiday(per_id,nian,hd_id,hd_days,hd_times,use_days,use_times,s_date,e_date) values(";
                            List<SqlParameter> pars = new List<SqlParameter>();
                            //根据Excel中的列来构建insert语句 条数为该表中的列数
                            for (int j = 0; j < colCount; j++)
                            {
                                val = dt_excelContent.Tables[0].Rows[i].ItemArray[j].ToString().Trim();
                                //根据excel中列数分别判断val是否符合数据库约束
                                switch (j)
                                {
                                    case 0:
                                        string per_id = val;
                                        // A row is accepted only if its person id already exists
                                        // in t_system_person.
                                        string sql = "select * from t_system_person where per_id=@per_id";
                                        DataTable dt1 = con.getdatatable(sql, "a", new SqlParameter("@per_id", per_id));
                                        if (dt1.Rows.Count == 0)
                                        {
                                            ifcheck = false;
                                        }
                                        else
                                        {
                                            // This is the only case that adds no leading comma, so
                                            // the value list is well formed only when column 0
                                            // succeeds; when it fails, the row is never executed.
                                            insertStr += "@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, val));
                                        }
                                        break;
                                    // Column 1 is skipped entirely.
                                    case 1:
                                        break;

                                    case 2:
                                        try
                                        {
                                            // int.Parse accepts only a whole number, so "12.0" or
                                            // a blank cell fails the row.
                                            int nian = int.Parse(val);
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, nian));
                                        }
                                        catch
                                        {
                                            ifcheck = false;
                                        }
                                        break;

                                    case 3:
                                        baseinfo = val;
                                        // sn stays 0 when the holiday name is not found. The
                                        // parameter is still added, but ifcheck is already false,
                                        // so the row is not inserted.
                                        int sn = 0;
                                        string sqlbase = "select id from t_holiday_set where hd_name=@info_name";

                                        DataTable dtbase = con.getdatatable(sqlbase, "a", new SqlParameter("@info_name", baseinfo));
                                        // If several holiday settings share the name, only the
                                        // first returned id is used.
                                        if (dtbase.Rows.Count > 0)
                                        {
                                            sn = int.Parse(dtbase.Rows[0]["id"].ToString());
                                        }
                                   
                                        else
                                        {
                                            ifcheck = false;
                                        }
                                        insertStr += ",@p" + j;
                                        pars.Add(new SqlParameter("@p" + j, sn));
                                        break;

                                    case 4:
                                        // Parsed with the invariant culture, so "1.5" is accepted
                                        // and "1,5" is not. A blank cell fails the row here,
                                        // unlike in columns 6 and 7.
                                        if (decimal.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                                        {
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, num));
                                        }
                                        else
                                            ifcheck = false;
                                        break;
                                    case 5:
                                        if (decimal.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                                        {
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, num));
                                        }
                                        else
                                            ifcheck = false;
                                        break;
                                    case 6:
                                        // A blank cell here is stored as 0 instead of failing the
                                        // row.
                                        if (val == "")
                                        {
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, (object)0));
                                        }
                                        else if (decimal.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                                        {
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, num));
                                        }
                                        else
                                            ifcheck = false;
                                        break;

                                    case 7:
                                        if (val == "")
                                        {
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, (object)0));
                                        }
                                        else if (decimal.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                                        {
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, num));
                                        }
                                        else
                                            ifcheck = false;
                                        break;

                                    case 8:
                                        try
                                        {
                                           // Convert.ToDateTime only checks the text under the
                                           // server's current culture. The original string, not
                                           // the parsed date, is sent as the parameter, so SQL
                                           // Server converts it again.
                                           DateTime a = Convert.ToDateTime(val);
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, val));
                                        }
                                        catch
                                        {
                                            ifcheck = false;
                                        }
                                        break;

                                    case 9:

                                        try
                                        {
                                            DateTime a = Convert.ToDateTime(val);
                                            insertStr += ",@p" + j;
                                            pars.Add(new SqlParameter("@p" + j, val));
                                        }
                                        catch
                                        {
                                            ifcheck = false;
                                        }
                                        break;

                                  
                                }
                            }
                            // rows is incremented before the insert, so both failure paths below
                            // record the same 1-based number.
                            insertStr += ")";
                            rows++;

                            try
                            {
                                if (ifcheck)
                                {
                                    //实例化insertCmd 传入sqlstr 和conn参数
                                    insertCmd = new SqlCommand(insertStr, dataconn);
                                    insertCmd.Parameters.AddRange(pars.ToArray());
                                    insertCmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    //记录下来失败的行
                                    fals++;
                                    // Failed row numbers are joined with commas; for example,
                                    // "2,5" when the second and fifth data rows fail.
                                    if (ss == "")
                                        ss = rows.ToString();
                                    else
                                        ss = ss + "," + rows.ToString();
                                    ifcheck = true;
                                   
                                }
                             
                            }
                            catch
                            {
                                //记录下来失败的行
                                fals++;
                                // A database error on insert, such as a constraint violation, is
                                // recorded the same way as a validation failure.
                                if (ss == "")
                                    ss = rows.ToString();
                                else
                                    ss = ss + "," + rows.ToString();
                                ifcheck = true;
                            }
                        }
                        string show = "";
                        // There are three outcomes: no failures, every row failed, or a partial
                        // import that lists the failed rows. rows is at least 1 here because the
                        // table was non-empty; for 10 rows with 2 failures the message reports 8
                        // imported.
                        if (fals == 0)
                        {
                            show = "数据成功上传" +  rows + "条,成功率为100%！";
                        }
                        else if (rows == fals)
                        {
                            show = "全部数据导入失败，请检查是否导入的数据在系统中是否存在";
                        }
                        else
                        {
                            show = "数据成功上传" + (rows - fals) + "条,有" + fals + "条失败！分别在第" + ss + "行,请整理出失败的数据重新导入！";
                        }

                        ShowMessage(show);

                    }
                    catch
                    {
                        //流出错误信息--上传失败--请检验Execl文件是否正确或数据是否正确
                        ShowMessage("上传失败！请检验Execl文件是否正确或数据是否正确");
                        // This catch only sees errors outside the per-row try, such as a failing
                        // lookup query; rows already inserted stay in the table.
                        return;
                    }
                    finally
                    {
                        //关闭并销毁数据库连接
                        dataconn.Close();
                        dataconn.Dispose();
                    }

                }

            }
            catch
            {
                //流出错误信息--打开出现错误--Excel文件格式不正确或Excel文件占用
                ShowMessage("Excel文件格式不正确或Excel文件占用,请检查!");
            }
        }
    }
}
