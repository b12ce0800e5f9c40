/*
 * Builds month-by-month tables for a unit-linked policy from charge rules read through a
 * data-access object, then projects a fund value from them. The public charge methods each return
 * one table: premium allocation deductions per instalment, policy administration deductions per
 * month, mortality rates per policy year, and the product's addition cash flows.
 * GetUlipBenefitIllustration calls all of these first. It then walks every month of the term,
 * applying the product's calculation rules in row order to a running balance that each rule reads
 * and changes. Every method that reads data calls CreateDALInstance first, which creates the
 * data-access object once per instance and keeps it in a field. Dates are rebuilt from
 * day/month/year text each month so that instalments stay on the commencement day of the month.
 */
#region USING DIRECTIVES
using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.MI;
using Bralerio.AppServices.DataAccess.DALFactory.VMGold.MI;
using Bralerio.Shared;
#endregion
namespace Bralerio.AppServices.BusinessLogic.VMGold.MI
{
    #region CLASS DECLARATION
    /// <summary>
    /// Each instance holds one data library and, after the first data call, one cached data-access
    /// object that all of its methods share.
    /// </summary>
    public class ULIPCalculatorBL
    {

        #region CLASS LEVEL DECLARATIONS
        /// <summary>
        /// Stays null until CreateDALInstance runs; every data method calls that first, so this
        /// field is never read while still null.
        /// </summary>
        IULIPCalculatorDAL iULIPCalculatorDAL = null;
        /// <summary>
        /// Supplied by the constructor. It is handed to the DAL factory and also to the
        /// CalculatorBL used for cash flows, so both work through the same data library.
        /// </summary>
        Bralerio.Shared.DataAccess.DataLib dataLibrary = null;
        #endregion
        #region CONSTRUCTOR
        /// <summary>
        /// Only stores the data library. The data-access object is created lazily on the first data
        /// call, not here.
        /// </summary>
        public ULIPCalculatorBL(Bralerio.Shared.DataAccess.DataLib datalib)
        {
            dataLibrary = datalib;
           
        }
        #endregion
        #region DAL INSTANCE CREATION
        /// <summary>
        /// Builds a factory on every call but asks it for a DAL only while the field is null, so
        /// the first object obtained is reused for the life of this instance.
        /// </summary>
        private void CreateDALInstance()
        {
            try
            {
                CommonLibDALFactory commonLibDALFactory = new CommonLibDALFactory(dataLibrary);
                if (iULIPCalculatorDAL == null)
                    iULIPCalculatorDAL = commonLibDALFactory.GetULIPCalculatorDAL();
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region METHODS
        #region FUND CHARGE METHODS
        /// <summary>
        /// Gets the Policy Admin Charges
        /// </summary>
        public DataTable GetPolicyAdminCharges(int prodID, DateTime calcDate, int term, int ppt, string mode, string payMode, double premium, double sumAssu)
        {
            DataTable policyAdminDS = null;
            DataTable dt1 = null;
            string InitCharUnit = "";
            // InitChar, InitCharUnit, ChargesCheck and CharLimit are declared outside the loops. A
            // month that matches no rule keeps the values from an earlier month, and a cap read
            // once stays in force for the rest of the run.
            double InitChar = 0;
            DateTime chargeStartDate;
            // Holds the date on or after which the next escalation applies. A later month date
            // triggers an increase of InitChar and moves this date forward one step.
            DateTime chargeStartDate_new;
            string mode1 = "";
            double DedAmount = 0;
            // Counts policy months from 1 across all years and is never reset. Example: year 2,
            // month 3 gives 15. It is compared with each rule's InitCharFromMont..InitCharToMont
            // range.
            int contMonth = 0;
            double ChargesCheck = 0;
            string IncrMode = "";
            string IncrUnit = "";
            double IncrRate = 0;
            string strFilter = "";
            double CharBaseVble = 0;
            double CharLimit = 0;
            // Receives one row for each month in which at least one charge rule matches the
            // month's date, mode and bands. A month with no matching rule adds no row, so the
            // table can have fewer than term × 12 rows.
            policyAdminDS = new DataTable();
            policyAdminDS.Columns.Add("ProdID", typeof(int));
            policyAdminDS.Columns.Add("CalcDate", typeof(DateTime));
            policyAdminDS.Columns.Add("PoliYear", typeof(Int16));
            policyAdminDS.Columns.Add("Premium", typeof(double));
            policyAdminDS.Columns.Add("Charge", typeof(float));
            policyAdminDS.Columns.Add("Unit", typeof(string));
            policyAdminDS.Columns.Add("Deduction", typeof(double));
            policyAdminDS.Columns.Add("InvestedAmt", typeof(double));
            // An empty mode falls back to "R". GetUlipBenefitIllustration passes an empty mode, so
            // the illustration always reads "R" rules here.
            if (mode == "")
            {
                mode1 = "R";
            }
            else
            {
                mode1 = mode;
            }
            CreateDALInstance();
            // The DAL returns candidate rule rows. Each month below narrows them with Select, and
            // no further DAL call is made inside the loops.
            dt1 = iULIPCalculatorDAL.GetPolicyAdminCharges(prodID, calcDate, mode1, payMode, premium, sumAssu);
            // Convert.ToDateTime parses this text with the current culture, so it must read as
            // day/month/year there. The result has no time of day, unlike calcDate, which may
            // carry one.
            chargeStartDate = System.Convert.ToDateTime(calcDate.Day + "/" + calcDate.Month.ToString() + "/" + calcDate.Year);
            chargeStartDate_new = chargeStartDate;

            // Runs term × 12 months, but only when the DAL returned rows; an empty rule set gives
            // an empty table.
            for (int i = 1; i <= term; i++)
            {
               
                // DedAmount is reset only at the start of each policy year. Within a year, a month
                // whose unit matches none of the P, T, L or R cases starts from the previous
                // month's deduction.
                DedAmount = 0;
                if (dt1.Rows.Count > 0)
                {
                    for (int j = 1; j <= 12; j++)
                    {
                        contMonth = contMonth + 1;

                        // Select runs on a fresh copy each month, so the rows it returns belong to
                        // that copy.
                        DataTable dtnew = dt1.Copy();

                        // The rule must be in force on the month's date, and sum assured, premium,
                        // term and PPT must each fall inside the rule's bands. The numbers are
                        // pasted in as text, e.g. sum 500000 and term 10 give "500000 >=SumFrom
                        // and 500000 <= SumTo … 10 >=TermFrom".
                        strFilter = " CharStarDate <= '" +
                            chargeStartDate.ToString("dd/MMM/yyyy") +
                           "' and CharEndDate >= '" + chargeStartDate.ToString("dd/MMM/yyyy") + "' ";

                        //Mode condition
                        strFilter = strFilter + " And Mode='" + mode1 + "'";

                        //sum condition
                        strFilter = strFilter + " And " + sumAssu + " >=SumFrom and " + sumAssu + " <= SumTo ";

                        //Premium condition
                        strFilter = strFilter + " And " + premium + " >=PremFrom and " + premium + " <= PremTo ";

                        //Term Condition
                        strFilter = strFilter + " And " + term + " >=TermFrom and " + term + " <=TermTo";

                        //PPt condition

                        strFilter = strFilter + " And " + ppt + " >=PPTFrom and " + ppt + " <=PPTTo";


                        DataRow[] drs = dtnew.Select(strFilter);

                        bool init_char = false;
                        int len = 0;

                        // When no rule matches this month, nothing is written and the month still
                        // advances below.
                        if (drs.Length > 0)
                        {
                            len = 0;
                            // Finds the first matched rule whose month range contains contMonth.
                            // After a break, len points to it; if none contains it, the loop
                            // leaves len equal to drs.Length.
                            for (; len < drs.Length; len++)
                            {

                                if (contMonth >= Convert.ToInt16(drs[len]["InitCharFromMont"]) &&
                                    contMonth <= Convert.ToInt16(drs[len]["InitCharToMont"]))
                                {
                                    init_char = true;
                                    break;
                                }
                            }


                            // Inside a month range the base charge is used without escalation, and
                            // the escalation date is pinned to this month. As a result, the first
                            // month after the range ends already counts as later than that date.
                            if (init_char == true)
                            {
                                InitChar = Convert.ToSingle(drs[len]["InitChar"].ToString());
                                InitCharUnit = drs[len]["InitCharUnit"].ToString();
                                chargeStartDate_new = chargeStartDate;
                                // NotExceTo becomes the cap only when it is not DBNull. A null
                                // value leaves any earlier cap unchanged.
                                if (!(drs[len]["NotExceTo"] == DBNull.Value))
                                {
                                    CharLimit = Convert.ToDouble(drs[len]["NotExceTo"]);
                                }

                            }
                            else
                            {
                                // Here len always equals drs.Length, so stepping back once selects
                                // the last matched rule as the source of escalation settings.
                                if (len > 0)
                                {
                                    len--;
                                }
                                // Escalation settings are read only in the commencement month or
                                // once the month date has passed the stored escalation date. Other
                                // months keep InitChar as it stands.
                                if (chargeStartDate > chargeStartDate_new || chargeStartDate == calcDate)
                                {
                                    IncrMode = drs[len]["IncrMode"].ToString();
                                    IncrRate = Convert.ToSingle(drs[len]["IncrRate"].ToString());
                                    InitCharUnit = drs[len]["InitCharUnit"].ToString();
                                    IncrUnit = drs[len]["IncrUnit"].ToString();
                                    // In the commencement month i is 1, so AddYears(i) moves one
                                    // year. Example: commencement in July of year Y with mode "C"
                                    // sets the next escalation to 1 January of Y+1.
                                    if (chargeStartDate == calcDate)
                                    {
                                        InitChar = Convert.ToSingle(drs[len]["InitChar"].ToString());

                                        // "C" moves the next escalation to 1 January, "F" to 1
                                        // April, and "P" to the next anniversary. For "C" and "F"
                                        // the year is the one after the month that escalates.
                                        if (IncrMode == "C")
                                        {
                                            chargeStartDate_new = Convert.ToDateTime("01/Jan/" + chargeStartDate_new.AddYears(i).Year);
                                        }
                                        else if (IncrMode == "F")
                                        {
                                            chargeStartDate_new = Convert.ToDateTime("01/Apr/" + chargeStartDate_new.AddYears(i).Year);
                                        }
                                        else if (IncrMode == "P")
                                        {
                                            chargeStartDate_new = chargeStartDate_new.AddYears(1);
                                        }

                                    }
                                    else
                                    {
                                        // Later escalations step from the current month's date for
                                        // "C" and "F", but step one year from the previous
                                        // escalation date for "P".
                                        if (IncrMode == "C")
                                        {
                                            chargeStartDate_new = Convert.ToDateTime("01/Jan/" + chargeStartDate.AddYears(1).Year);
                                        }
                                        else if (IncrMode == "F")
                                        {
                                            chargeStartDate_new = Convert.ToDateTime("01/Apr/" + chargeStartDate.AddYears(1).Year);
                                        }
                                        else if (IncrMode == "P")
                                        {
                                            chargeStartDate_new = chargeStartDate_new.AddYears(1);
                                        }


                                        // Example with InitChar 60 and IncrRate 5: unit "P" raises
                                        // it by 5%, to 63. Any other unit adds 5 flat, giving 65.
                                        // The increase compounds at each escalation.
                                        if (IncrUnit == "P")
                                        {
                                            InitChar = InitChar + (InitChar * (IncrRate / 100));
                                        }

                                        else
                                        {

                                            InitChar = InitChar + IncrRate;
                                        }
                                    }

                                }



                            }


                            #region Policy Administration Case P,T,L,R

                            // Only the first matched rule's CharBaseOn is used. "P" bases the
                            // charge on premium; any other value, empty included, bases it on sum
                            // assured.
                            if (Convert.ToString(drs[0]["CharBaseOn"]) == "")
                            {
                                CharBaseVble = sumAssu;

                            }
                            else if (Convert.ToString(drs[0]["CharBaseOn"]) == "P")
                            {
                                CharBaseVble = premium;
                            }
                            else
                            {
                                CharBaseVble = sumAssu;
                            }


                            // "P" is a percentage of the base. Example: InitChar 0.1 on sum
                            // assured 500000 gives 500, with a Charge column value of 0.1.
                            if (InitCharUnit == "P")
                            {
                                DedAmount = (InitChar / 100) * CharBaseVble;
                                ChargesCheck = InitChar;
                            }

                            else if (InitCharUnit == "T")
                            {
                                // "T" is a rate per thousand. Example: 1.5 on 500000 gives 750,
                                // and the Charge column shows it as a percentage, 0.15.
                                DedAmount = (InitChar / 1000) * CharBaseVble;
                                ChargesCheck = (InitChar / 1000) * 100;
                            }
                            else if (InitCharUnit == "L")
                            {

                                // Unit "L" runs a second Select on the same copy. It adds a
                                // payment-mode substring test and the month range, and keeps only
                                // a lower bound on sum assured, so every slab starting at or below
                                // the sum assured qualifies.
                                strFilter = " CharStarDate <= '" +
                                chargeStartDate.ToString("dd/MMM/yyyy") +
                            "' and CharEndDate >= '" + chargeStartDate.ToString("dd/MMM/yyyy") + "' ";

                                //Mode condition
                                strFilter = strFilter + " And Mode='" + mode1 + "'";

                                //PayMode condition
                                strFilter = strFilter + " And PaymMode Like '%" + payMode + "%'";


                                //sum condition
                                strFilter = strFilter + " And " + sumAssu + " >= SumFrom ";

                                //Premium condition
                                strFilter = strFilter + " And " + premium + " >=PremFrom and " + premium + " <= PremTo ";

                                //Month condition
                                strFilter = strFilter + " And " + contMonth + ">=InitCharFromMont And " + contMonth + " <=InitCharToMont";


                                DataRow[] drstemp = dtnew.Select(strFilter);

                                if (drstemp.Length > 0)
                                {
                                    // With two slab rows and sum assured above the first SumFrom,
                                    // the first rate applies per thousand up to SumFrom and the
                                    // second to the excess, then the total is split monthly.
                                    // Example: rates 2 and 1, SumFrom 100000, sum 300000 give (200
                                    // + 200) / 12 ≈ 33.33.
                                    if (sumAssu > Convert.ToDouble(drstemp[0]["SumFrom"]) && drstemp.Length > 1)
                                    {
                                        DedAmount = (Convert.ToDouble(drstemp[0]["InitChar"].ToString()) / 1000) * Convert.ToDouble(drstemp[0]["SumFrom"]);
                                        DedAmount += (Convert.ToDouble(drstemp[1]["InitChar"].ToString()) / 1000) * (sumAssu - Convert.ToDouble(drstemp[0]["SumFrom"]));
                                        DedAmount = DedAmount / 12;
                                        ChargesCheck = (DedAmount / sumAssu) * 100;
                                    }
                                    else
                                    {
                                        // A single slab charges InitChar per 100000 of sum
                                        // assured, with no monthly split. If the second Select
                                        // finds nothing, DedAmount is left as it was.
                                        DedAmount = (InitChar / 100000) * sumAssu;
                                        ChargesCheck = (InitChar / 100000) * 100;
                                    }
                                }
                            }
                            else if(InitCharUnit == "R")
                            {
                                // "R" is a flat amount per month. Its Charge column is that amount
                                // as a percentage of sum assured, and a zero sum assured gives an
                                // infinite double rather than an exception.
                                DedAmount = InitChar;
                                ChargesCheck = (DedAmount / sumAssu) * 100;
                            }
                            #endregion


                            #region Additional Admin Charge
                            // The additional charge comes from the first matched rule and is added
                            // only when its unit is "R"; other units add nothing.
                            if (drs[0]["AddiChar"] != null)
                            {
                                    if (Convert.ToString(drs[0]["AddiCharUnit"]) == "R")
                                        DedAmount = DedAmount + Convert.ToDouble(drs[0]["AddiChar"]);
                            }
                              

                            #endregion
                            // A CharLimit of zero means no cap; otherwise the deduction is cut to
                            // the limit.
                            if (DedAmount > CharLimit && CharLimit != 0)
                            {
                                DedAmount = CharLimit;
                            }


                            // Rows are keyed by the month's date. The illustration later finds
                            // them with a CalcDate equality Select, so this date must match the
                            // illustration's own month dates.
                            DataRow dr = policyAdminDS.NewRow();
                            dr["ProdID"] = prodID;
                            dr["PoliYear"] = i;
                            dr["CalcDate"] = chargeStartDate;
                            dr["Premium"] = premium;
                            dr["Charge"] = ChargesCheck;
                            dr["Unit"] = InitCharUnit;
                            dr["Deduction"] = DedAmount;
                            dr["InvestedAmt"] = (premium - DedAmount);

                            policyAdminDS.Rows.Add(dr);
                        }
                        // AddMonths clamps to the month's last day, e.g. 31 January goes to 28 or
                        // 29 February. The rebuild then restores the commencement day. When that
                        // day does not exist in the month, the parse throws and the clamped date
                        // is kept.
                        chargeStartDate = chargeStartDate.AddMonths(1);

                        try
                        {
                        chargeStartDate = Convert.ToDateTime(calcDate.Day + "/" + chargeStartDate.Month.ToString() + "/" + chargeStartDate.Year);
                        }
                        catch
                        { }
                    }
                }
            }
            return policyAdminDS;
        }

        /// <summary>
        /// Produces running administration deductions per policy year over the premium-paying term,
        /// using only the month ranges and the first rule row's escalation settings. Each row holds
        /// totals from the start of its year to that month, and CalcDate is left unset.
        /// </summary>
        private DataTable GetMonthlyAdminCharges(int prodID, DateTime calcDate, int term,int ppt, string mode,string payMode,double premium,double sumAssu)
        {
            DataTable policyAdminDS = null;
            DataTable dt1 = null;
            int yearNo = 0;
            string InitCharUnit = "";
            double InitChar = 0;
            DateTime chargeStartDate;
            string mode1 = "";
            double DedAmount = 0;
            double DedAmtDistri = 0;
            double InvestedAmtDistri = 0;
            double ChargeDistri = 0;
            int contMonth = 0;
            double ChargesCheck = 0;
            string IncrMode = "";
            string IncrUnit = "";
            double IncrRate = 0;
            double CharBaseVble = 0;

            DateTime IncrStartDate;

            policyAdminDS = new DataTable();
            policyAdminDS.Columns.Add("ProdID", typeof(int));
            policyAdminDS.Columns.Add("CalcDate", typeof(DateTime));
            policyAdminDS.Columns.Add("PoliYear", typeof(Int16));
            policyAdminDS.Columns.Add("Premium", typeof(double));
            policyAdminDS.Columns.Add("Charge", typeof(float));
            policyAdminDS.Columns.Add("Unit", typeof(string));
            policyAdminDS.Columns.Add("Deduction", typeof(double));
            policyAdminDS.Columns.Add("InvestedAmt", typeof(double));
            // An empty mode becomes "S" for single pay and "R" for any other pay mode.
            if (mode == "")
            {
                if (payMode == "S")
                    mode1 = "S";
                else
                    mode1 = "R";
            }
            else
            {
                mode1 = mode;
            }

            CreateDALInstance();
            dt1 = iULIPCalculatorDAL.GetPolicyAdminCharges(prodID, calcDate, mode1, payMode, premium, sumAssu);
            // Unlike the public method, this date keeps calcDate's time of day and advances by
            // AddMonths alone, with no re-anchoring to the commencement day.
            chargeStartDate = calcDate;

            IncrStartDate = calcDate;


            // Loops over ppt years, not the full term, so nothing is produced after premiums stop.
            for (int i = 1; i <= ppt; i++)
            {
                DedAmount = 0;
                DedAmtDistri = 0;
                InvestedAmtDistri = 0;
                ChargeDistri = 0;
                if (dt1.Rows.Count > 0)
                {
                    for (int j = 1; j <= 12; j++)
                    {
                        contMonth = contMonth + 1;


                        // Filters by month range only, on the DAL table itself; dates, mode and
                        // bands are not tested here.
                        DataRow[] drs = dt1.Select(contMonth + ">=InitCharFromMont And " + contMonth + "<=InitCharToMont");

                        // A matched rule's own charge is used only when the first rule row has no
                        // IncrMode. Otherwise every value below comes from the first rule row,
                        // whatever month rule matched.
                        if (drs.Length>0 && dt1.Rows[0]["IncrMode"].ToString()=="")
                        {
                            InitChar = Convert.ToSingle(drs[0]["InitChar"].ToString());
                            InitCharUnit = drs[0]["InitCharUnit"].ToString();
                        }
                        else
                        {
                            // Same escalation pattern as the public method, except that any
                            // IncrMode other than "C" or "F" moves the date by whole years.
                            if (chargeStartDate > IncrStartDate || chargeStartDate == calcDate)
                            {
                                IncrMode = dt1.Rows[0]["IncrMode"].ToString();
                                IncrRate = Convert.ToSingle(dt1.Rows[0]["IncrRate"].ToString());

                                if (chargeStartDate == calcDate)
                                {
                                    InitChar = Convert.ToSingle(dt1.Rows[0]["InitChar"].ToString());
                                    InitCharUnit = dt1.Rows[0]["InitCharUnit"].ToString();

                                    IncrUnit = dt1.Rows[0]["IncrUnit"].ToString();
                                    
                                    if (IncrMode == "C")
                                    {
                                        IncrStartDate = Convert.ToDateTime("01/Jan/" + IncrStartDate.AddYears(i).Year);
                                    }
                                    else if (IncrMode == "F")
                                    {
                                        IncrStartDate = Convert.ToDateTime("01/Apr/" + IncrStartDate.AddYears(i).Year);
                                    }
                                    else
                                    {
                                        IncrStartDate = IncrStartDate.AddYears(i);
                                    }

                                }

                                else
                                {
                                    if (IncrMode == "C")
                                    {
                                        IncrStartDate = Convert.ToDateTime("01/Jan/" + IncrStartDate.AddYears(1).Year);
                                    }
                                    else if (IncrMode == "F")
                                    {
                                        IncrStartDate = Convert.ToDateTime("01/Apr/" + IncrStartDate.AddYears(1).Year);
                                    }
                                    else
                                    {
                                        IncrStartDate = IncrStartDate.AddYears(1);
                                    }

                                    if (IncrUnit == "P")
                                    {
                                        InitChar = InitChar + (InitChar * (IncrRate / 100));
                                    }

                                    else
                                    {

                                        InitChar = InitChar + IncrRate;
                                    }
                                }


                            }
                        }

                        // The date moves before the deduction is computed; this is harmless
                        // because the computation below does not read it.
                        chargeStartDate = chargeStartDate.AddMonths(1);

                        #region Policy Administration Case P
                        // Here CharBaseVble holds the charge as a percentage, not a base amount.
                        // Example: unit "R" of 100 on premium 5000 gives 2.
                        if (InitCharUnit == "P")
                        {
                            DedAmount = (InitChar / 100) * premium;
                            CharBaseVble = InitChar;
                        }
                        #endregion

                        #region Policy Administration Case R
                        else if (InitCharUnit == "R")
                        {
                            DedAmount = InitChar;
                            CharBaseVble = (DedAmount / premium) * 100;
                        }
                        #endregion

                        // Totals restart each policy year. Example: a flat 100 a month on premium
                        // 5000 makes the third row show Deduction 300 and InvestedAmt 14700.
                        DedAmtDistri = DedAmtDistri + DedAmount;
                        InvestedAmtDistri = InvestedAmtDistri + (premium - DedAmount);
                        ChargeDistri = ChargeDistri + CharBaseVble;

                        DataRow dr = policyAdminDS.NewRow();
                        dr["ProdID"] = prodID;
                        dr["PoliYear"] = i;
                        dr["Premium"] = premium;
                        dr["Charge"] = ChargeDistri;
                        dr["Unit"] = InitCharUnit;
                        dr["Deduction"] = DedAmtDistri;
                        dr["InvestedAmt"] = InvestedAmtDistri;

                        policyAdminDS.Rows.Add(dr);
                    }
                }
            }

            return policyAdminDS;

        }

        /// <summary>
        /// Gets Allocation charges
        /// </summary>
        /// <param name="prodID"></param>
        /// <param name="commDate"></param>
        /// <param name="term"></param>
        /// <param name="ppt"></param>
        /// <param name="sumAssu"></param>
        /// <param name="premium"></param>
        /// <param name="payMode"></param>
        private DataTable GetPremAlloCharges(int prodID, DateTime commDate, int term, int ppt, double sumAssu,
            double premium, String payMode, DateTime calcDate)
        {
            DataTable tblPremAlloCharges = null;
            DataTable prodCharges = null;
            String strFilter = String.Empty;
            DateTime strDateStart = commDate;

            DataTable tblPremAlloCharges1 = null;
            string mode = "";


            try
            {
                CreateDALInstance();
                prodCharges = iULIPCalculatorDAL.GetPremAllocCharges(prodID);

                tblPremAlloCharges1 = new DataTable("PremAlloCharges");
                tblPremAlloCharges1.Columns.Add("ProdID", typeof(Int32));
                tblPremAlloCharges1.Columns.Add("CalcDate", typeof(DateTime));
                tblPremAlloCharges1.Columns.Add("PoliYear", typeof(Int16));
                tblPremAlloCharges1.Columns.Add("Mode", typeof(String));
                tblPremAlloCharges1.Columns.Add("AlloChar", typeof(Double));
                tblPremAlloCharges1.Columns.Add("Unit", typeof(String));

                // Single pay selects "S" rules; every other pay mode selects "R" rules.
                if (payMode == "S")
                    mode = "S";
                else
                    mode = "R";


                // From here the annual premium, not the instalment, is matched against
                // PremFrom/PremTo. An unknown pay mode gives 0.
                premium = GetAnnualPremium(payMode, premium);


                if (prodCharges.Rows.Count > 0)
                {
                    // Each policy year gets at most one row, taken from the rule in force on that
                    // anniversary. Years with no matching rule are skipped.
                    for (int PoliYear = 1; PoliYear <= ppt; PoliYear++)
                    {

                        tblPremAlloCharges = prodCharges.Copy();

                        strFilter = " CharStarDate <= '" +
                            strDateStart.ToString("dd/MMM/yyyy") +
                            "' and CharEndDate >= '" + strDateStart.ToString("dd/MMM/yyyy") + "' ";

                        strFilter = strFilter + " And " + term + " >=TermFrom  and " + term + "<=TermTo ";
                        strFilter = strFilter + " And " + ppt + " >=PPTFrom  and " + ppt + "<=PPTTo ";
                        strFilter = strFilter + " And " + premium + " >=PremFrom  and " + premium + "<= PremTo ";
                        strFilter = strFilter + " And " + PoliYear + " >=PoliYearFrom  and " + PoliYear + "<=PoliYearTo ";
                        strFilter= strFilter + " And PaymMode Like '%" + payMode + "%'";
                        strFilter = strFilter + " And Mode ='" + mode + "'";


                        DataRow[] tmpRow = tblPremAlloCharges.Select(strFilter);

                        if (tmpRow.Length > 0)
                        {
                            DataRow row = tblPremAlloCharges1.NewRow();
                            row["ProdID"] = prodID;
                            row["CalcDate"] = calcDate;
                            row["PoliYear"] = PoliYear;
                            row["Mode"] = mode;
                            // When several rules match, only the first row returned by Select is
                            // used.
                            row["AlloChar"] = Convert.ToDouble(tmpRow[0]["AlloChar"]);
                            row["Unit"] = Convert.ToString(tmpRow[0]["Unit"]);
                            tblPremAlloCharges1.Rows.Add(row);

                        }
                        strDateStart = strDateStart.AddYears(1);
                    }
                }
            }
            catch
            {
            }

            // Any exception in the try block is swallowed. The result may then be partly filled,
            // or null if the failure came before the table was created.
            return tblPremAlloCharges1;
        }

            #region Premium Allocation Charge

        /// <summary>
        /// Returns one row for each premium instalment over ppt years, with the charge matched on
        /// annual premium and the deduction taken from the instalment. The rows are keyed by
        /// instalment date so the illustration can find each due date.
        /// </summary>
        public DataTable GetPremAllocDeduction(int prodID, DateTime commDate, int term, int ppt, double sumAssu, double premium,
           String payMode, DateTime calcDate)
        {
            try
            {
                double allocChar = 0;
                string unit = "";
                double deductionAmt = 0;
                double annualPremium = 0;
                string mode = "";
                string strFilter = null;

                DataTable prodCharges = null;
                DataTable premAllocCharges = new DataTable();
                DateTime strDateStart = commDate;
                DateTime strDatePayment = commDate;
                DateTime endDateCalcDate = commDate;
                int monthCunt = 0;
                int pmonthCunt = 0;

                premAllocCharges.Columns.Add("ProdID", typeof(Int32));
                premAllocCharges.Columns.Add("CalcDate", typeof(DateTime));
                premAllocCharges.Columns.Add("PoliYear", typeof(Int16));
                premAllocCharges.Columns.Add("Premium", typeof(double));
                premAllocCharges.Columns.Add("Charge", typeof(Double));
                premAllocCharges.Columns.Add("Unit", typeof(String));
                premAllocCharges.Columns.Add("Deduction", typeof(double));
                premAllocCharges.Columns.Add("InvestedAmt", typeof(double));



                strDateStart = Convert.ToDateTime(commDate.Day + "/" + commDate.Month.ToString() + "/" + commDate.Year);
                strDatePayment = strDateStart;
                endDateCalcDate = strDateStart;





                CreateDALInstance();
                prodCharges = iULIPCalculatorDAL.GetPremAllocCharges(prodID);

                    // The mode filter is fixed to "R" here for every pay mode, including single
                    // pay.
                    mode = "R";


                // Example: monthly premium 5000 gives annual 60000 for the band test; a 5% "P"
                // charge then deducts 250 from each instalment.
                annualPremium = GetAnnualPremium(payMode, premium);
                // Instalments per year and months between them. An unknown pay mode gives 0
                // instalments, and the table stays empty.
                pmonthCunt = GetMonthDiviFact(payMode);
                monthCunt = GetMonthMultFact(payMode);

               
                for (int PoliYear = 1; PoliYear <= ppt; PoliYear++)
                {

                    DataTable premAllocCharges_New = prodCharges.Copy();
                    if (premAllocCharges_New.Rows.Count > 0)
                    {

                        for (int count = 1; count <= pmonthCunt; count++)
                        {
                            // A rule is looked up only while the instalment date has reached the
                            // current year's anniversary. For single pay the date never moves, so
                            // from year 2 on the lookup is skipped and year 1's charge is repeated
                            // on rows all dated at commencement.
                            if (strDateStart >= endDateCalcDate)
                            {
                                strFilter = " CharStarDate <= '" +
                                   strDateStart.ToString("dd/MMM/yyyy") +
               "' and CharEndDate >= '" + strDateStart.ToString("dd/MMM/yyyy") + "' ";

                                strFilter = strFilter + " And " + term + " >=TermFrom  and " + term + "<=TermTo ";
                                strFilter = strFilter + " And " + ppt + " >=PPTFrom  and " + ppt + "<=PPTTo ";
                                strFilter = strFilter + " And " + annualPremium + " >=PremFrom  and " + annualPremium + "<= PremTo ";
                                strFilter = strFilter + " And " + PoliYear + " >=PoliYearFrom  and " + PoliYear + "<=PoliYearTo ";
                                strFilter = strFilter + " And PaymMode Like '%" + payMode + "%'";
                                strFilter = strFilter + " And Mode ='" + mode + "'";

                                DataRow[] tmpRow = premAllocCharges_New.Select(strFilter);

                                if (tmpRow.Length > 0)
                                {
                                    allocChar = Convert.ToDouble(tmpRow[0]["AlloChar"].ToString());
                                    unit = Convert.ToString(tmpRow[0]["Unit"].ToString());
                                }
                                else
                                {
                                    // No matching rule means a zero percentage charge, so the
                                    // whole instalment is invested.
                                    allocChar = 0;
                                    unit = "P";
                                }
                            }
                            // A unit other than "P" or "R" leaves deductionAmt as it was for the
                            // previous instalment.
                            if (unit == "P")
                            {
                                deductionAmt = allocChar / 100 * premium;
                            }
                            else if (unit == "R")
                            {
                                deductionAmt = allocChar;
                            }

                            DataRow row = premAllocCharges.NewRow();
                            row["ProdID"] = prodID;
                            row["PoliYear"] = PoliYear;
                            row["CalcDate"] = strDateStart;
                            row["Premium"] = premium;
                            row["Charge"] = allocChar;
                            row["Unit"] = unit;
                            row["Deduction"] = deductionAmt;

                            row["InvestedAmt"] = (premium - deductionAmt);

                            premAllocCharges.Rows.Add(row);


                            // Moves to the next due date, then restores the commencement day when
                            // that day exists in the month, as in the admin charges.
                            strDateStart = strDateStart.AddMonths(monthCunt);

                            try
                            {
                                strDateStart = Convert.ToDateTime(commDate.Day + "/" + strDateStart.Month.ToString() + "/" + strDateStart.Year);
                            }
                            catch
                            {

                            }
                        }

                        // The anniversary advances only when the charge table has rows. With no
                        // rows, no instalments are produced at all.
                        endDateCalcDate = endDateCalcDate.AddYears(1);
                    }
                }

                return premAllocCharges;
            }
            catch (SystemException ex)
            {
                throw ex;
            }
        }


        #endregion
        #endregion
        #region Mortality Methods
        /// <summary>
        /// Returns one mortality rate row per policy year whose age has a rule, with the attained
        /// age at each anniversary, the rate unit and the sum-at-risk rule code. The charge window
        /// is always tested at calcDate, not at each anniversary.
        /// </summary>
        public DataTable GetMortalityCharges(int prodID, DateTime calcDate, String gender, DateTime dateOfBirth, string payMode, double sumAssured,int term,int ppt)
        {
            DataTable mortChargeDS = null;
            DataTable dt1 = null;
            DateTime dt = calcDate;
            string mortCharPara = "";
            int age = 0;
            int calAge = 0;
            string strFilter = "";
            CreateDALInstance();
            // The parameter flag decides whether the rate lookup age stays at the commencement age
            // or moves with each anniversary.
            dt1 = iULIPCalculatorDAL.GetMortalityCharges(prodID,payMode,term,ppt);
            mortCharPara = iULIPCalculatorDAL.GetMortalityChargePara(prodID);

            mortChargeDS = new DataTable();
            mortChargeDS.Columns.Add("ProdID", typeof(int));
            mortChargeDS.Columns.Add("PoliYear", typeof(Int16));
            mortChargeDS.Columns.Add("Age", typeof(Int16));
            mortChargeDS.Columns.Add("Charge", typeof(double));
            mortChargeDS.Columns.Add("Unit", typeof(string));
            mortChargeDS.Columns.Add("SumAtRisk", typeof(string));
            if (dt1.Rows.Count > 0)
            {
                for (int i = 1; i <= term; i++)
                {
                    // dt starts at calcDate and moves one year per loop, so the stored Age is the
                    // age at each anniversary.
                    age = Shared.DateLibrary.CalculateAge(false, dateOfBirth, dt);
                    if(mortCharPara =="S")
                    {
                        // Under "S" every year looks up the rate for the commencement age, even
                        // though the stored Age column keeps rising.
                        calAge = Shared.DateLibrary.CalculateAge(false, dateOfBirth, calcDate);
                    }
                    else
                    {
                        calAge = Shared.DateLibrary.CalculateAge(false, dateOfBirth, dt);
                    }

                    // The window and the age are the only filters, and the first matching row is
                    // used.
                    strFilter = " CharStarDate <= '" +
                        calcDate.ToString("dd/MMM/yyyy") +
                        "' and CharEndDate >= '" + calcDate.ToString("dd/MMM/yyyy") + "' ";
                    strFilter = strFilter + " And Age =" + calAge;

                    DataRow[] drs = dt1.Select(strFilter);
                    if (drs.Length > 0)
                    {
                        DataRow dr = mortChargeDS.NewRow();
                        dr["ProdID"] = prodID;
                        dr["PoliYear"] = i;
                        dr["Age"] = age;
                        // Stored as text; the illustration converts it with Convert.ToInt16 to
                        // pick how sum at risk is computed.
                        dr["SumAtRisk"] = drs[0]["SumAtRisk"].ToString();
                        dr["Unit"] = drs[0]["Unit"].ToString();
                        // Only "F" selects the female rate; any other gender value, empty
                        // included, gets the male rate.
                        if (gender == "F")
                        {
                            dr["Charge"] = drs[0]["FemaChar"];
                        }
                        else
                        {
                            dr["Charge"] = drs[0]["MaleChar"];
                        }

                        mortChargeDS.Rows.Add(dr);
                    }
                    // The anniversary advances every year, so a missing age gives no row for that
                    // year alone.
                    dt = dt.AddYears(1);
                }
            }
            return mortChargeDS;
        }
        #endregion
        #region BENIFIT HILIGHTS
        /// <summary>
        /// Projects the fund month by month for term × 12 months, applying the product's charge
        /// rules in row order to a running balance. It returns a DataSet holding the monthly
        /// illustration, the premium allocation table and the mortality table.
        /// </summary>
        public DataSet GetUlipBenefitIllustration(int prodID, DateTime birthDate, String gender, DateTime commdate, int term, int ppt,
            double sumAssu, double instPremium, String payMode, float stRate, double growthSenario, DataView dvFunds, int fundID)
        {
            DataSet benIllusDS = null;
            DataTable premAllocDS = null;
            DataTable PoliAdminDS = null;
            DataTable mortDS = null;
            DataTable fundchargeDS = null;
            DataTable ProdCashFlowDT = null;
            DataTable mescChargeDT = null;

            // startDate is the current month; pCommDate is the next premium due date. A premium is
            // credited only when the two are equal.
            DateTime startDate = commdate;
            DateTime pCommDate = commdate;
            DateTime endDateAllo;
            int monthMultFact = 0;

            double premAllocChar = 0;
            double premAllocDeduc = 0;
            double netAlloc = 0;
            double stPremAllocDeduc = 0;
            double PoliAdminDeduc = 0;
            double mortChar = 0;
            double mortDeduc = 0;
            // bal is the running fund value passed from rule to rule; ActBal is the previous
            // month's rounded closing value, read by sum-at-risk rules 3 and 11.
            double bal = 0;
            double ActBal = 0;
            double stAmt = 0;
            double sumAtRisk = 0;
            double fundChar = 0;
            double FMDeduc = 0;
            double netPremium = 0;
            // totPremium and totAllocDeduc accumulate over all months and feed sum-at-risk rule 5
            // and the guaranteed addition.
            double totPremium = 0;
            double totAllocDeduc = 0;

            int age = 0;
            int mortSumRule = 0;
            DataRow[] cashflowFltrRow = null;
            DateTime gaDate;

            // Most amounts are rounded to this many decimal places at each step.
            byte roundDec = 6;

            DataTable builchart = new DataTable("UlipIllustration");

            #region Adding columns to Datatable

            builchart.Columns.Add("ProdID", typeof(int));

            builchart.Columns.Add("ProdName", typeof(string));

            builchart.Columns.Add("CalcDate", typeof(DateTime));

            builchart.Columns.Add("PoliYear", typeof(Int16));

            builchart.Columns.Add("Age", typeof(Int16));

            builchart.Columns.Add("Premium", typeof(double));

            builchart.Columns.Add("NetAllocation", typeof(double));

            builchart.Columns.Add("PremAlloCharges", typeof(double));

            builchart.Columns.Add("PremAlloDeduction", typeof(double));

            builchart.Columns.Add("STOnPremAllo", typeof(double));



            builchart.Columns.Add("PoliAdminCharges", typeof(double));

            builchart.Columns.Add("PoliAdminDeduction", typeof(double));

            builchart.Columns.Add("STOnPolAdm", typeof(double));



            builchart.Columns.Add("SumAtRisk", typeof(double));

            builchart.Columns.Add("MortCharges", typeof(double));

            builchart.Columns.Add("Mortdeduction", typeof(double));

            builchart.Columns.Add("STOnMort", typeof(double));



            builchart.Columns.Add("FundAvaiOnInve", typeof(double));

            builchart.Columns.Add("TotalGrowth", typeof(double));

            builchart.Columns.Add("Balance", typeof(double));

            builchart.Columns.Add("FMCharges", typeof(double));

            builchart.Columns.Add("FMDeduction", typeof(double));

            builchart.Columns.Add("STOnFMC", typeof(double));



            builchart.Columns.Add("MescChar", typeof(double));

            builchart.Columns.Add("MescDeduction", typeof(double));

            builchart.Columns.Add("STOnMesc", typeof(double));



            builchart.Columns.Add("GuarAddition", typeof(double));

            builchart.Columns.Add("FundValue", typeof(double));
            #endregion

            startDate = Convert.ToDateTime(commdate.Day + "/" + commdate.Month.ToString() + "/" + commdate.Year);
            pCommDate = startDate;

            #region Getting all cHARge Information
            CreateDALInstance();
            // All charge tables are built up front and looked up by date or age inside the loop.
            // The admin charges get an empty mode, which resolves to "R".
            premAllocDS = GetPremAllocDeduction(prodID, commdate, term, ppt, sumAssu, instPremium, payMode, commdate);

            PoliAdminDS = GetPolicyAdminCharges(prodID, commdate, term, ppt, "", payMode, instPremium, sumAssu);
            mortDS = GetMortalityCharges(prodID, commdate, gender, birthDate, payMode, sumAssu, term, ppt);

            // The cash flows supply the guaranteed addition rows matched by date in rule "C".
            ProdCashFlowDT = GetProdCashFlow(prodID, commdate,birthDate, term, ppt ,sumAssu, instPremium, payMode);
            // Premiums are credited only on due dates before ppt years after commencement.
            endDateAllo = commdate.AddYears(ppt);
            mescChargeDT = iULIPCalculatorDAL.GetMesceCharges(prodID, commdate);

            // Months between premiums, 0 for single pay, used to advance pCommDate.
            monthMultFact = GetMonthMultFact(payMode);
            #endregion

            #region Getting FUND MANAGEMENT CHARGES 
            // A fund mix view gives a blended annual rate; otherwise the single fund's first row
            // is used, and 0 when there is none.
            if (dvFunds != null)
            {
                fundChar = iULIPCalculatorDAL.GetFundManageCharges(prodID, dvFunds, instPremium, commdate);

                // Converts the annual percentage to a monthly fraction. Example: 1.35 becomes
                // 0.001125.
                fundChar = fundChar / 100 / 12;
            }
            else
            {
                fundchargeDS = iULIPCalculatorDAL.GetFundManageCharges(prodID, fundID, commdate);
                if (fundchargeDS.Rows.Count > 0)
                {
                    fundChar = Convert.ToDouble(fundchargeDS.Rows[0]["Charges"]);
                }
                else
                {
                    fundChar = 0;
                }
                fundChar = fundChar / 100 / 12;
            }
            #endregion
            #region FUND GROWTH RATE

            // Monthly rate equivalent to the annual scenario. Example: 8 gives 1.08^(1/12) − 1 ≈
            // 0.006434.
            double fundGrowth = Math.Pow(((growthSenario / 100) + 1), (1.0 / 12)) - 1;

            #endregion

            #region Calculation Part


            #region Getting Calculation Rule

            CreateDALInstance();
            // The rows' order sets the order of the monthly steps. A CharID missing from the rules
            // skips that step, and an unknown CharID is ignored.
            DataTable dtCalRule = iULIPCalculatorDAL.GetUlipCalcRule(prodID);

            #endregion

            #region Projection
            // Each pass of the inner loop produces exactly one illustration row.
            for (int term1 = 1; term1 <= term; term1++)
            {
                for (int mont = 1; mont <= 12; mont++)
                {
                    age = Shared.DateLibrary.CalculateAge(true, birthDate, startDate);
                    DataRow dr = builchart.NewRow();
                    dr["ProdID"] = prodID;
                    dr["CalcDate"] = startDate;
                    dr["PoliYear"] = term1;
                    dr["Age"] = age;
                    // stAmt sums the month's service tax amounts but is not written to any column.
                    stAmt = 0;
                    for (int aIndex = 0; aIndex < dtCalRule.Rows.Count; aIndex++)
                    {
                        #region Calculation Rule
                        string strTmpValue =Convert.ToString(  dtCalRule.Rows[aIndex]["CharID"]);
                        switch (strTmpValue)
                        {
                            case "A": // Premium Alloc Charges

                                #region Premium Allocation Charges
                                // For single pay pCommDate never moves, so a premium is credited
                                // only in the first month.
                                if (startDate == pCommDate && startDate < endDateAllo)
                                {
                                    // Matches the allocation row for the month's date; when
                                    // several rows share it, the first is used.
                                    DataRow[] premAllocRows = premAllocDS.Select("CalcDate ='" + startDate + "'");


                                    if (premAllocRows.Length > 0)
                                    {
                                        premAllocChar = Convert.ToDouble(premAllocRows[0]["Charge"].ToString());

                                        if (premAllocRows[0]["Unit"].ToString() == "P")
                                        {
                                            // "P" is a percentage of the instalment premium.
                                            // Example: 5% of 5000 is 250.
                                            premAllocDeduc = instPremium * premAllocChar / 100;

                                        }
                                        else if (premAllocRows[0]["Unit"].ToString() == "R")
                                        {
                                            // "R" is a flat deduction, re-expressed as a
                                            // percentage for the Charge column. Example: 250 on
                                            // 5000 becomes 5.
                                            premAllocDeduc = premAllocChar;
                                            premAllocChar = premAllocChar / instPremium * 100;

                                        }
                                        totPremium = totPremium + instPremium;
                                        totAllocDeduc = totAllocDeduc + premAllocDeduc;
                                        dr["PremAlloCharges"] = premAllocChar;
                                        dr["PremAlloDeduction"] = premAllocDeduc;
                                    }
                                    else
                                    {
                                        premAllocDeduc = 0;
                                        premAllocChar = 0;
                                        dr["PremAlloCharges"] = 0;
                                        dr["PremAlloDeduction"] = 0;

                                    }
                                    // The premium net of allocation is added to the balance
                                    // carried from the previous month.
                                    netPremium = instPremium - premAllocDeduc;
                                    netAlloc = bal + netPremium;
                                    stPremAllocDeduc = premAllocDeduc;
                                    dr["Premium"] = instPremium;

                                    // After crediting a premium the due date moves on. Because of
                                    // the equality test above, a skipped due date would stop all
                                    // later premiums.
                                    if (payMode != "S")
                                    {
                                        pCommDate = pCommDate.AddMonths(monthMultFact);
                                    }
                                    try
                                    {
                                        pCommDate = Convert.ToDateTime(commdate.Day + "/" + pCommDate.Month.ToString() + "/" + pCommDate.Year);
                                    }
                                    catch
                                    { }
                                }
                                else
                                {
                                    // Non-premium months carry the balance unchanged into the
                                    // remaining rules.
                                    netAlloc = bal;
                                    stPremAllocDeduc = 0;
                                    dr["PremAlloDeduction"] = 0;
                                    dr["Premium"] = 0;
                                    netPremium = 0;
                                }
                                dr["NetAllocation"] = netAlloc;

                                // Service tax is added only when the "A" rule row has AddServTax
                                // set. stRate is a percent, so 250 at 18 gives 45.
                                DataRow[] drAlloc = dtCalRule.Select(" CharID = 'A' and AddServTax=True");

                                if (drAlloc.Length > 0)
                                {
                                    dr["STOnPremAllo"] = stPremAllocDeduc * stRate / 100;
                                }
                                else
                                {
                                    dr["STOnPremAllo"] = 0;
                                }
                                stAmt = stAmt + (Math.Round(Convert.ToDouble(dr["STOnPremAllo"]), roundDec));
                                bal = netAlloc  - (Math.Round(Convert.ToDouble(dr["STOnPremAllo"]), roundDec));
                                #endregion
                                break;

                            case "D": // Policy ADmin Charges

                                    #region Policy Fee
                                    // Takes the deduction from the admin row with this month's
                                    // date. Months without a row deduct nothing.
                                    DataRow[] PoliAdminRows = PoliAdminDS.Select("CalcDate ='" + startDate + "'");


                                    if (PoliAdminRows.Length > 0)
                                    {
                                        PoliAdminDeduc = Math.Round(Convert.ToDouble(PoliAdminRows[0]["Deduction"].ToString()), roundDec);
                                        dr["PoliAdminCharges"]= Convert.ToDouble(PoliAdminRows[0]["Charge"].ToString());
                                        dr["PoliAdminDeduction"] = PoliAdminDeduc;

                                    }
                                    else
                                    {
                                        PoliAdminDeduc = 0;
                                        dr["PoliAdminCharges"] =0;
                                        dr["PoliAdminDeduction"] = 0;
                                    }

                                    #region For Additional Administration charge
                                    // Adds a fixed fraction of sum assured each month, only for
                                    // product 892 and only in the first three policy years.
                                    if (term1 <= 3 && prodID == 892)
                                    {
                                        PoliAdminDeduc += (0.000416667 * sumAssu);
                                        dr["PoliAdminDeduction"] = PoliAdminDeduc;
                                    }

                                    #endregion

                                    DataRow[] drPfee = dtCalRule.Select(" CharID = 'D' and AddServTax=True");

                                    if (drPfee.Length > 0)
                                    {
                                        dr["STOnPolAdm"] = PoliAdminDeduc * stRate / 100;
                                    }
                                    else
                                    {
                                        dr["STOnPolAdm"] = 0;
                                    }
                                    stAmt = stAmt + Math.Round(Convert.ToDouble(dr["STOnPolAdm"]), roundDec);
                                    // The tax subtracted here is rounded to 2 places, while stAmt
                                    // adds it at roundDec places.
                                    bal = bal - PoliAdminDeduc - (Math.Round(Convert.ToDouble(dr["STOnPolAdm"]), 2));



                                    #endregion
                                break;
                            case "R": // Mortality Charges

                                    #region Mortality Charges
                                    // Matches mortality rows on the Age column using the attained
                                    // age computed for this month.
                                    DataRow[] mortRows = mortDS.Select("Age = " + age);


                                    if (mortRows.Length > 0)
                                    {
                                        mortChar = Math.Round(Convert.ToDouble(mortRows[0]["Charge"].ToString()), roundDec);
                                        // The rule code chosen here decides which balance figures
                                        // are subtracted from sum assured below.
                                        mortSumRule = Convert.ToInt16(mortRows[0]["SumAtRisk"].ToString());
                                        dr["MortCharges"] = mortChar;

                                        // Rule 3 subtracts last month's closing value less this
                                        // month's admin deduction; rule 11 subtracts the closing
                                        // value and the net premium; rule 5 adds 20 instalments
                                        // and subtracts premiums paid so far; rule 2 uses sum
                                        // assured alone. Any other code keeps the previous month's
                                        // sum at risk.
                                        if (mortSumRule == 3)
                                        {
                                            sumAtRisk = sumAssu - (ActBal - PoliAdminDeduc);
                                        }
                                        else if (mortSumRule == 11)
                                        {
                                            sumAtRisk = sumAssu - ActBal - netPremium;
                                        }
                                        else if (mortSumRule == 10)
                                        {
                                            sumAtRisk = sumAssu - bal;
                                        }
                                        else if (mortSumRule == 1 || mortSumRule == 10)
                                        {
                                            sumAtRisk = sumAssu - (netAlloc + PoliAdminDeduc - netPremium);
                                        }
                                        else if (mortSumRule == 5)
                                        {
                                            sumAtRisk = sumAssu + (instPremium * 20) - totPremium;
                                        }
                                        else if (mortSumRule == 2)
                                        {
                                            sumAtRisk = sumAssu ;

                                        }
                                        // A non-positive sum at risk charges nothing. Otherwise
                                        // "T" is per thousand per year, e.g. 500000 at 1.2 gives
                                        // 50 a month, and any other unit is a percentage.
                                        if (sumAtRisk <= 0)
                                        {

                                            mortDeduc = 0;

                                        }
                                        else
                                        {
                                            if (mortRows[0]["Unit"].ToString() == "T")
                                            {
                                                mortDeduc = Math.Round(sumAtRisk * ((mortChar * 0.001) / 12), roundDec);

                                            }
                                            else
                                            {
                                                mortDeduc = Math.Round(sumAtRisk * ((mortChar * 0.01) / 12), roundDec);

                                            }
                                        }

                                        dr["Mortdeduction"] = mortDeduc;

                                    }
                                    else
                                    {
                                        // With no rate for the age, nothing is charged and the
                                        // full sum assured is reported.
                                        mortChar = 0;
                                        mortDeduc = 0;
                                        dr["Mortdeduction"] = 0;
                                        sumAtRisk = sumAssu;
                                    }
                                    dr["SumAtRisk"] = sumAtRisk;
                                    DataRow[] drMort = dtCalRule.Select(" CharID = 'R' and AddServTax=True");

                                    if (drMort.Length > 0)
                                    {
                                        dr["STOnMort"] = mortDeduc * stRate / 100;
                                    }
                                    else
                                    {
                                        dr["STOnMort"] = 0;
                                    }
                                    stAmt = stAmt + Math.Round(Convert.ToDouble(dr["STOnMort"]), roundDec);
                                    bal = bal - mortDeduc - (Math.Round(Convert.ToDouble(dr["STOnMort"]), roundDec));


                                    #endregion
                                break;

                            case "F": // Fund Management
                                    #region Fund Management charges
                                    if (fundChar == 0)
                                    {
                                        FMDeduc = 0;
                                    }
                                    else
                                    {
                                        // The charge is taken on the balance left after the rules
                                        // that ran before it. Example: 100000 at 0.001125 gives
                                        // 112.5.
                                        FMDeduc = Math.Round(bal * fundChar, roundDec);
                                    }
                                    dr["FMCharges"] = fundChar;
                                    dr["FMDeduction"] = FMDeduc;

                                    DataRow[] drFMC = dtCalRule.Select(" CharID = 'F' and AddServTax=True");

                                    if (drFMC.Length > 0)
                                    {
                                        dr["STOnFMC"] = FMDeduc * stRate / 100;
                                    }
                                    else
                                    {
                                        dr["STOnFMC"] = 0;
                                    }
                                    stAmt = stAmt + Math.Round(Convert.ToDouble(dr["STOnFMC"]), roundDec);
                                    bal = bal - FMDeduc - (Math.Round(Convert.ToDouble(dr["STOnFMC"]), roundDec));
                                    #endregion
                                break;

                            case "C": // Guarantee Additions

                                    #region GUARANTEE ADDITION CALCULATION

                                    try
                                    {
                                        // Looks for additions due in the next month on the
                                        // commencement day. If that day does not exist in the
                                        // month, it falls back to one month after startDate.
                                        gaDate = Convert.ToDateTime(commdate.Day + "/" + startDate.Month.ToString() + "/" + startDate.Year).AddMonths(1);
                                    }
                                    catch
                                    {
                                        gaDate = startDate.AddMonths(1);
                                    }

                                    // Compares against the dd/MMM/yyyy text form; GetProdCashFlow
                                    // strips the time from these dates so that the equality can
                                    // hold.
                                    cashflowFltrRow = ProdCashFlowDT.Select("CashFlowDate ='" + gaDate.ToString("dd/MMM/yyyy") + "'");

                                    for (int pr = 0; pr < cashflowFltrRow.Length; pr++)
                                    {
                                        dr["GuarAddition"] = GetGaurAddition(prodID, instPremium, sumAssu, term, ppt, payMode, bal, cashflowFltrRow[pr], totAllocDeduc);

                                        // Each addition is converted to a whole number before
                                        // being added. With several rows, all are added but the
                                        // column keeps only the last.
                                        bal += Convert.ToInt32(dr["GuarAddition"]);

                                    }

                                    #endregion
                                break;

                            case "G":  // Growth

                                    #region Final Fund Value Calc
                                    // Growth applies to the balance after the rules that ran
                                    // before this one, so rule order changes the result. Example:
                                    // 100000 at 0.006434 adds 643.4.
                                    double closBal = bal;
                                    dr["FundAvaiOnInve"] = closBal;
                                    bal = (closBal + (Math.Round(closBal * fundGrowth, roundDec)));


                                    dr["TotalGrowth"] = Math.Round(closBal * fundGrowth, roundDec);


                                    dr["Balance"] = bal;
                                    #endregion
                                break;
                            case "M": //Mesce Charges

                                #region Mesce Charges
                                // Runs only when the product has a miscellaneous charge row.
                                if (mescChargeDT.Rows.Count > 0)
                                {

                                    double removtiease = 0;
                                    double mescCharges = 0;

                                    // Product 864 uses a fixed 0.25 annual percentage, /1200 for
                                    // monthly, and also deducts service tax on it.
                                    if (prodID == 864)
                                    {
                                        dr["MescChar"] = 0.25;
                                        removtiease = bal * (0.25) / 1200;
                                       
                                        dr["MescDeduction"] =removtiease;
                                        dr["STOnMesc"] = removtiease * stRate / 100;
                                        stAmt = stAmt + removtiease * stRate / 100;
                                        bal = bal  - Convert.ToDouble(dr["MescDeduction"]);
                                        bal = bal - (removtiease * stRate / 100);
                                    }
                                    else if(prodID==1106)
                                    {
                                        // Product 1106 reads dvFunds[0], so it needs a fund view.
                                        // A first-fund allocation below 100 charges only 80% of
                                        // the balance.
                                        if (Convert.ToByte(dvFunds[0]["Allocation"]) < 100)
                                        {
                                            mescCharges = Math.Round(Convert.ToDouble(mescChargeDT.Rows[0]["Charge"]), roundDec);

                                            removtiease = bal * 80 * 0.01 * (mescCharges * 0.01 / 12);
                                            bal = bal - removtiease;
                                        }
                                        else
                                        {
                                            mescCharges = Math.Round(Convert.ToDouble(mescChargeDT.Rows[0]["Charge"]), roundDec);
                                            removtiease = bal * (mescCharges * 0.01 / 12);
                                            bal = bal - removtiease;


                                        }
                                        dr["MescChar"] = mescCharges;
                                        dr["MescDeduction"] = removtiease;
                                    }
                                    else
                                    {
                                        // Other products apply the first row's annual percentage
                                        // monthly to the whole balance, with no service tax.
                                        mescCharges = Math.Round(Convert.ToDouble(mescChargeDT.Rows[0]["Charge"]), roundDec);
                                        removtiease = bal * (mescCharges * 0.01 / 12);
                                        bal = bal - removtiease;

                                        dr["MescChar"] = mescCharges;
                                        dr["MescDeduction"] = removtiease;
                                    }

                                }
                                #endregion

                                break;

                            default:
                                break;
                        }
                        #endregion
                    }

                    bal = Math.Round(bal, roundDec);

                    #region FUnd Value QCal
                    // Saved as the closing value that next month's sum-at-risk rules read.
                    ActBal = Math.Round(bal, roundDec);

                    dr["FundValue"] = bal;
                    #endregion

                    builchart.Rows.Add(dr);




                    // Moves to the next month and restores the commencement day when it exists, so
                    // month dates line up with the charge table keys.
                    startDate = startDate.AddMonths(1);

                    try
                    {
                        startDate = Convert.ToDateTime(commdate.Day + "/" + startDate.Month.ToString() + "/" + startDate.Year);
                    }
                    catch
                    { }


                }

            }
            #endregion
            #endregion

            #region Assigning values to Datatable
            // The administration table is used only for lookups and is not part of the returned
            // set.
            benIllusDS = new DataSet();

            benIllusDS.Tables.Add(builchart);
            benIllusDS.Tables.Add(premAllocDS);
            benIllusDS.Tables.Add(mortDS);
            #endregion
            return benIllusDS;
        }
        #endregion
        #region Fund Performance
        /// <summary>
        /// Passes the DAL result through; a failure is rethrown to the caller.
        /// </summary>
        public object GetFundPerformance(int fundID, int month)
        {
            object value = null;
            try
            {
                CreateDALInstance();
                value = iULIPCalculatorDAL.GetFundPerformance(fundID, month);
            }
            catch (SystemException ex)
            {
                throw ex;
            }
            return value;
        }
        #endregion
        #endregion


        #region Auxillary Private Methods
        /// <summary>
        /// Gets the number of premium payments per year
        /// </summary>
        /// <param name="payMode"></param>
        /// <returns></returns>
        private int GetMonthDiviFact(string payMode)
        {
            // Instalments per year. Single pay counts as one, and an unknown pay mode gives 0.
            int monthDivideFact = 0;

            if (payMode == "Y")
            {
                monthDivideFact = 1;
            }
            else if (payMode == "H")
            {
                monthDivideFact = 2;
            }
            else if (payMode == "Q")
            {
                monthDivideFact = 4;
            }
            else if (payMode == "M")
            {
                monthDivideFact = 12;
            }
            else if (payMode == "S")
            {
                monthDivideFact = 1;
            }

            return monthDivideFact;
        }
        /// <summary>
        /// Gets the number of months between premium payments
        /// </summary>
        /// <param name="payMode"></param>
        /// <returns></returns>
        private int GetMonthMultFact(string payMode)
        {
            // Months between instalments. Single pay gives 0, so due dates never advance, and an
            // unknown pay mode also gives 0.
            int monthMultFact = 0;

            if (payMode == "Y")
            {
                monthMultFact = 12;
            }
            else if (payMode == "H")
            {
                monthMultFact = 6;
            }
            else if (payMode == "Q")
            {
                monthMultFact = 3;
            }
            else if (payMode == "M")
            {
                monthMultFact = 1;
            }
            else if (payMode == "S")
            {
                monthMultFact = 0;
            }

            return monthMultFact;
        }

        /// <summary>
        /// Get Annual Premium based on Pay mode
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="instpremium"></param>
        /// <returns></returns>
        private double GetAnnualPremium(string mode, double instpremium)
        {

            // An unknown pay mode gives 0, which then fails any PremFrom band test that starts
            // above zero.
            double annualPremium = 0;
            switch (mode)
            {
                case "Y":
                    annualPremium = 1 * instpremium;
                    break;

                case "H":
                    annualPremium = 2 * instpremium;
                    break;

                case "Q":
                    annualPremium = 4 * instpremium;
                    break;

                case "M":
                    annualPremium = 12 * instpremium;
                    break;

                case "S":
                    annualPremium = instpremium;
                    break;



            }
            return annualPremium;

        }

        /// <summary>
        /// Gets the addition and survival benefit cash flows of the product
        /// </summary>
        public DataTable GetProdCashFlow(int prodID, DateTime commDate, DateTime birthDate, int term, int PPT, double sumAssu, double premium, string payMode)
        {
            DataTable Cashflow = null;

            DataTable Cashflow1 = null;
            // Shares this instance's data library, so cash flows are read through the same
            // connection settings.
            CalculatorBL calcArguementBL = new CalculatorBL(this.dataLibrary);
            int ParentProdID=0;
            CreateDALInstance();
            // Product 1108 chooses its cash-flow source by pay mode and by whether term equals
            // ppt; every other product asks the DAL.
            if (prodID == 1108 && payMode == "S")
            {
                ParentProdID = 1102;
            }
            else if (prodID == 1108 && payMode != "S" && term != PPT)
            {
                ParentProdID = 1081;
            }
            else if (prodID == 1108 && payMode != "S" && term == PPT)
            {
                ParentProdID = 1101;
            }
            else
            {
                ParentProdID = iULIPCalculatorDAL.GetProdCashFlowID(prodID);
            }


            // Term and ppt are narrowed to byte, so values above 255 throw an OverflowException.
            Cashflow = calcArguementBL.GetPolicyCashFlow(ParentProdID, commDate, birthDate, Convert.ToByte(term), Convert.ToByte(PPT), sumAssu, premium, payMode);

            // Clone copies only the columns, so the result starts empty and receives just the
            // filtered rows.
            Cashflow1 = Cashflow.Clone();
            DataRow[] GAFilterrws = Cashflow.Select("CashFlowDesc in('Guaranteed Addition','Guaranteed Additions','Survival Benefit','Loyalty Addition','GA','LA')");
            for (int i = 0; i < GAFilterrws.Length; i++)
            {
                // Strips the time from each date in the source rows before copying them. The
                // illustration then finds them by an exact dd/MMM/yyyy match.
                GAFilterrws[i]["CashFlowDate"] = System.Convert.ToDateTime(System.Convert.ToDateTime(GAFilterrws[i]["CashFlowDate"]).ToString("dd/MMM/yyyy"));
                Cashflow1.ImportRow(GAFilterrws[i]);
            }

            return Cashflow1;
        }


        /// <summary>
        /// The addition depends on the product. Product 864 pays a percentage of all allocation
        /// deductions set by premium slab; some products pay a fraction of the fund; any other
        /// product takes the cash-flow row's amount.
        /// </summary>
        private double GetGaurAddition(int ProdID, double instPrem, double sumAssu, int term, int ppt, string payMode, double fundvalue,
            DataRow cashFlowRow, double totalAlloDeduc)
        {
            double gaAmt = 0;
            switch (ProdID)
            {
                case 864:
                     int fm = 0;

                     // Example: premium 120000 gives fm 225, so deductions of 10000 pay 22500. A
                     // premium of 25000 or less, or one lying between slab edges such as 99999.5,
                     // leaves fm at 0.
                     if (instPrem >= 250000)
                     {
                         fm = 350;
                     }
                     else if (instPrem >= 100000 && instPrem <= 249999)
                     {
                         fm = 225;
                     }
                     else if (instPrem > 25000 && instPrem <= 99999)
                     {
                         fm = 175;
                     }
                     gaAmt = (totalAlloDeduc * fm) / 100;
                    break;

                case 862:
                case 863:
                    case 868:
                     case 880:
                    // These products add a fixed fraction of the current fund value each time an
                    // addition row falls due.
                    gaAmt = fundvalue * 0.0034999999999999996 ;
                    break;
                case 833:
                    gaAmt = fundvalue * 0.030000000;
                break;
                default:
                    // Uses the amount stated in the cash-flow row and ignores the fund value.
                    gaAmt = Convert.ToDouble(cashFlowRow["CashFlowAmou"]);
                    break;
            }
            return gaAmt;
        }
        #endregion
    }
    #endregion
}
