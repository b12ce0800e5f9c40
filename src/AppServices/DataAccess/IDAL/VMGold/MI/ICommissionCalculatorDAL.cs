/*
 * Contract for writing commission receivable rows from a DataTable, first as new rows and later as
 * updates.
 */
using System.Data;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold.MI
{
    public interface ICommissionCalculatorDAL
    {
        void SaveCommissionRecievable(DataTable dtPolicyDetails);
        void UpdateCommissionRecievable(DataTable dtCommisionRateDetails);
    }
}
