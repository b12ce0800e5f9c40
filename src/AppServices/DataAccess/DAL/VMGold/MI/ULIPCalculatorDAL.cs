/*
 * Reads a ULIP product's charge tables (admin, allocation, mortality, miscellaneous and
 * fund-management charges, and calculation rules) through DataLib. Two values are worked out here:
 * the allocation-weighted fund charge and a fund's NAV growth over some months. The cash-flow rule
 * lookup is handed to CalculatorDAL on the same DataLib.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.DAL.VMGold.MI
{
    public class ULIPCalculatorDAL : IULIPCalculatorDAL
    {
        private DataLib dataLibrary = null;

        public ULIPCalculatorDAL(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        /// <summary>
        /// The product's admin charge rows of the mode; the BL picks by date, bands and month.
        /// </summary>
        public DataTable GetPolicyAdminCharges(int prodID, DateTime calcDate, string mode, string payMode, double premium, double sumAssu)
        {
            // Rows are filtered only by product and mode and ordered by AdmiCharID, which is the
            // order the BL receives them in.
            return dataLibrary.GetDataTable("select * from UlipAdminCharge where ProdID = @p0 and Mode = @p1 order by AdmiCharID", prodID, mode);
        }

        public DataTable GetPremAllocCharges(int prodID)
        {
            return dataLibrary.GetDataTable("select * from UlipAllocCharge where ProdID = @p0 order by AlloCharID", prodID);
        }

        public DataTable GetMortalityCharges(int prodID, string payMode, int term, int ppt)
        {
            // PaymMode is a substring match, so a stored "YHQM" matches "Q". Term and PPT must
            // fall inside their bands, both ends included.
            return dataLibrary.GetDataTable("select CharStarDate, CharEndDate, Age, SumAtRisk, Unit, MaleChar, FemaChar from UlipMortCharge " +
                "where ProdID = @p0 and PaymMode like '%' || @p1 || '%' and @p2 between TermFrom and TermTo and @p3 between PPTFrom and PPTTo order by Age", prodID, payMode, term, ppt);
        }

        public string GetMortalityChargePara(int prodID)
        {
            return Convert.ToString(dataLibrary.ExecuteScalar("select MortCharPara from Product where ProdID = @p0", prodID));
        }

        public DataTable GetMesceCharges(int prodID, DateTime calcDate)
        {
            // Returns the charges whose date range, ends included, holds the day.
            return dataLibrary.GetDataTable("select Charge from UlipMescCharge where ProdID = @p0 and @p1 between CharStarDate and CharEndDate", prodID, calcDate.Date);
        }

        /// <summary>
        /// The annual fund management charge weighted by each fund's Allocation percentage.
        /// </summary>
        public double GetFundManageCharges(int prodID, DataView dvFunds, double premium, DateTime calcDate)
        {
            // For example, a fund at 1.35 with Allocation 60 and one at 0.8 with Allocation 40
            // give 0.81 + 0.32 = 1.13. A fund with no charge in force adds nothing, and only its
            // first charge row is used.
            double charge = 0;
            foreach (DataRowView fund in dvFunds)
            {
                DataTable charges = GetFundManageCharges(prodID, Convert.ToInt32(fund["FundID"]), calcDate);
                if (charges.Rows.Count > 0)
                    charge += Convert.ToDouble(charges.Rows[0]["Charges"]) * Convert.ToDouble(fund["Allocation"]) / 100;
            }
            return charge;
        }

        public DataTable GetFundManageCharges(int prodID, int fundID, DateTime calcDate)
        {
            return dataLibrary.GetDataTable("select Charges from UlipFundCharge where ProdID = @p0 and FundID = @p1 and @p2 between CharStarDate and CharEndDate", prodID, fundID, calcDate.Date);
        }

        public DataTable GetUlipCalcRule(int prodID)
        {
            return dataLibrary.GetDataTable("select CharID, AddServTax from UlipCalcRule where ProdID = @p0 order by SeqNo", prodID);
        }

        /// <summary>
        /// The growth in percent from the NAV on or before the latest NAV date less the months to
        /// the latest NAV; DBNull where the history does not reach that far back.
        /// </summary>
        public object GetFundPerformance(int fundID, int month)
        {
            // l is the fund's latest NAV, and the lateral subquery finds the NAV on or before that
            // date less the months. With 120 then and 100 before, the growth is 20. If either NAV
            // is missing, no row comes back and the result is DBNull.
            object growth = dataLibrary.ExecuteScalar("select (l.NAV / o.NAV - 1) * 100 from " +
                "(select NAVDate, NAV from NAV where FundID = @p0 order by NAVDate desc limit 1) l, " +
                "lateral (select NAV from NAV where FundID = @p0 and NAVDate <= l.NAVDate - make_interval(months => @p1) order by NAVDate desc limit 1) o", fundID, month);
            return growth ?? DBNull.Value;
        }

        public int GetProdCashFlowID(int prodID)
        {
            // Uses CalculatorDAL on the same DataLib, so a product without a rule gives 0 as it
            // does there.
            return new CalculatorDAL(dataLibrary).GetProductCashFlowRuleID(prodID);
        }
    }
}
