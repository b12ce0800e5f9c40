/*
 * Computes XIRR (annualized return on irregularly dated cash flows) for an insurance policy fund
 * or a group member. Each public method builds a data-access object through CreateDALInstance,
 * points it at appDBName when one is set, and loads a table of dated transactions through one of
 * the GetXIRR overloads. The table goes to CalculateXIRR, which signs each amount, adds the market
 * value as a closing inflow, and hands the series to Financial.XIRR. The class keeps only the
 * database name and the DataLib from the constructor, and a new DAL instance is made on every
 * call.
 */
using System;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared;
using Bralerio.Shared.VMGold.MI;
using System.Data;

namespace Bralerio.AppServices.BusinessLogic.VMGold.MI
{
    internal class XIRR
    {
        /// <summary>
        /// An empty string leaves the DAL on whatever database it defaults to, because each method
        /// calls SetAppDBName only when this is non-empty.
        /// </summary>
        private string appDBName = "";
        DataLib dataLibrary = null;
        internal XIRR(string newAppDBName, DataLib datalib)
        {
            appDBName = newAppDBName;
            dataLibrary = datalib;
        }
        /// <summary>
        /// Differs from GetXIRRFund only in the GetXIRR overload used: this one passes no cut-off
        /// date, so the DAL chooses which transactions to return.
        /// </summary>
        internal double GetXIRRValue(int insuID, int poliKey, int fundID, double marketValue, DateTime lastWithdrawalDate, bool showVMProData)
        {            
            double dblXIRR = 0.0;
            DataTable dtXIRR = null;
            ICommonLibDAL commonLibDAL = null;
            try
            {
                commonLibDAL = CreateDALInstance();
                if (appDBName != "")
                    commonLibDAL.SetAppDBName(appDBName);                

                dtXIRR = commonLibDAL.GetXIRR(insuID, poliKey, fundID, marketValue, showVMProData);
                dblXIRR = CalculateXIRR(dtXIRR, marketValue, lastWithdrawalDate);
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibDAL = null;
            }
            return dblXIRR;
          
        }


        /// <summary>
        /// tillDate goes to the DAL to bound the transactions fetched, while lastwithdrawlDate
        /// dates the closing market-value flow in CalculateXIRR.
        /// </summary>
        internal double GetXIRRFund(int insuID, int poliKey, int fundID, double marketValue, DateTime tillDate, DateTime lastwithdrawlDate, bool showVMProData)
        {            
            double dblXIRR = 0.0;
            DataTable dtXIRR = null;
            ICommonLibDAL commonLibDAL = null;
            try
            {
                commonLibDAL = CreateDALInstance();
                if (appDBName != "")
                    commonLibDAL.SetAppDBName(appDBName);                

                dtXIRR = commonLibDAL.GetXIRR(insuID, poliKey, fundID, marketValue, showVMProData, tillDate);
                dblXIRR = CalculateXIRR(dtXIRR, marketValue, lastwithdrawlDate);
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibDAL = null;
            }
            return dblXIRR;
          
        }

        /// <summary>
        /// Loads transactions by group member ID, with the XIRRType value passed through to the DAL
        /// unchanged.
        /// </summary>
        internal double GetXIRRMember(int groupMemberID, double marketValue, XIRRType isGroupMemeberXIRR, DateTime tranDate, DateTime lastwithdrawlDate, bool showVMProData)
        {                                
            double dblXIRR = 0.0;
            DataTable dtXIRR = null;            
            ICommonLibDAL commonLibDAL = null;
                       
            try
            {
                commonLibDAL = CreateDALInstance();
                if (appDBName != "")
                    {
                        commonLibDAL.SetAppDBName(appDBName);                        
                    }

                dtXIRR = commonLibDAL.GetXIRR(groupMemberID, marketValue, isGroupMemeberXIRR, showVMProData);
                dblXIRR = CalculateXIRR(dtXIRR, marketValue, lastwithdrawlDate);
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibDAL = null;
            }


            return dblXIRR;
        }

        /// <summary>
        /// Group-level variant that also passes tillDate to the DAL, in the same way GetXIRRFund
        /// does for a fund.
        /// </summary>
        internal double GetXIRRGroup(int groupMemberID, double marketValue, XIRRType isGroupMemeberXIRR, DateTime tillDate, DateTime lastwithdrawlDate, bool showVMProData)
        {
            
            double dblXIRR = 0.0;
            DataTable dtXIRR = null;
            ICommonLibDAL commonLibDAL = null;
                        
            try
            {
                commonLibDAL = CreateDALInstance();
                if (appDBName != "")
                    commonLibDAL.SetAppDBName(appDBName);

                dtXIRR = commonLibDAL.GetXIRR(groupMemberID, marketValue, isGroupMemeberXIRR,showVMProData, tillDate);
                dblXIRR = CalculateXIRR(dtXIRR, marketValue, lastwithdrawlDate);
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibDAL = null;
            }
            return dblXIRR;

        }

        /// <summary>
        /// Returns 0.0 when the table has no rows, without calling Financial.XIRR. A row's TranDate
        /// is turned into text and parsed back with Convert.ToDateTime, so it must be in a form the
        /// current culture can parse.
        /// </summary>
        private double CalculateXIRR(DataTable xIRRData, double marketValue, DateTime lastWithdrawalDate)
        {
            double xirr = 0.0;
            double installments = 0.0;
            XIRRValues xIRRValues = null;
            Financial financial = new Financial();

            try
            {
                if (xIRRData.Rows.Count != 0)
                {
                    xIRRValues = new XIRRValues();
                    foreach (DataRow xIRRDataRow in xIRRData.Rows)
                    {
                        // Transaction type 3 counts as money coming back to the investor and stays
                        // positive, while every other type is negated as an outflow. A TranTypeID
                        // above 255 makes Convert.ToByte throw an OverflowException.
                        if (Convert.ToByte(xIRRDataRow["TranTypeID"]) == 3)
                        {
                            installments = Convert.ToDouble(xIRRDataRow["Amount"]);
                        }
                        else
                        {
                            installments = Convert.ToDouble(xIRRDataRow["Amount"]) * -1;
                        }
                        xIRRValues.Add(new XIRRValue(Convert.ToDateTime(xIRRDataRow["TranDate"].ToString()), installments));
                    }
          
                    // The current market value is treated as if it were withdrawn on
                    // lastWithdrawalDate, which closes the series. For example, a type-1 row of
                    // 1000 becomes -1000, a type-3 row of 200 becomes +200, and a market value of
                    // 900 adds +900.
                    xIRRValues.Add(new XIRRValue(lastWithdrawalDate, Convert.ToDouble(marketValue)));

                    xirr = financial.XIRR(xIRRValues);
                }
            }
            catch
            {
                throw;
            }

            return xirr;

        }

        /// <summary>
        /// A new factory is built around the stored DataLib on each call, so no DAL instance is
        /// shared between calculations.
        /// </summary>
        private ICommonLibDAL CreateDALInstance()
        {
            CommonLibDALFactory commonLibDALFactory = null;
            try
            {
                commonLibDALFactory = new CommonLibDALFactory(dataLibrary);
                return commonLibDALFactory.GetCommonLibDAL();
            }
            catch
            {
                throw;
            }
            finally
            {
                commonLibDALFactory = null;
            }
        }
    }
}
