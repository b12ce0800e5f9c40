using System;
using System.Data;
using Bralerio.Shared.DataAccess;

namespace Bralerio.Shared.CommonLibrary
{
    /// <summary>
    /// Builds a policy's dated cash flows from its product's cash flow rule.
    /// </summary>
    public class ProductCashFlowH
    {
        private DataLib dataLibrary = null;

        public ProductCashFlowH(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        /// <summary>
        /// One row per rule row: dated in its policy year counted from commencement (the end of
        /// the term where it has none), for its percentage of the sum assured.
        /// </summary>
        public DataTable GetPolicyCashFlow(int cashFlowRuleID, DateTime commDate, DateTime birthDate, byte term, byte ppt, double sumAssured, double premium, string mode)
        {
            DataTable cashFlow = new DataTable("PolicyCashFlow");
            cashFlow.Columns.Add("CashFlowDate", typeof(DateTime));
            cashFlow.Columns.Add("CashFlowDesc", typeof(string));
            cashFlow.Columns.Add("CashFlowAmou", typeof(double));

            DataTable rules = dataLibrary.GetDataTable("select CashFlowDesc, PoliYear, SumAssuPerc from CashFlowRule where RuleID = @p0 order by CashFlowID", cashFlowRuleID);
            foreach (DataRow rule in rules.Rows)
            {
                int poliYear = rule.IsNull("PoliYear") ? term : Convert.ToInt32(rule["PoliYear"]);
                cashFlow.Rows.Add(commDate.AddYears(poliYear), rule["CashFlowDesc"], sumAssured * Convert.ToDouble(rule["SumAssuPerc"]) / 100);
            }
            return cashFlow;
        }
    }
}
