/*
 * Streams every row of a table through a data reader inside a serializable transaction, printing
 * each row's first column, then the reader's RecordsAffected value and the number of rows read.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace GetBigTable
{
class BigTableReader {
    public static void Main()
    {
        using(SqlConnection c = 
                  new SqlConnection(
                      "server=.;integrated security=sspi;database=pubs")) 
           {
             using(SqlCommand cm = 
                       new SqlCommand("select * from bigtable",c)){
                 SqlDataReader dr = null;
                 SqlTransaction t = null;
                 int count;

                 c.Open();
                 t = c.BeginTransaction(IsolationLevel.Serializable);
                 // ADO.NET requires a command on a connection with a pending local transaction to
                 // be enlisted in it, or ExecuteReader throws.
                 cm.Transaction = t; 

                 dr = cm.ExecuteReader();
                 // Count rises only after a successful Read, so it ends equal to rows read, or
                 // zero for an empty table.
                 for (count = 0; dr.Read(); count ++) {
                     Console.WriteLine("Read row {0}", dr[0]);
                 }
                 // For a SELECT this prints -1.
                 Console.WriteLine(dr.RecordsAffected);
                 dr.Close();
                 Console.WriteLine(count);
            }

           }
    }
}
}
