/*
 * Builds a one-row policy table from the command-line arguments and passes it to CalculatorBL to
 * get the premium schedule. It prints one line for each due row, then prints the premium-month
 * string for the commencement date and payment mode.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using Bralerio.AppServices.BusinessLogic.VMGold.MI;
using Bralerio.Shared.DataAccess;

namespace Bralerio.Example
{
    /// <summary>
    /// Prints the premium schedule and premium months of a policy:
    /// PremiumSchedule.exe "connection string" commencement(dd/MM/yyyy) premiumTerm mode(Y|H|Q|M|S) premium
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The en-IN culture makes Convert.ToDateTime and the schedule code read the
            // commencement date day first, as the usage line expects.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-IN");
            CalculatorBL calculator = new CalculatorBL(new DataLib(args[0]));

            DataTable policy = new DataTable();
            foreach (string column in new[] { "PoliKey", "CommDate", "PremTerm", "PaymMode", "BasiPrem", "ExtrPrem", "TotaRidePrem", "TaxaPrem", "TaxOnPrem", "InstPrem", "TaxBene" })
                policy.Columns.Add(column);
            // The premium argument fills BasiPrem, TaxaPrem and InstPrem, and the extra, rider and
            // tax amounts are 0, so the schedule rests on the one premium figure.
            DataRow row = policy.Rows.Add(1, args[1], args[2], args[3], args[4], 0, 0, args[4], 0, args[4], "N");

            foreach (DataRow due in calculator.GeneratePolicyPremiumSchedule(row).Rows)
                Console.WriteLine("{0,3}  {1:dd/MM/yyyy}  {2,10}  annual {3}", due["SrNo"], due["DueDate"], due["Installment Premium"], due["Annual Premium"]);
            Console.WriteLine("Premium months (Jan-Dec): [" + calculator.GetPremMonthString(Convert.ToDateTime(args[1]), args[3]) + "]");
        }
    }
}
