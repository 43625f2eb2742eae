/*
 * Runs SQL scripts on SQL Server through SMO and tests whether a plain ADO.NET connection opens.
 * ExecuteNonQueryEx sends the whole script to ExecuteNonQuery first. Only if that reports an error
 * does it split the script on GO lines and run each batch alone, collecting the messages. Errors
 * come back as returned text, and an empty string means success.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;



namespace ExecuteAll
{
	public class oSQL
	{

        private SqlConnection _connection= new SqlConnection();

        public string ConnectionString { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Port { get; set; }



		public string ExecuteNonQueryEx(string sqlStatement)
		{
            string returnValue;
            string sError = "";
			string strsql = sqlStatement;
			_connection.ConnectionString = ConnectionString;



			// Comments are removed before splitting so that a GO inside a comment does not start a
			// batch. Without RegexOptions.Singleline the dot stops at newlines, so only comments
			// that open and close on one line are removed.
			string strReg = @"([/*][*]).*?([*][/])";
			strsql = Regex.Replace(strsql.Trim(), strReg, "");

			// The match is case-sensitive, so only an all-lowercase go at the start of a line
			// becomes GO. A line starting with Go does not split.
			strReg = @"^go\b";

			strsql = Regex.Replace(strsql.Trim(), strReg, "GO", RegexOptions.Multiline);

			strReg = @"^GO\b";

			// For example, "CREATE TABLE t(a int)\nGO\nSELECT 1" gives two batches. Empty pieces
			// from consecutive GO lines are skipped below.
			string[] batches = Regex.Split(strsql, strReg, RegexOptions.Multiline);

			string statement = "";
            // This runs the original text, with comments still in it. If that succeeds, the loop
            // is skipped and an empty string is returned.
            if(ExecuteNonQuery(sqlStatement)!="")
            {
                foreach (string batch in batches)
                {
                    if (batch.Trim().Length > 0)
                    {
                        statement = batch.Trim();

                        try
                        {
                            returnValue = ExecuteNonQuery(statement);
                            if (returnValue != "")
                            {
                                // Each failed batch adds its message and a "\n\r" separator, in
                                // batch order.
                                sError = sError + returnValue + "\n\r";
                            }
                        }
                        catch (Exception ex)
                        {
                            sError = sError + ex.Message + "\n\r";
                        }
                        finally
                        {
                            //close the connection
                            if (_connection.State == ConnectionState.Open)
                            {
                                _connection.Close();
                            }
                        }
                    }
                }
            }
            _connection.Close();
            return sError;
        }


			




		public string ExecuteNonQuery(string sqlStatement)
        {
            string returnvalue = "";
            try
            {
                using (SqlConnection scon = new SqlConnection(ConnectionString))
                {
                    // The SMO connection is built from ServerName, User, Password and
                    // DatabaseName, not from ConnectionString.
                    ServerConnection serverConnection =
                            new ServerConnection(ServerName, User, Password);
                    serverConnection.DatabaseName = DatabaseName;

                    Server server = new Server(serverConnection);

                    server.ConnectionContext.ExecuteNonQuery(sqlStatement);
                }
            }
            catch (SmoException err)
            {
                returnvalue = (err.InnerException != null ? err.InnerException.Message : err.Message).ToString();
            }
            catch (Exception er)
            {
                returnvalue = (er.InnerException != null ? er.InnerException.Message : er.Message).ToString();
            }
            return returnvalue;
        }

        public bool isAbleToConnect()
        {
            bool isvalid = false;
            // An empty ConnectionString returns false without trying to open. Any exception while
            // opening also gives false.
            if(ConnectionString!="")
            try
            {
                _connection.ConnectionString = ConnectionString;
                _connection.Open();
                _connection.Close();
                isvalid = true;
            }
            catch (Exception)
            {
                isvalid = false;
            }
            return isvalid;
        }
    }


}
