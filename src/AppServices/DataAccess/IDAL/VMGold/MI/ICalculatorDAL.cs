/*
 * Contract for the data calls behind premium and commission calculations: a product-dependent age
 * on a date, the product's cash flow rule, dated commission and service tax rates, and a tax
 * amount.
 */
using System;
using System.Data;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.MI
{
    public interface ICalculatorDAL
    {
        int GetAge(int prodID, bool alb, DateTime calcDate, DateTime birthDate);
        int GetProductCashFlowRuleID(int prodID);
        DataTable GetCommissionRate(int prodID, int insuID, DateTime commDate);
        double GetServiceTaxRate(DateTime withEffectDate, int prodID, int insuID);
        double CalcServiceTaxAmt(double taxableAmt, DateTime withEffectDate);
    }
}
