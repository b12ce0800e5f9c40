/*
 * Supplies the premium calculator's lookups through DataLib: an age from DateLibrary, a product's
 * cash-flow rule id, the commission rules in force, and service-tax rates chosen by effective
 * date.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.DAL.VMGold.MI
{
    public class CalculatorDAL : ICalculatorDAL
    {
        private DataLib dataLibrary = null;

        public CalculatorDAL(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        public int GetAge(int prodID, bool alb, DateTime calcDate, DateTime birthDate)
        {
            return DateLibrary.CalculateAge(alb, birthDate, calcDate);
        }

        public int GetProductCashFlowRuleID(int prodID)
        {
            // coalesce turns a product with no rule into 0. Convert.ToInt32 of a null object is
            // also 0, so a missing product reads the same as no rule.
            return Convert.ToInt32(dataLibrary.ExecuteScalar("select coalesce(CashFlowRuleID, 0) from Product where ProdID = @p0", prodID));
        }

        /// <summary>
        /// The product's and insurer's commission rules in force by commDate.
        /// </summary>
        public DataTable GetCommissionRate(int prodID, int insuID, DateTime commDate)
        {
            return dataLibrary.GetDataTable("select * from CommissionRate where ProdID = @p0 and InsuID = @p1 and WEFDate <= @p2", prodID, insuID, commDate.Date);
        }

        /// <summary>
        /// The rate in force on the date: a row for the product, then one for the insurer, then
        /// a general one. 0 where none is in force.
        /// </summary>
        public double GetServiceTaxRate(DateTime withEffectDate, int prodID, int insuID)
        {
            // PostgreSQL sorts false before true, so a product row comes first, then an insurer
            // row, then a general row, with the latest WEFDate within each. For example, a product
            // row from 2017 beats a general row from 2020.
            object rate = dataLibrary.ExecuteScalar("select Rate from ServiceTax where WEFDate <= @p0 and (ProdID = @p1 or (ProdID is null and InsuID = @p2) or (ProdID is null and InsuID is null)) " +
                "order by ProdID is null, InsuID is null, WEFDate desc limit 1", withEffectDate.Date, prodID, insuID);
            return rate == null ? 0 : Convert.ToDouble(rate);
        }

        public double CalcServiceTaxAmt(double taxableAmt, DateTime withEffectDate)
        {
            object rate = dataLibrary.ExecuteScalar("select Rate from ServiceTax where WEFDate <= @p0 and ProdID is null and InsuID is null order by WEFDate desc limit 1", withEffectDate.Date);
            // The rate is a percentage and only general rows count: 1000 taxable at rate 18 gives
            // 180.
            return rate == null ? 0 : taxableAmt * Convert.ToDouble(rate) / 100;
        }
    }
}
