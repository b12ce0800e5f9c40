/*
 * Provides policy date arithmetic, premium-mode factors, commission-rate selection and
 * premium-schedule generation. It forwards age, cash-flow rule and service-tax requests to a
 * data-access object. GetModeDiviFact turns the mode codes Y, H, Q, M and S into months per
 * installment, and GetModeMultFact turns them into installments per year. Several date methods
 * combine these factors with DateTime.AddMonths. FUPDateAdvance puts the commencement day back
 * after AddMonths has clamped it to a month end. The data-access object is created on first need
 * by CreateDALInstance and held in a field. GetCommission uses that field directly, so it depends
 * on GetCommissionRate having created the object. Most methods rethrow the application's exception
 * type and wrap other system exceptions in it.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.CommonLibrary;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.BusinessLogic.VMGold.MI
{
    public class CalculatorBL
    {
        #region Private Variables
        /// <summary>
        /// Set by CreateDALInstance on first need and reused afterwards. GetAge,
        /// GetProductCashFlowRuleID, GetCommissionRate, GetCommission and the service tax methods
        /// all go through it.
        /// </summary>
        private ICalculatorDAL iCommonCalc = null;
        private DataLib dataLibrary = null;
        #endregion 

        #region Constructor
        public CalculatorBL(DataLib datalib)
        {
            dataLibrary = datalib;
        }
        #endregion 

        #region DALC Instances
        private void CreateDALInstance()
        {
            try
            {
                // A factory is built on every call, but a DAL is taken from it only while the
                // field is still null. The first successful call therefore fixes the object for
                // the life of the instance.
                CommonLibDALFactory commonLibDALFactory = new CommonLibDALFactory(dataLibrary);
                if (iCommonCalc == null)
                {
                    iCommonCalc = commonLibDALFactory.GetCommonCalculatorDAL();
                }
            }
            catch (System.Exception ex)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION Occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.CreateDALInstance()" + ex.Message, ex);
            }
        }
        #endregion DALC Instances

        #region Core Public Methods For Cashflow & Other Calculations

        /// <summary>
        /// This function generates next Advance FUP Date. Supported Modes are Yearly,Halfyearly,Quarterly and Monthly.
        /// It does not support Single Premium mode.
        /// </summary>
        /// <param name="commDate">Policy Commencement Date</param>
        /// <param name="dueDate">DueDate to be advanced</param>
        /// <param name="premEndDate">Premuim End Date (Commdate+ PremiumPaymentTerm)</param>
        /// <param name="premMode">Premium Payment Mode</param>
        /// <param name="premAdjusted">No.of Premiums</param>
        public DateTime FUPDateAdvance(DateTime commDate, DateTime dueDate, DateTime premEndDate, string premMode, int premAdjusted)
        {
            try
            {
                // Months per installment: 12, 6, 3 or 1. S or an unrecognised code gives 0, so the
                // only change to the date is the day re-anchoring below.
                int modePeriod = GetModeDiviFact(premMode);
                // Moves premAdjusted installments in one step. AddMonths clamps to the month's
                // last day, so 31 Jan plus one month gives 29 Feb in a leap year.
                dueDate = dueDate.AddMonths(modePeriod * premAdjusted);
                 DateTime retDate;
                 try
                 {
                     // Puts the commencement day back and undoes earlier clamping. Example:
                     // commDate 31 Jan, dueDate 30 Apr, mode Q and one installment give 30 Jul,
                     // and then 31 Jul. The rebuilt value carries no time of day.
                     retDate = new DateTime(dueDate.Year, dueDate.Month, commDate.Day);
                 }
                 catch
                 {
                     // The commencement day does not exist in the target month (day 31 in April
                     // throws), so the month-end date from AddMonths is kept.
                     retDate = dueDate;
                 }
                 return retDate;
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                // AddMonths throws ArgumentOutOfRangeException when the result falls outside the
                // DateTime range, and that exception is wrapped here.
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.FUPDateAdvance()" + sysExp.Message, sysExp);
            }
        }


        /// <summary>
        /// This function generates previous FUP Date (ie recalculates dueDate which should not be earlier than the commencementDate). Supported Modes are Yearly,Halfyearly,Quarterly and Monthly.
        /// It does not support Single Premium mode.
        /// </summary>
        /// <param name="commDate">Policy Commencement Date</param>
        /// <param name="dueDate">Due Date</param>
        /// <param name="policyFUPDate">Policy FUP Date</param>
        /// <param name="premMode">Premuim Payment Mode</param>
        /// <returns>Previous FUP Date</returns>
        public DateTime FUPDateDeduct(DateTime commDate, DateTime dueDate, DateTime policyFUPDate, string premMode)
        {
            try
            {
                int modePeriod = GetModeDiviFact(premMode);
                // Steps back exactly one installment period. Unlike FUPDateAdvance, the day is not
                // re-anchored afterwards.
                dueDate = dueDate.AddMonths((modePeriod) * -1);
                // Clamps to commencement. Example: commDate 15 Jan 2020, dueDate 15 Apr 2020 and
                // mode H give 15 Oct 2019, which is earlier, so 15 Jan 2020 is returned. With mode
                // S the date stays as it is unless it was already before commDate.
                if (dueDate <= commDate)
                    dueDate = commDate;
                return dueDate;
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.FUPDateDeduct()" + sysExp.Message, sysExp);
            }
        }

        /// <summary>
        /// This function calculates Premium EndDate.
        /// </summary>
        /// <param name="commDate">Commencement Date </param>
        /// <param name="PremTerm">Premium PaymentTerm</param>
        /// <returns>Premium End Date</returns>
        public DateTime GetPremEndDate(DateTime commDate, int PremTerm)
        {
            try
            {
                // The term is counted in years. Example: 29 Feb 2020 with a 5-year term adds 60
                // months and gives 28 Feb 2025, because AddMonths clamps to the month end.
                DateTime premEndDate = commDate.AddMonths(12 * PremTerm);
                return premEndDate;
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.FUPDateAdvance()" + sysExp.Message, sysExp);
            }
        }
        /// <summary>
        /// This function Gets Last Premium Payment Date.
        /// </summary>
        /// <param name="commDate">Policy Commencement Date</param>
        /// <param name="premMode">Premium Payment Mode</param>
        /// <param name="premTerm">Premium PayBalance</param>
        /// <returns>Returns Date</returns>
        public DateTime GetLastPremPayDate(DateTime commDate, string premMode, int premTerm)
        {
            DateTime premEndDate;
            try
            {   
                // Mode S is matched exactly. For a single premium, the last payment date is the
                // commencement date itself.
                if (premMode != "S")
                {
                    int modePeriod = GetModeDiviFact(premMode);
                    premEndDate = GetPremEndDate(commDate, premTerm);
                    // The result is one installment before the premium end date. Example: 10 Mar
                    // 2020, mode M and 10 years give 10 Mar 2030, and then 10 Feb 2030. An
                    // unrecognised mode has period 0 and returns the end date itself. .Date
                    // removes the time of day.
                    premEndDate = premEndDate.AddMonths(-modePeriod).Date;
                }
                else
                {
                    premEndDate = commDate.Date;
                }
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetLastPremPayDate()" + sysExp.Message, sysExp);
            }
            return premEndDate;
        }
        /// <summary>
        /// This function Gets maturity date for a policy
        /// </summary>
        /// <param name="commDate">Policy Commencement Date</param>
        /// <param name="Term">Policy Term</param>
        /// <returns>Returns Date</returns>
        public DateTime GetMaturityDate(DateTime commDate, int Term)
        {
            try
            {
                // Uses the same month arithmetic as GetPremEndDate, with the policy term in place
                // of the premium term.
                DateTime maturityDate = commDate.AddMonths(12 * Term);
                return maturityDate;
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetMaturityDate()" + sysExp.Message, sysExp);
            }
        }
        /// <summary>
        /// Get the age
        /// </summary>
        /// <param name="ProdID">Product ID</param>
        /// <param name="ALB">Age Last/Nearerst Birth</param>
        /// <param name="CalcDate">Calculation Date</param>
        /// <param name="DOB">Date Of Birth </param>
        /// <returns>Returns Age</returns>
        public int GetAge(int ProdID, bool ALB, DateTime CalcDate, DateTime DOB)
        {
            try
            {
                CreateDALInstance();
                // The product, ALB flag, calculation date and birth date are passed on unchanged,
                // and the result comes from the data-access object.
                return iCommonCalc.GetAge(ProdID, ALB, CalcDate, DOB);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetAge()" + sysExp.Message, sysExp);
            }
        }

        /// <summary>
        /// Function would send the Month String(as a Char Array) whether a premium needed to be paid on a particular month(Jan - Dec)
        /// </summary>
        /// <param name="commDate">Commencement Date</param>
        /// <param name="Mode">Payment Mode</param>
        /// <returns>Returns that a premium needed to be paid on a particular month</returns>
        public string GetPremMonthString(DateTime commDate, string Mode)
        {
            string retStr = "";
            try
            {
                // Thirteen slots let DateTime.Month (1 to 12) index the array directly. Slot 0 is
                // never read.
                string[] monthArray = { " ", " ", " ", " ", " ", " ", " ", " ", " ", " ", " ", " ", " " };
                DateTime dtExpiryDate = commDate;
                // Walks one year of due dates after commencement, since installments per year
                // times months per installment is 12 for Y, H, Q and M. S or an unknown mode runs
                // no steps, and the result is 12 spaces.
                for (int i = 1; i <= GetModeMultFact(Mode); i++)
                {
                    dtExpiryDate = dtExpiryDate.AddMonths(GetModeDiviFact(Mode));
                    // Only the month is used, so AddMonths clamping the day of the running date
                    // does not change which months get a mark.
                    monthArray[dtExpiryDate.Month] = "*";
                }
                // Builds the string from January to December. Example: commDate 15 Feb with mode Q
                // marks May, Aug, Nov and Feb, giving " *  *  *  * ".
                for (int indx = 1; indx <= 12; indx++)
                {
                    retStr = retStr + monthArray[indx];
                }
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetAge()" + sysExp.Message, sysExp);
            }
            return retStr;
        }

        /// <summary>
        /// Gets the Cash Flow Rule Id
        /// </summary>
        /// <param name="prodId">Product ID</param>
        /// <returns>Returns the Cash Flow Rule ID</returns>
        public int GetProductCashFlowRuleID(int prodId)
        {
            try
            {
                CreateDALInstance();
                return iCommonCalc.GetProductCashFlowRuleID(prodId);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.MediatorBridge.VMGold.MI.CalculatorBridge.GetProductCashFlowRuleID()" + sysExp.Message, sysExp);
            }
        }

        /// <summary>
        /// Gets the Cash Flow.
        /// </summary>
        /// <param name="cashFlowRuleID">Cash Flow Rule ID</param>
        /// <param name="commDate">Commencement Date</param>
        /// <param name="DOB">Date of Birth</param>
        /// <param name="Term">Policy Term</param>
        /// <param name="PPT">Premium Paying Term</param>
        /// <param name="SumAssured">Sum Assured</param>
        /// <param name="Premium">Premium</param>
        /// <param name="Mode">Premium Payment Mode</param>
        /// <returns>Returns the Cash Flow as a DataTable</returns>
        public DataTable GetPolicyCashFlow(int cashFlowRuleID, DateTime commDate,
         DateTime DOB, byte Term, byte PPT, double SumAssured, double Premium, string Mode)
        {
            DataTable dataTab = null;
            // This object is constructed before the try block, so an exception from its
            // constructor propagates without being wrapped.
            Bralerio.Shared.CommonLibrary.ProductCashFlowH productCashFlowH = new ProductCashFlowH(dataLibrary);
            try
            {
                // Every argument is passed on unchanged, and the returned table comes entirely
                // from ProductCashFlowH.
                dataTab = productCashFlowH.GetPolicyCashFlow(cashFlowRuleID, commDate, DOB, Term, PPT, SumAssured, Premium, Mode);
               
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetPolicyCashFlow()" + sysExp.Message, sysExp);
            }
            return dataTab;
        }

        /// <summary>
        /// Gets the Commission Rate
        /// </summary>
        /// <param name="policydetail">Policy detail as DatRow</param>
        /// <param name="tranType">Transaction Type</param>
        /// <returns>Returns the Commission Rate</returns>
        public double GetCommissionRate(DataRow policydetail, string tranType)
        {
            double retVal = 0;

            DataTable dtComm = null;
            try
            {
                CreateDALInstance();
                // The policy row must have ProdID, InsuID and CommDate columns. DBNull or a
                // missing column throws inside the try and is wrapped.
                dtComm = iCommonCalc.GetCommissionRate(Convert.ToInt32(policydetail["ProdID"]),
                    Convert.ToInt32(policydetail["InsuID"]), Convert.ToDateTime(policydetail["CommDate"]));
                // A null table or one with no candidate rates gives 0 instead of failing.
                if (dtComm != null && dtComm.Rows.Count > 0)
                {
                    // CreateDALInstance was called above, and GetCommission relies on that because
                    // it uses iCommonCalc without creating it. Within this class, GetCommission is
                    // called only from here.
                    retVal = GetCommission(policydetail, tranType, dtComm);
                }
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetPolicyCashFlow()" + sysExp.Message, sysExp);
            }
            return retVal;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the Commission Rate.
        /// </summary>
        /// <param name="policydetail">Policy detail as Datarow</param>
        /// <param name="tranType">Transaction Type</param>
        /// <param name="commissionData">Commission Data as a DataTable</param>
        /// <returns>Returns the commission rate as a double.</returns>
        private double GetCommission(DataRow policydetail, string tranType, DataTable commissionData)
        {
            int age = 0;
            double retVal = 0.00;
            bool insurednearestBirthday = true;
            DataTable dtTemp = null;
            DataRow[] drTemp = null;
            DataTable dtDelete = null;
            DataRow[] drDelete = null;
            try
            {
                // Passes true as the ALB argument. The policy row must have ProdID, CommDate and
                // MembBirtDate.
                age = iCommonCalc.GetAge(Convert.ToInt32(policydetail["ProdID"]), insurednearestBirthday,
                                         Convert.ToDateTime(policydetail["CommDate"]),
                                         Convert.ToDateTime(policydetail["MembBirtDate"]));

                // Transaction type T keeps every row whatever the policy year and later reads
                // TopUpRate. Any other type keeps only the rows whose policy-year range includes
                // PoliYear and later reads CommRate.
                if (tranType == "T")
                {
                    dtTemp = commissionData.Copy();
                }
                else
                {
                    // Both ends of the range are inclusive. PoliYear 3 matches a row with From 1
                    // and To 5, and also a row with From 3 and To 3.
                    drTemp = commissionData.Select("PoliYearFrom <= " + Convert.ToInt16(policydetail["PoliYear"]) + " AND PoliYearTo >= " + Convert.ToInt16(policydetail["PoliYear"]));
                    // Clone copies the schema without any rows, so ImportRow can add the matching
                    // rows together with their values.
                    dtTemp = commissionData.Clone();
                    
                    for (int Indx=0; Indx < drTemp.Length; Indx++)
                    {
                        dtTemp.ImportRow(drTemp[Indx]);
                    }
                    
                }
                // Rejected rows are removed from this copy rather than from dtTemp, because
                // dtTemp.Rows is being enumerated and removing from it would throw. Each rejected
                // row is found again in the copy by its CommID.
                dtDelete = dtTemp.Copy();
                foreach (DataRow drRow in dtTemp.Rows)
                {
                    // A bound applies only when it is set: null, DBNull or 0 means no limit on
                    // that side. Limits are inclusive. Example: with TermFrom 10 and TermTo 20, a
                    // policy Term of 10 passes, while a Term of 25 is rejected at the TermTo
                    // check.
                    if (drRow["TermFrom"] != null && drRow["TermFrom"] != System.DBNull.Value && Convert.ToInt16(drRow["TermFrom"]) > 0)
                    {
                        if (Convert.ToInt16(policydetail["Term"]) < Convert.ToInt16(drRow["TermFrom"]))
                        {
                            // After a removal, continue skips the remaining checks, so the same
                            // row is not removed twice.
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    if (drRow["TermTo"] != null && drRow["TermTo"] != System.DBNull.Value && Convert.ToInt16(drRow["TermTo"]) > 0)
                    {
                        if (Convert.ToInt16(policydetail["Term"]) > Convert.ToInt16(drRow["TermTo"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    // PPT bounds are compared with the policy's PremTerm column.
                    if (drRow["PPTFrom"] != null && drRow["PPTFrom"] != System.DBNull.Value && Convert.ToInt16(drRow["PPTFrom"]) > 0)
                    {
                        if (Convert.ToInt16(policydetail["PremTerm"]) < Convert.ToInt16(drRow["PPTFrom"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    if (drRow["PPTTo"] != null && drRow["PPTTo"] != System.DBNull.Value && Convert.ToInt16(drRow["PPTTo"]) > 0)
                    {
                        if (Convert.ToInt16(policydetail["PremTerm"]) > Convert.ToInt16(drRow["PPTTo"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    // Sum-assured and annual-premium bounds are compared as doubles against
                    // SumAssu and AnnuPrem. A bound of 0 still means no limit.
                    if (drRow["SumFrom"] != null && drRow["SumFrom"] != System.DBNull.Value && Convert.ToDouble(drRow["SumFrom"]) > 0)
                    {
                        if (Convert.ToDouble(policydetail["SumAssu"]) < Convert.ToDouble(drRow["SumFrom"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    if (drRow["SumTo"] != null && drRow["SumTo"] != System.DBNull.Value && Convert.ToDouble(drRow["SumTo"]) > 0)
                    {
                        if (Convert.ToDouble(policydetail["SumAssu"]) > Convert.ToDouble(drRow["SumTo"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    if (drRow["AnnuPremFrom"] != null && drRow["AnnuPremFrom"] != System.DBNull.Value && Convert.ToDouble(drRow["AnnuPremFrom"]) > 0)
                    {
                        if (Convert.ToDouble(policydetail["AnnuPrem"]) < Convert.ToDouble(drRow["AnnuPremFrom"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    if (drRow["AnnuPremTo"] != null && drRow["AnnuPremTo"] != System.DBNull.Value && Convert.ToDouble(drRow["AnnuPremTo"]) > 0)
                    {
                        if (Convert.ToDouble(policydetail["AnnuPrem"]) > Convert.ToDouble(drRow["AnnuPremTo"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    // Age bounds use the age computed above, not a column of the policy row.
                    if (drRow["AgeFrom"] != null && drRow["AgeFrom"] != System.DBNull.Value && Convert.ToInt16(drRow["AgeFrom"]) > 0)
                    {
                        if (age < Convert.ToInt16(drRow["AgeFrom"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    if (drRow["AgeTo"] != null && drRow["AgeTo"] != System.DBNull.Value && Convert.ToInt16(drRow["AgeTo"]) > 0)
                    {
                        if (age > Convert.ToInt16(drRow["AgeTo"]))
                        {
                            dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            continue;
                        }
                    }
                    // A non-blank PaymMode holds a '|'-separated list of allowed codes. A blank
                    // value allows any mode.
                    if (drRow["PaymMode"] != null && drRow["PaymMode"] != System.DBNull.Value)
                    {
                        if (Convert.ToString(drRow["PaymMode"]).Trim() != "")
                        {
                            string[] arrPaymMode;
                            string strPaymMode = drRow["PaymMode"].ToString().Trim();
                            arrPaymMode = strPaymMode.Split(new char[] { '|' });
                            bool isFound = false;
                            for (int Indx=0; Indx < arrPaymMode.Length; Indx++)
                            {
                                // The match is exact and case-sensitive, and the parts are not
                                // trimmed. "Y|H" keeps a Y or H policy and rejects Q, while "Y |
                                // H" matches neither Y nor H.
                                if (policydetail["PaymMode"].ToString() == arrPaymMode[Indx])
                                {
                                    isFound = true;
                                    break;
                                }
                            }
                            // This is the last check, so no continue follows the removal.
                            if (isFound == false)
                            {
                                dtDelete.Rows.Remove(dtDelete.Select("CommID = " + Convert.ToInt32(drRow["CommID"]))[0]);
                            }
                        }
                    }
                }

                if (dtDelete.Rows.Count > 0)
                {
                    // An empty filter with the sort "WEFDate DESC" orders the remaining rows
                    // newest first, and the first row is the one used.
                    drDelete = dtDelete.Select("", "WEFDate DESC");
                    if (tranType == "T")
                    {
                        // A null rate on the chosen row leaves the result at 0, and older rows are
                        // not consulted.
                        if (drDelete[0]["TopUpRate"] != null && drDelete[0]["TopUpRate"] != System.DBNull.Value)
                            retVal = Convert.ToDouble(drDelete[0]["TopUpRate"]);
                    }
                    else
                    {
                        if (drDelete[0]["CommRate"] != null && drDelete[0]["CommRate"] != System.DBNull.Value)
                            retVal = Convert.ToDouble(drDelete[0]["CommRate"]);
                    }
                }

            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetCommission()" + sysExp.Message, sysExp);
            }

            return retVal;
        }

        /// <summary>
        /// Calculate the service on the premium
        /// </summary>
        /// <param name="taxableAmt">Taxable Amount</param>
        /// <param name="withEffectDate">Service Tax Effect Date</param>
        /// <returns>Returns Service Tax Amount</returns>
        public double CalcServiceTaxAmt(double taxableAmt, DateTime withEffectDate)
        {
            try
            {
                CreateDALInstance();
                return iCommonCalc.CalcServiceTaxAmt(taxableAmt, withEffectDate);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.CalcServiceTaxAmt()" + sysExp.Message, sysExp);
            }
        }

        /// <summary>
        /// Get the service Tax Rate
        /// </summary>
        /// <param name="withEffectDate">Service Tax Effect Date</param>
        /// <param name="prodID">Product Id</param>
        /// <param name="insuID">Insurance company Id</param>
        /// <returns>Returns the service tax rate</returns>
        public double GetServiceTaxRate(DateTime withEffectDate, int prodID, int insuID)
        {
            try
            {
                CreateDALInstance();
                return iCommonCalc.GetServiceTaxRate(withEffectDate, prodID, insuID);
            }
            catch (Bralerio.AppServices.Exception.Exception ex)
            {
                throw ex;
            }
            catch (SystemException sysExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.BusinessLogic.VMGold.MI.CalculatorBL.GetServiceTaxRate()" + sysExp.Message, sysExp);
            }
        }

        /// <summary>
        /// Get the last date of a month
        /// </summary>
        /// <param name="month">Month</param>
        /// <param name="year">Year</param>
        /// <returns>Returns the last date of the month</returns>
        public int GetEndOfMonth(int month, int year)
        {
            int retVal = 0;

            // A month outside 1 to 12 matches no case and returns 0. February uses
            // DateTime.IsLeapYear, so 2024 gives 29 and 1900 gives 28.
            switch (month)
            {
                case 1 : case 3 : case 5 : case 7 : case 8 : case 10 : case 12 :
                    retVal = 31;
                    break;
                case 4 : case 6 : case 9 : case 11 :
                    retVal = 30;
                    break;
                case 2:
                    if (DateTime.IsLeapYear(year))
                    {
                        retVal = 29;
                    }
                    else
                    {
                        retVal = 28;
                    }
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Check if a paticular day exists in a month
        /// </summary>
        /// <param name="day">Day</param>
        /// <param name="month">Month</param>
        /// <param name="year">Year</param>
        /// <returns>True if day exists, False if day does not exist</returns>
        public bool IsDayExistInMonth(int day, int month, int year)
        {
            bool retVal = false;

            // A month outside 1 to 12 returns false. Example: day 29 of month 2 returns false for
            // 2023 and true for 2024.
            switch (month)
            {
                case 2 :
                    if (DateTime.IsLeapYear(year))
                    {
                        if (day <= 29)
                            retVal = true;
                        else
                            retVal = false;
                    }
                    else
                    {
                        if (day <= 28)
                            retVal = true;
                        else
                            retVal = false;
                    }                  
                    break;
                case 1 : case 3 : case 5 : case 7 : case 8 : case 10 : case 12 :
                    if (day <= 31)
                        retVal = true;
                    else
                        retVal = false;
                    break;
                case 4 : case 6 : case 9 : case 11 :
                    if (day <= 30)
                        retVal = true;
                    else
                        retVal = false;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Calculates the Mode factor for divisor
        /// </summary>
        /// <param name="premMode">Mode of premium payment</param>
        /// <returns>Returns the divisor</returns>
        /// <remarks>For example, Y is 12</remarks>
        internal int GetModeDiviFact(string premMode)
        {
            int divisor = 0;

            // The match is exact and case-sensitive. A lower-case code, null or any other string
            // falls through to 0, the same as S. GeneratePolicyPremiumSchedule treats 0 as a
            // single installment.
            switch (premMode)
            {
                case "Y" :
                    divisor = 12;
                    break;
                case "H" :
                    divisor = 6;
                    break;
                case "Q" :
                    divisor = 3;
                    break;
                case "M" :
                    divisor = 1;
                    break;
                case "S" :
                    divisor = 0;
                    break;
            }

            return divisor;
        }

        /// <summary>
        /// Calculates the Mode factor for multiplier
        /// </summary>
        /// <param name="premMode">Mode of premium payment</param>
        /// <returns>Returns the Mutiplier</returns>
        /// <remarks>For example, M is 12</remarks>
        internal int GetModeMultFact(string premMode)
        {
            int multiplier = 0;

            // Installments per year; for Y, H, Q and M, multiplying by GetModeDiviFact gives 12.
            // An unknown code gives 0, which zeroes the annual premium in
            // GeneratePolicyPremiumSchedule and skips the loop in GetPremMonthString.
            switch (premMode)
            {
                case "Y":
                    multiplier = 1;
                    break;
                case "H":
                    multiplier = 2;
                    break;
                case "Q":
                    multiplier = 4;
                    break;
                case "M":
                    multiplier = 12;
                    break;
                case "S":
                    multiplier = 0;
                    break;
            }

            return multiplier;

        }

        /// <summary>
        /// Generates the premium schedule of a policy
        /// </summary>
        /// <param name="drPolicy">Policy detail as DatRow</param>
        /// <returns>Returns the premium schedule as a DataTable</returns>
        public DataTable GeneratePolicyPremiumSchedule(DataRow drPolicy)
        {
            try
            {
                DataTable dtPolicyPremiumSchedule = null;    
                int Term = 0;           
                int SrNo = 1;
                double CommissionablePremAmt = 0.00;

                // Column names, including the ones with spaces, are the exact keys any reader of
                // this table must use.
                dtPolicyPremiumSchedule = new DataTable("PolicyPremiumSchedule");

                dtPolicyPremiumSchedule.Columns.Add("SrNo", typeof(int));
                dtPolicyPremiumSchedule.Columns.Add("PoliPremID", typeof(int));
                dtPolicyPremiumSchedule.Columns.Add("PoliKey", typeof(int));
                dtPolicyPremiumSchedule.Columns.Add("DueDate", typeof(DateTime));
                dtPolicyPremiumSchedule.Columns.Add("PaymMode", typeof(string));
                dtPolicyPremiumSchedule.Columns.Add("Basic Premium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("Extra Premium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("Rider Premium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("Commissionable Premium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("Taxable Premium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("TaxOnPremium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("Installment Premium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("Annual Premium", typeof(double));
                dtPolicyPremiumSchedule.Columns.Add("TaxBeneficiary", typeof(string));

                // CommDate is reused as the loop's current due date. Wherever the commencement
                // date is needed, it is read again from drPolicy.
                DateTime CommDate = Convert.ToDateTime(drPolicy["CommDate"]);

                Term = Convert.ToInt16(drPolicy["PremTerm"]);
                // PremTerm is counted in years. A term of 0 makes the end date equal the start
                // date, and the table comes back empty.
                DateTime PremEndDate = GetPremEndDate(CommDate, Term);
                
                // Produces due dates strictly before the end date. Example: a 5-year quarterly
                // policy gives months 0, 3, …, 57, so 20 rows, and a yearly one gives 5 rows.
                // Working from commencement keeps the day steady: 31 Jan 2020 monthly gives 29
                // Feb, then 31 Mar.
                while (CommDate < PremEndDate)
                {
                    DataRow drNew = dtPolicyPremiumSchedule.NewRow();
                    drNew["SrNo"] = SrNo;
                    drNew["PoliPremID"] = DBNull.Value;
                    drNew["PoliKey"] = drPolicy["PoliKey"];
                    drNew["DueDate"] = CommDate;
                    drNew["PaymMode"] = drPolicy["PaymMode"];
                    drNew["Basic Premium"] = drPolicy["BasiPrem"];
                    drNew["Extra Premium"] = drPolicy["ExtrPrem"];
                    drNew["Rider Premium"] = drPolicy["TotaRidePrem"];
                    // Every row repeats the same amounts from the policy row, and these three
                    // columns must not be DBNull. Example: basic 1000, extra 100 and rider 50 give
                    // 1150.
                    CommissionablePremAmt = Convert.ToDouble(drPolicy["BasiPrem"]) + Convert.ToDouble(drPolicy["ExtrPrem"]) + Convert.ToDouble(drPolicy["TotaRidePrem"]);
                    drNew["Commissionable Premium"] = CommissionablePremAmt;
                    drNew["Taxable Premium"] = drPolicy["TaxaPrem"];
                    drNew["TaxOnPremium"] = drPolicy["TaxOnPrem"];
                    drNew["Installment Premium"] = drPolicy["InstPrem"];
                    // Installment amount times installments per year. Example: 1150 in mode Q
                    // gives 4600.
                    drNew["Annual Premium"] = (CommissionablePremAmt * GetModeMultFact(drPolicy["PaymMode"].ToString()));
                    drNew["TaxBeneficiary"] = drPolicy["TaxBene"];
                    dtPolicyPremiumSchedule.Rows.Add(drNew);
                    // A single premium, or a mode code whose period is 0 (S or an unknown code),
                    // gives exactly one row. Jumping to the end date stops the loop.
                    if (GetModeDiviFact(drPolicy["PaymMode"].ToString()) == 0)
                    {
                        CommDate = PremEndDate;
                    }
                    else
                    {
                        // Passes SrNo as the period count so that row n+1 falls n periods after
                        // commencement.
                        CommDate = FUPDateAdvance(Convert.ToDateTime(drPolicy["CommDate"]),
                                            Convert.ToDateTime(drPolicy["CommDate"]), PremEndDate, drPolicy["PaymMode"].ToString(), SrNo);
                    }
                    SrNo++;
                }

                return dtPolicyPremiumSchedule;
            }
            catch (SystemException)
            {
                // System exceptions are rethrown unchanged here, without the wrapping used
                // elsewhere in this class.
                throw;
            }
        }
        #endregion
	}
}
