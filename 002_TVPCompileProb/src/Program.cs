using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace TVP_CompileProb
{
    class Program
    {
        static void Main(string[] args)
        {

            //Build data table.
            DataTable inputTable = new DataTable();
            DataColumn id = new DataColumn("Id", typeof(long));
            inputTable.Columns.Add(id);

            //Add data to the table.
            for (int i = 0; i < 5; ++i)
            {
                DataRow newRow = inputTable.NewRow();
                // The int is boxed into a long column; values here run 0 to 4.
                newRow[0] = i;
                inputTable.Rows.Add(newRow);
            }

            //Init the SqlConnection.
            using (SqlConnection connection = new SqlConnection("server=.;integrated security=sspi;database=pubs;multipleactiveresultsets=yes"))
            {

                // Configure the SqlCommand and SqlParameter.
                using (SqlCommand insertCommand = new SqlCommand("dbo.TestProc", connection))
                {
                    //1. Define stored proc for stored procedure
                    insertCommand.CommandType = CommandType.StoredProcedure;

                    //Add the parameter
                    insertCommand.Parameters.Add("@itemIds", SqlDbType.Structured);
                    // The DataTable becomes the table-valued argument; its column shape must match
                    // the server type named below, or execution fails.
                    insertCommand.Parameters[0].Value = inputTable;
                    // TypeName is required for Structured parameters and must name an existing
                    // server table type.
                    insertCommand.Parameters[0].TypeName = "dbo.BigIntListType";


                    //2. Open connection
                    connection.Open();

                    //3. Create the metadata
                    List<SqlDataRecord> records = new List<SqlDataRecord>();

                    // Create the table meta data
                    SqlMetaData[] columns = new SqlMetaData[1];
                    // This record list is never attached to the command, so only the DataTable
                    // rows are sent.
                    columns[0] = new SqlMetaData("colname", System.Data.SqlDbType.BigInt);

                    //Create the single record.
                    SqlDataRecord rec = new SqlDataRecord(columns);
                    rec.SetInt64(0, 1);

                    //Add the record.
                    records.Add(rec);

                    SqlDataReader rdr = null;

                    for (int i = 0; i < 100; ++i)
                    {
                        //4. Execute the stored proc.
                        rdr = insertCommand.ExecuteReader();

                        // Only the first row of each result is read; a false return (empty result)
                        // is not checked.
                        rdr.Read();

                        // Closing each reader before the next ExecuteReader keeps one open reader
                        // per loop pass.
                        rdr.Close();
                    }
                }
            }
        }
    }
}
