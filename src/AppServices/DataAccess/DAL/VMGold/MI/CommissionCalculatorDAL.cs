/*
 * Writes commission-receivable rows by running one insert or update statement for each row of a
 * DataTable. The named columns are mapped in order onto @p0, @p1 and so on. All rows of a call
 * share one transaction, so they are saved together or not at all.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Npgsql;

namespace Bralerio.AppServices.DataAccess.DAL.VMGold.MI
{
    public class CommissionCalculatorDAL : ICommissionCalculatorDAL
    {
        private DataLib dataLibrary = null;

        public CommissionCalculatorDAL(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        public void SaveCommissionRecievable(DataTable dtPolicyDetails)
        {
            Save(dtPolicyDetails, "insert into CommissionRecievable (PoliKey, DueDate, CommPrem, CommRate, CommAmou) values (@p0, @p1, @p2, @p3, @p4)",
                "PoliKey", "DueDate", "CommPrem", "CommRate", "CommAmou");
        }

        public void UpdateCommissionRecievable(DataTable dtCommisionRateDetails)
        {
            // The column list order must match the parameters: CommRate goes to @p0, CommAmou to
            // @p1, PoliKey to @p2 and DueDate to @p3.
            Save(dtCommisionRateDetails, "update CommissionRecievable set CommRate = @p0, CommAmou = @p1 where PoliKey = @p2 and DueDate = @p3",
                "CommRate", "CommAmou", "PoliKey", "DueDate");
        }

        /// <summary>
        /// Runs the statement once for each row, all in one transaction.
        /// </summary>
        private void Save(DataTable table, string sql, params string[] columns)
        {
            using (NpgsqlConnection connection = dataLibrary.OpenConnection())
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            {
                foreach (DataRow row in table.Rows)
                {
                    object[] values = new object[columns.Length];
                    for (int i = 0; i < columns.Length; i++)
                        values[i] = row[columns[i]];
                    dataLibrary.ExecuteNonQuery(transaction, sql, values);
                }
                // If any statement throws, Commit is never reached and disposing the uncommitted
                // transaction rolls back every row already run.
                transaction.Commit();
            }
        }
    }
}
