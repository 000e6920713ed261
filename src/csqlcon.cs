/*
 * Wraps one SqlConnection, built from the SqlConn app setting, behind helpers that run SQL text
 * with or without SqlParameter arrays. The helpers return a DataSet, DataTable, DataView, reader,
 * scalar or nothing. The connection object is shared by every call on an instance, so each helper
 * except the getdatareader overloads closes it in a finally block. Readers come back with the
 * connection still open, and the caller must close both the reader and sqlcon. Adapter-based
 * helpers let Fill open the connection, while command-based ones open it explicitly.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.Web.Security;

namespace selraria
{
    public class csqlcon
    {
        /// <summary>
        /// Opening an already open SqlConnection throws, so while a reader from getdatareader is
        /// still open, any helper that calls Open on this instance fails.
        /// </summary>
        public SqlConnection sqlcon = new SqlConnection(ConfigurationSettings.AppSettings["SqlConn"]);

        public csqlcon()
        {
           
        }

        public DataSet getdataset(string sql) //获取dataset
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, sqlcon);
                DataSet ds = new DataSet();
                // Fill opens the closed connection itself and closes it again afterwards; the
                // finally repeats the close.
                da.Fill(ds);
                return ds;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sqlcon.Close();
            }
        }

        public DataSet getdataset(string sql, params SqlParameter[] pars) //带参数获取dataset
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, sqlcon);
                da.SelectCommand.Parameters.AddRange(pars);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
            finally
            {
                sqlcon.Close();
            }
        }

        public DataTable getdatatable(string sql, string strtable) //获取dataTable
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, sqlcon);
                DataSet ds = new DataSet();
                da.Fill(ds, strtable);
                // Only the first result set is returned under strtable; any further result sets
                // are stored under numbered names in the DataSet and are not returned.
                return ds.Tables[strtable];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sqlcon.Close();
            }
        }

        public DataTable getdatatable(string sql, string strtable, params SqlParameter[] pars) //带参数获取dataTable
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, sqlcon);
                da.SelectCommand.Parameters.AddRange(pars);
                DataSet ds = new DataSet();
                da.Fill(ds, strtable);
                return ds.Tables[strtable];
            }
            finally
            {
                sqlcon.Close();
            }
        }

        public DataView getdataview(string sql, string strtable) //获取dataview
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, sqlcon);
                DataSet ds = new DataSet();
                da.Fill(ds, strtable);
                return ds.Tables[strtable].DefaultView;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sqlcon.Close();
            }
        }

        public void executesql(string sql) //插入一条记录
        {
            try
            {
                SqlCommand cmd = new SqlCommand(sql, sqlcon);
                sqlcon.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sqlcon.Close();
            }
        }

        public void executesql(string sql, params SqlParameter[] pars) //带参数执行一条语句
        {
            try
            {
                SqlCommand cmd = new SqlCommand(sql, sqlcon);
                cmd.Parameters.AddRange(pars);
                sqlcon.Open();
                cmd.ExecuteNonQuery();
            }
            finally
            {
                sqlcon.Close();
            }
        }

        /// <summary>
        /// There is no finally here, because closing the connection would invalidate the returned
        /// reader.
        /// </summary>
        public SqlDataReader getdatareader(string sql) //返回datareader
        {
            try
            {
                SqlCommand cmd = new SqlCommand(sql, sqlcon);
                sqlcon.Open();               				
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public SqlDataReader getdatareader(string sql, params SqlParameter[] pars) //带参数返回datareader
        {
            SqlCommand cmd = new SqlCommand(sql, sqlcon);
            cmd.Parameters.AddRange(pars);
            sqlcon.Open();
            return cmd.ExecuteReader();
        }

        public int sql_excutescan(string sql)
        {
            int flag = 0;
            try
            {
                SqlCommand cmd = new SqlCommand(sql, sqlcon);
                sqlcon.Open();
                // A null scalar, as when no row is returned, converts to 0. Any exception,
                // including a DBNull result that Convert cannot turn into an int, yields 1.
                flag = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                flag = 1;
            }
            finally
            {
                sqlcon.Close();
            }
            return flag;
        }
        public string md5(string str, int code)//通用MD5加密
        {
            if (code == 16)//16位MD5加密（取32位加密的9~25字符） 
            {
                // The 32-character lowercase hex digest is cut to the 16 characters at indexes 8
                // to 23.
                return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower().Substring(8, 16);
            }
            else if (code == 32)//32位MD5加密
            {
                return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
            }
            else
                return "00000000000000000000000000000000";
        }
    }
}
