/*
 * Integration tests for CalculatorBL and CommissionCalculatorBL. Date and premium arithmetic is
 * checked against worked dates, and rate lookups are checked by inserting rule rows with Sql and
 * asserting which row wins. Dates are written as day/month/year strings.
 */
using System;
using System.Data;
using Bralerio.AppServices.BusinessLogic.VMGold.MI;
using Xunit;

namespace Bralerio.Tests
{
    public class CalculatorTests : DatabaseTest
    {
        private readonly CalculatorBL calculator;

        public CalculatorTests(DatabaseFixture fixture) : base(fixture)
        {
            calculator = new CalculatorBL(Db);
        }

        /// <summary>
        /// The columns have no type and so are strings: every value goes in as text, and
        /// CalculatorBL has to convert it. ExtrPrem 10 and TotaRidePrem 5 are fixed, and InstPrem
        /// is the basic premium plus 15.
        /// </summary>
        private static DataRow Policy(string commDate, int premTerm, string mode, double basicPremium)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "PoliKey", "CommDate", "PremTerm", "PaymMode", "BasiPrem", "ExtrPrem", "TotaRidePrem", "TaxaPrem", "TaxOnPrem", "InstPrem", "TaxBene" })
                table.Columns.Add(column);
            return table.Rows.Add(1, commDate, premTerm, mode, basicPremium, 10, 5, basicPremium, 0, basicPremium + 15, "Y");
        }

        [Fact]
        public void PremiumDates()
        {
            // Two months on from 31/01/2024 lands on 31/03/2024, since March has a 31st.
            Assert.Equal(D("31/03/2024"), calculator.FUPDateAdvance(D("31/01/2024"), D("31/01/2024"), D("31/01/2025"), "M", 2));
            // The expected result is one quarter before 15/04/2020.
            Assert.Equal(D("15/01/2020"), calculator.FUPDateDeduct(D("15/01/2020"), D("15/04/2020"), D("15/04/2020"), "Q"));
            Assert.Equal(D("15/01/2030"), calculator.GetPremEndDate(D("15/01/2020"), 10));
            // The last quarterly payment falls one quarter before the 15/01/2030 premium end date.
            Assert.Equal(D("15/10/2029"), calculator.GetLastPremPayDate(D("15/01/2020"), "Q", 10));
            Assert.Equal(D("15/01/2040"), calculator.GetMaturityDate(D("15/01/2020"), 20));
            // February 2024 has 29 days because 2024 is a leap year.
            Assert.Equal(29, calculator.GetEndOfMonth(2, 2024));
            Assert.True(calculator.IsDayExistInMonth(29, 2, 2024));
        }

        [Fact]
        public void PremiumDatesClipToTheMonthEnd()
        {
            Assert.Equal(D("29/02/2024"), calculator.FUPDateAdvance(D("31/01/2024"), D("31/01/2024"), D("31/01/2025"), "M", 1));
            // 2021 has no 29 February, so a year on from 29/02/2020 is 28/02/2021.
            Assert.Equal(D("28/02/2021"), calculator.GetPremEndDate(D("29/02/2020"), 1));
            // A quarter back from 15/02/2020 would be 15/11/2019, but 15/01/2020 is expected: the
            // result is not earlier than the first date passed.
            Assert.Equal(D("15/01/2020"), calculator.FUPDateDeduct(D("15/01/2020"), D("15/02/2020"), D("15/02/2020"), "Q"));
            Assert.Equal(28, calculator.GetEndOfMonth(2, 2023));
            Assert.Equal(30, calculator.GetEndOfMonth(4, 2023));
            Assert.Equal(0, calculator.GetEndOfMonth(13, 2023));
            Assert.False(calculator.IsDayExistInMonth(29, 2, 2023));
            Assert.False(calculator.IsDayExistInMonth(31, 4, 2023));
            Assert.False(calculator.IsDayExistInMonth(1, 13, 2023));
        }

        [Fact]
        public void SingleAndUnknownModes()
        {
            Assert.Equal(D("15/01/2020"), calculator.GetLastPremPayDate(D("15/01/2020"), "S", 10));
            Assert.Equal(D("15/01/2030"), calculator.GetLastPremPayDate(D("15/01/2020"), "X", 10));
            Assert.Equal(D("15/01/2020"), calculator.FUPDateAdvance(D("15/01/2020"), D("15/01/2020"), D("15/01/2030"), "X", 3));
            Assert.Equal(new string(' ', 12), calculator.GetPremMonthString(D("15/01/2020"), "S"));
            Assert.Equal(new string(' ', 12), calculator.GetPremMonthString(D("15/01/2020"), "X"));
        }

        [Fact]
        public void PremiumMonthString()
        {
            // One character per calendar month, January first. Quarterly from January marks
            // positions 0, 3, 6 and 9; half-yearly from June marks 5 (June) and 11 (December).
            Assert.Equal("*  *  *  *  ", calculator.GetPremMonthString(D("15/01/2020"), "Q"));
            Assert.Equal("     *     *", calculator.GetPremMonthString(D("15/06/2020"), "H"));
        }

        [Fact]
        public void PremiumSchedule()
        {
            // Monthly premiums for one year from 31/01/2024 give 12 due dates. They clip to 29/02
            // only where February lacks the day and go back to the 31st in March.
            DataTable schedule = calculator.GeneratePolicyPremiumSchedule(Policy("31/01/2024", 1, "M", 1000));

            Assert.Equal(12, schedule.Rows.Count);
            Assert.Equal(D("31/01/2024"), schedule.Rows[0]["DueDate"]);
            Assert.Equal(D("29/02/2024"), schedule.Rows[1]["DueDate"]);
            Assert.Equal(D("31/03/2024"), schedule.Rows[2]["DueDate"]);
            Assert.Equal(D("31/12/2024"), schedule.Rows[11]["DueDate"]);
            Assert.Equal(1015.0, schedule.Rows[0]["Commissionable Premium"]);
            // 1015 × 12 = 12180, the monthly commissionable premium over a year.
            Assert.Equal(12180.0, schedule.Rows[0]["Annual Premium"]);
        }

        [Fact]
        public void SinglePremiumScheduleHasOneRow()
        {
            DataTable schedule = calculator.GeneratePolicyPremiumSchedule(Policy("15/01/2020", 10, "S", 50000));

            Assert.Equal(1, schedule.Rows.Count);
            Assert.Equal(D("15/01/2020"), schedule.Rows[0]["DueDate"]);
            // A single premium has one due date and an annual premium of 0.
            Assert.Equal(0.0, schedule.Rows[0]["Annual Premium"]);
            // A premium term of 0 gives no rows, and lowercase "m" is not taken as monthly: one
            // row rather than 120.
            Assert.Equal(0, calculator.GeneratePolicyPremiumSchedule(Policy("15/01/2020", 0, "Y", 50000)).Rows.Count);
            Assert.Equal(1, calculator.GeneratePolicyPremiumSchedule(Policy("15/01/2020", 10, "m", 1000)).Rows.Count);
        }

        [Fact]
        public void AgeLastAndNearestBirthday()
        {
            // Born 10/01/1990, the member is 30 years 7 months old on 15/08/2020. With the flag
            // set, the age rounds up to 31 once more than six months have passed since 10/01/2020.
            // On 10/07/2020 exactly six months have passed, so the age stays 30; on 09/01/2020 the
            // birthday has not yet come, so it is 29.
            Assert.Equal(30, calculator.GetAge(1, false, D("15/08/2020"), D("10/01/1990")));
            Assert.Equal(31, calculator.GetAge(1, true, D("15/08/2020"), D("10/01/1990")));
            Assert.Equal(30, calculator.GetAge(1, true, D("10/07/2020"), D("10/01/1990")));
            Assert.Equal(29, calculator.GetAge(1, false, D("09/01/2020"), D("10/01/1990")));
        }

        /// <summary>
        /// Commenced 15/01/2020 for a member born 10/01/1990, so aged 30, with sum assured 100000,
        /// annual premium 12000 and PremTerm equal to Term.
        /// </summary>
        private DataRow CommissionPolicy(int poliYear, int term, string mode)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "ProdID", "InsuID", "CommDate", "MembBirtDate", "PoliYear", "Term", "PremTerm", "SumAssu", "AnnuPrem", "PaymMode" })
                table.Columns.Add(column);
            return table.Rows.Add(10, 1, D("15/01/2020"), D("10/01/1990"), poliYear, term, term, 100000, 12000, mode);
        }

        /// <summary>
        /// Every row gets PPT 0–0, sum 50000–0, annual premium 0–0 and age 18–60. The tests match a
        /// 20-year term against TermFrom/TermTo 0–0 and a 100000 sum against SumTo 0, so 0 bounds
        /// and an empty mode list act as no limit.
        /// </summary>
        private void CommissionRule(string wefDate, int poliYearFrom, int poliYearTo, int termFrom, int termTo, string modes, double rate, double topUpRate)
        {
            Sql("insert into CommissionRate (ProdID, InsuID, WEFDate, PoliYearFrom, PoliYearTo, TermFrom, TermTo, PPTFrom, PPTTo, SumFrom, SumTo, " +
                "AnnuPremFrom, AnnuPremTo, AgeFrom, AgeTo, PaymMode, CommRate, TopUpRate) values (10, 1, @p0, @p1, @p2, @p3, @p4, 0, 0, 50000, 0, 0, 0, 18, 60, @p5, @p6, @p7)",
                D(wefDate), poliYearFrom, poliYearTo, termFrom, termTo, modes, rate, topUpRate);
        }

        [Fact]
        public void CommissionRate()
        {
            CommissionRule("01/01/2010", 1, 1, 10, 25, "Y|M", 25, 2);

            // "N" reads the row's CommRate (25), and "T" reads its TopUpRate (2).
            Assert.Equal(25, calculator.GetCommissionRate(CommissionPolicy(1, 20, "M"), "N"));
            Assert.Equal(2, calculator.GetCommissionRate(CommissionPolicy(1, 20, "M"), "T"));
        }

        [Fact]
        public void CommissionRuleFilters()
        {
            CommissionRule("01/01/2010", 1, 1, 0, 0, "", 20, 1);
            CommissionRule("01/01/2015", 1, 1, 0, 0, "", 25, 1);
            CommissionRule("01/01/2021", 1, 1, 0, 0, "", 40, 1);
            CommissionRule("01/01/2019", 1, 1, 10, 15, "", 30, 1);
            CommissionRule("01/01/2019", 1, 1, 0, 0, "Y|H", 35, 1);
            CommissionRule("01/01/2019", 2, 5, 0, 0, "", 15, 3);

            // Only the 2010 and 2015 rows fit year 1, term 20, mode M: the 2019 rows are ruled out
            // by term, mode or policy year, and the 2021 row starts after the 15/01/2020
            // commencement. The later of the two, 25, wins.
            Assert.Equal(25, calculator.GetCommissionRate(CommissionPolicy(1, 20, "M"), "N"));
            // A 12-year term fits the 2019 term 10–15 row, the newest match, so 30 beats 25.
            Assert.Equal(30, calculator.GetCommissionRate(CommissionPolicy(1, 12, "M"), "N"));
            Assert.Equal(35, calculator.GetCommissionRate(CommissionPolicy(1, 20, "Y"), "N"));
            // Policy year 3 falls in the 2019 years 2–5 row.
            Assert.Equal(15, calculator.GetCommissionRate(CommissionPolicy(3, 20, "M"), "N"));
            // The test expects 3, which only the policy years 2–5 row carries, although this
            // policy is in year 1.
            Assert.Equal(3, calculator.GetCommissionRate(CommissionPolicy(1, 20, "M"), "T"));
            // Policy year 6 fits no row, giving 0.
            Assert.Equal(0, calculator.GetCommissionRate(CommissionPolicy(6, 20, "M"), "N"));
        }

        [Fact]
        public void ServiceTax()
        {
            // Null ProdID and InsuID mark a general rate.
            Sql("insert into ServiceTax (WEFDate, ProdID, InsuID, Rate) values ('2010-01-01', null, null, 10), ('2015-01-01', null, null, 12.36), " +
                "('2015-01-01', 10, null, 5), ('2012-01-01', null, 1, 7)");

            // Product 10's own 2015 row (5) is chosen over insurer 1's row (7) and the general
            // rate (12.36). Product 11 has no row, so insurer 1's 7 applies; with neither, the
            // general 12.36 applies; and on 01/01/2011 only the 2010 general 10 is in effect.
            Assert.Equal(5, calculator.GetServiceTaxRate(D("01/01/2016"), 10, 1));
            Assert.Equal(7, calculator.GetServiceTaxRate(D("01/01/2016"), 11, 1));
            Assert.Equal(12.36, calculator.GetServiceTaxRate(D("01/01/2016"), 11, 2));
            Assert.Equal(10, calculator.GetServiceTaxRate(D("01/01/2011"), 10, 1));
            // 12.36% of 1000 is 123.6, compared to 6 decimal places; before the first effective
            // date the tax is 0.
            Assert.Equal(123.6, calculator.CalcServiceTaxAmt(1000, D("01/01/2016")), 6);
            Assert.Equal(0, calculator.CalcServiceTaxAmt(1000, D("01/01/2009")));
        }

        [Fact]
        public void PolicyCashFlow()
        {
            Sql("insert into Product (ProdID, InsuID, CashFlowRuleID) values (10, 1, 7)");
            // Rule 8's row must not appear. Survival Benefit in year 5 is dated 15/01/2025 at 20%
            // of 100000 = 20000. Maturity has no PoliYear, so it takes the 20-year term:
            // 15/01/2040 at 60% = 60000.
            Sql("insert into CashFlowRule (RuleID, CashFlowDesc, PoliYear, SumAssuPerc) values (7, 'Survival Benefit', 5, 20), (7, 'Maturity', null, 60), (8, 'Other', 1, 1)");

            int ruleID = calculator.GetProductCashFlowRuleID(10);
            DataTable cashFlow = calculator.GetPolicyCashFlow(ruleID, D("15/01/2020"), D("10/01/1990"), 20, 20, 100000, 5000, "Y");

            Assert.Equal(7, ruleID);
            Assert.Equal(2, cashFlow.Rows.Count);
            Assert.Equal(D("15/01/2025"), cashFlow.Rows[0]["CashFlowDate"]);
            Assert.Equal("Survival Benefit", cashFlow.Rows[0]["CashFlowDesc"]);
            Assert.Equal(20000.0, cashFlow.Rows[0]["CashFlowAmou"]);
            Assert.Equal(D("15/01/2040"), cashFlow.Rows[1]["CashFlowDate"]);
            Assert.Equal(60000.0, cashFlow.Rows[1]["CashFlowAmou"]);
        }

        [Fact]
        public void CommissionReceivable()
        {
            DataTable receivable = new DataTable();
            receivable.Columns.Add("PoliKey", typeof(int));
            receivable.Columns.Add("DueDate", typeof(DateTime));
            receivable.Columns.Add("CommPrem", typeof(double));
            receivable.Columns.Add("CommRate", typeof(double));
            receivable.Columns.Add("CommAmou", typeof(double));
            receivable.Rows.Add(1, D("15/01/2020"), 1000, 25, 250);
            receivable.Rows.Add(1, D("15/02/2020"), 1000, 25, 250);
            CommissionCalculatorBL commission = new CommissionCalculatorBL(Db);

            commission.SaveCommissionRecievable(receivable);
            receivable.Rows[1]["CommRate"] = 10;
            receivable.Rows[1]["CommAmou"] = 100;
            // Only row two's rate and amount change before the update.
            commission.UpdateCommissionRecievable(receivable);

            DataTable saved = Db.GetDataTable("select CommRate, CommAmou from CommissionRecievable order by DueDate");
            // Still two rows, so the update changed the saved rows in place rather than adding
            // rows, and row one keeps its 250.
            Assert.Equal(2, saved.Rows.Count);
            Assert.Equal(250.0, saved.Rows[0]["CommAmou"]);
            Assert.Equal(10.0, saved.Rows[1]["CommRate"]);
            Assert.Equal(100.0, saved.Rows[1]["CommAmou"]);
        }
    }
}
