/*
 * Drives ULIPCalculatorBL's charge schedules, cash flows, benefit illustration and fund
 * performance against seeded rule tables. Helpers insert one row per charge kind (admin,
 * allocation, mortality, fund and calculation rules) with wide date, term and premium ranges, so
 * only the varied parameters decide which row applies. Most checks use a monthly premium of 1000
 * from a start at age 30, and trace expected deductions from those figures.
 */
using System;
using System.Data;
using Bralerio.AppServices.BusinessLogic.VMGold.MI;
using Xunit;

namespace Bralerio.Tests
{
    public class ULIPCalculatorTests : DatabaseTest
    {
        private readonly ULIPCalculatorBL ulip;

        public ULIPCalculatorTests(DatabaseFixture fixture) : base(fixture)
        {
            ulip = new ULIPCalculatorBL(Db);
        }

        private void AdminCharge(int prodID, string unit, double charge, int toMonth, string incrMode, string baseOn, object cap, object additional)
        {
            // Fixed parameters are a 5% escalation and a sum-assured band from 100000. An
            // additional charge, when given, gets unit R; @p8 stays null otherwise.
            Sql("insert into UlipAdminCharge (ProdID, CharStarDate, CharEndDate, Mode, PaymMode, SumFrom, SumTo, PremFrom, PremTo, TermFrom, TermTo, PPTFrom, PPTTo, " +
                "InitCharFromMont, InitCharToMont, InitChar, InitCharUnit, NotExceTo, IncrMode, IncrRate, IncrUnit, CharBaseOn, AddiChar, AddiCharUnit) " +
                "values (@p0, '2000-01-01', '2099-12-31', 'R', 'Y|H|Q|M', 100000, 999999999, 0, 999999999, 1, 99, 1, 99, 1, @p1, @p2, @p3, @p4, @p5, 5, 'P', @p6, @p7, @p8)",
                prodID, toMonth, charge, unit, cap, incrMode, baseOn, additional, additional == null ? null : "R");
        }

        private double Deduction(int prodID, int term, int month)
        {
            // Monthly premium 1000 and sum assured 300000. Month n is row n − 1.
            return (double)ulip.GetPolicyAdminCharges(prodID, D("15/01/2020"), term, term, "", "M", 1000, 300000).Rows[month - 1]["Deduction"];
        }

        [Fact]
        public void PolicyAdminCharges()
        {
            AdminCharge(600, "R", 60, 12, "P", "", null, null);

            DataTable charges = ulip.GetPolicyAdminCharges(600, D("15/01/2020"), 2, 2, "", "M", 1000, 300000);

            // A two-year monthly schedule has 24 rows, each one month after the previous.
            Assert.Equal(24, charges.Rows.Count);
            Assert.Equal(D("15/02/2020"), charges.Rows[1]["CalcDate"]);
            Assert.Equal(60.0, charges.Rows[0]["Deduction"]);
            // The invested amount is the premium less the deduction: 1000 − 60 = 940.
            Assert.Equal(940.0, charges.Rows[0]["InvestedAmt"]);
            // Months 13 and 24 are both 60 × 1.05 = 63: one 5% step after the 12 initial months.
            Assert.Equal(63, (double)charges.Rows[12]["Deduction"], 6);
            Assert.Equal(63, (double)charges.Rows[23]["Deduction"], 6);
        }

        [Fact]
        public void AdminChargeUnitsAndCap()
        {
            AdminCharge(601, "P", 0.5, 999, "", "P", null, null);
            AdminCharge(602, "T", 0.5, 999, "", "", null, null);
            AdminCharge(603, "L", 3, 999, "", "", null, null);
            AdminCharge(603, "L", 2, 999, "", "", null, null);
            AdminCharge(604, "R", 60, 999, "", "", 65, 10);
            AdminCharge(605, "R", 60, 999, "", "", null, 10);

            // Unit P on premium is 0.5% of 1000 = 5. Unit T gives 0.5 × 300 thousands = 150.
            Assert.Equal(5, Deduction(601, 1, 1), 6);
            Assert.Equal(150, Deduction(602, 1, 1), 6);
            Assert.Equal(700.0 / 12, Deduction(603, 1, 1), 6);
            // 60 plus the additional 10 is 70, capped at 65. Product 605 has no cap and keeps 70.
            Assert.Equal(65, Deduction(604, 1, 1), 6);
            Assert.Equal(70, Deduction(605, 1, 1), 6);
        }

        [Fact]
        public void AdminChargeEscalationModes()
        {
            AdminCharge(606, "R", 60, 12, "C", "", null, null);
            AdminCharge(607, "R", 60, 12, "F", "", null, null);

            // Mode C steps at months 13, 25 and 37: 60, 63, 66.15, then 60 × 1.05³ = 69.4575.
            Assert.Equal(60, Deduction(606, 3, 12), 6);
            Assert.Equal(63, Deduction(606, 3, 24), 6);
            Assert.Equal(66.15, Deduction(606, 3, 25), 6);
            // Mode F is still 63 at month 27 and steps at month 28, reaching 69.4575 at month 40.
            Assert.Equal(63, Deduction(607, 3, 27), 6);
            Assert.Equal(66.15, Deduction(607, 3, 28), 6);
            Assert.Equal(69.4575, Deduction(606, 4, 37), 6);
            Assert.Equal(69.4575, Deduction(607, 4, 40), 6);
        }

        private void AllocCharge(int prodID, int yearFrom, int yearTo, double premFrom, double charge, string unit)
        {
            Sql("insert into UlipAllocCharge (ProdID, CharStarDate, CharEndDate, TermFrom, TermTo, PPTFrom, PPTTo, PremFrom, PremTo, PoliYearFrom, PoliYearTo, PaymMode, Mode, AlloChar, Unit) " +
                "values (@p0, '2000-01-01', '2099-12-31', 1, 99, 1, 99, @p3, 9999999, @p1, @p2, 'Y|H|Q|M', 'R', @p4, @p5)", prodID, yearFrom, yearTo, premFrom, charge, unit);
        }

        [Fact]
        public void PremiumAllocationDeduction()
        {
            AllocCharge(500, 1, 1, 5000, 9, "P");
            AllocCharge(500, 1, 1, 0, 5, "P");
            AllocCharge(500, 2, 2, 0, 40, "R");

            DataTable deductions = ulip.GetPremAllocDeduction(500, D("31/01/2020"), 10, 2, 100000, 1000, "Q", D("31/01/2020"));

            // Quarterly over two years gives 8 rows. Month-end dates stay on the last day of each
            // month.
            Assert.Equal(8, deductions.Rows.Count);
            Assert.Equal(D("30/04/2020"), deductions.Rows[1]["CalcDate"]);
            Assert.Equal(D("31/07/2020"), deductions.Rows[2]["CalcDate"]);
            // An annualised premium of 4000 is below the 5000 threshold of the 9% row, so year 1
            // uses 5% of 1000 = 50.
            Assert.Equal(50.0, deductions.Rows[3]["Deduction"]);
            Assert.Equal(950.0, deductions.Rows[3]["InvestedAmt"]);
            // Year 2 uses the flat R row of 40.
            Assert.Equal(40.0, deductions.Rows[4]["Deduction"]);
            Assert.Equal("R", deductions.Rows[4]["Unit"]);
        }

        private void MortalityCharges(int prodID)
        {
            // Ages 30 to 32, with male rates 1.2, 1.3, 1.4 and female rates 1.0, 1.1, 1.2 per
            // thousand.
            Sql("insert into UlipMortCharge (ProdID, PaymMode, TermFrom, TermTo, PPTFrom, PPTTo, CharStarDate, CharEndDate, Age, SumAtRisk, Unit, MaleChar, FemaChar) " +
                "select @p0, 'Y|H|Q|M|S', 1, 99, 1, 99, '2000-01-01', '2099-12-31', a, 2, 'T', 1.2 + (a - 30) / 10.0, 1.0 + (a - 30) / 10.0 from generate_series(30, 32) a", prodID);
        }

        [Fact]
        public void MortalityChargesByAge()
        {
            Sql("insert into Product (ProdID, MortCharPara) values (500, 'A'), (501, 'S')");
            MortalityCharges(500);
            MortalityCharges(501);

            DataTable female = ulip.GetMortalityCharges(500, D("15/01/2020"), "F", D("15/01/1990"), "M", 100000, 3, 3);
            DataTable male = ulip.GetMortalityCharges(500, D("15/01/2020"), "M", D("15/01/1990"), "M", 100000, 3, 3);
            DataTable entryAge = ulip.GetMortalityCharges(501, D("15/01/2020"), "F", D("15/01/1990"), "M", 100000, 3, 3);

            // Born exactly 30 years before the start, so a three-year term has rows for ages 30,
            // 31 and 32.
            Assert.Equal(3, female.Rows.Count);
            Assert.Equal((short)31, female.Rows[1]["Age"]);
            Assert.Equal(1.1, (double)female.Rows[1]["Charge"], 6);
            Assert.Equal(1.4, (double)male.Rows[2]["Charge"], 6);
            Assert.Equal((short)32, entryAge.Rows[2]["Age"]);
            // Product 501 (MortCharPara S) still labels row 2 as age 32, but charges the age-30
            // female rate of 1.0.
            Assert.Equal(1.0, (double)entryAge.Rows[2]["Charge"], 6);
            Sql("delete from UlipMortCharge where Age = 31");
            // With the age-31 row gone, the second row is the next stored age, 32.
            Assert.Equal((short)32, ulip.GetMortalityCharges(500, D("15/01/2020"), "F", D("15/01/1990"), "M", 100000, 3, 3).Rows[1]["Age"]);
        }

        [Fact]
        public void ProductCashFlow()
        {
            Sql("insert into Product (ProdID, CashFlowRuleID) values (500, 50)");
            Sql("insert into CashFlowRule (RuleID, CashFlowDesc, PoliYear, SumAssuPerc) values (50, 'Guaranteed Addition', 5, 2), (50, 'Maturity', null, 100), " +
                "(1102, 'Loyalty Addition', 3, 1), (1081, 'Survival Benefit', 4, 10), (1101, 'GA', 2, 3)");

            DataTable cashFlow = ulip.GetProdCashFlow(500, D("15/01/2020"), D("15/01/1990"), 10, 10, 100000, 1000, "Y");

            // Rule 50's maturity row has no policy year and is not listed. The 2% addition falls
            // five years in: 2% of 100000 = 2000.
            Assert.Equal(1, cashFlow.Rows.Count);
            Assert.Equal(D("15/01/2025"), cashFlow.Rows[0]["CashFlowDate"]);
            Assert.Equal(2000.0, cashFlow.Rows[0]["CashFlowAmou"]);
            // Product 1108 has no Product row, yet a rule is still returned. The fifth argument
            // and mode select rule 1102, 1081 or 1101.
            Assert.Equal("Loyalty Addition", ulip.GetProdCashFlow(1108, D("15/01/2020"), D("15/01/1990"), 10, 1, 100000, 1000, "S").Rows[0]["CashFlowDesc"]);
            Assert.Equal("Survival Benefit", ulip.GetProdCashFlow(1108, D("15/01/2020"), D("15/01/1990"), 10, 5, 100000, 1000, "Y").Rows[0]["CashFlowDesc"]);
            Assert.Equal("GA", ulip.GetProdCashFlow(1108, D("15/01/2020"), D("15/01/1990"), 10, 10, 100000, 1000, "Y").Rows[0]["CashFlowDesc"]);
        }

        /// <summary>
        /// Product 500: 5% allocation, 60 a month admin, 1.2 per thousand mortality at age 30 on
        /// the sum assured, funds 1 (1.2%) and 2 (0.6%), and the rules given.
        /// </summary>
        private void IllustrationProduct(string rules, string serviceTaxRule)
        {
            Sql("insert into Product (ProdID, CashFlowRuleID, MortCharPara) values (500, 50, 'A')");
            AllocCharge(500, 1, 99, 0, 5, "P");
            AdminCharge(500, "R", 60, 999, "", "", null, null);
            // Lowers the admin band to 0 so a small sum assured, such as the 500 used later, still
            // gets an admin row.
            Sql("update UlipAdminCharge set SumFrom = 0");
            Sql("insert into UlipMortCharge (ProdID, PaymMode, TermFrom, TermTo, PPTFrom, PPTTo, CharStarDate, CharEndDate, Age, SumAtRisk, Unit, MaleChar, FemaChar) " +
                "values (500, 'Y|H|Q|M|S', 1, 99, 1, 99, '2000-01-01', '2099-12-31', 30, 2, 'T', 1.2, 1.0)");
            Sql("insert into UlipFundCharge (ProdID, FundID, CharStarDate, CharEndDate, Charges) values (500, 1, '2000-01-01', '2099-12-31', 1.2), (500, 2, '2000-01-01', '2099-12-31', 0.6)");
            for (int i = 0; i < rules.Length; i++)
                Sql("insert into UlipCalcRule (ProdID, SeqNo, CharID, AddServTax) values (500, @p0, @p1, @p2)", i, rules.Substring(i, 1), rules.Substring(i, 1) == serviceTaxRule);
        }

        private DataTable Illustration(int term, double sumAssured, float serviceTax, DataView funds)
        {
            return ulip.GetUlipBenefitIllustration(500, D("15/01/1990"), "M", D("15/01/2020"), term, term, sumAssured, 1000, "M", serviceTax, 12, funds, 1).Tables[0];
        }

        [Fact]
        public void BenefitIllustration()
        {
            IllustrationProduct("ADRFG", "");

            DataSet illustration = ulip.GetUlipBenefitIllustration(500, D("15/01/1990"), "M", D("15/01/2020"), 1, 1, 100000, 1000, "M", 0, 12, null, 1);
            DataRow first = illustration.Tables[0].Rows[0];

            Assert.Equal(3, illustration.Tables.Count);
            Assert.Equal(12, illustration.Tables[0].Rows.Count);
            Assert.Equal(12, illustration.Tables[1].Rows.Count);
            // First month: 5% allocation = 50 and admin 60. Mortality is 100000 × 1.2 / 1000 / 12
            // = 10, and the 1.2% yearly fund charge is 0.1% of 880 = 0.88. 879.12 plus growth
            // 8.341788 gives 887.461788.
            Assert.Equal(50.0, first["PremAlloDeduction"]);
            Assert.Equal(60.0, first["PoliAdminDeduction"]);
            Assert.Equal(100000.0, first["SumAtRisk"]);
            Assert.Equal(10.0, first["Mortdeduction"]);
            Assert.Equal(0.88, first["FMDeduction"]);
            Assert.Equal(8.341788, first["TotalGrowth"]);
            Assert.Equal(887.461788, first["FundValue"]);
            Assert.Equal(1782.448634, illustration.Tables[0].Rows[1]["FundValue"]);
            DataRow noMortalityRow = illustration.Tables[0].Rows[7];
            // In month 8, the amount available is last month's value + 950 − 60 − the fund charge,
            // with no mortality term.
            Assert.Equal((double)illustration.Tables[0].Rows[6]["FundValue"] + 950 - 60 - (double)noMortalityRow["FMDeduction"], (double)noMortalityRow["FundAvaiOnInve"], 6);
        }

        [Fact]
        public void BenefitIllustrationWithFundList()
        {
            IllustrationProduct("ADRFG", "");
            DataTable funds = new DataTable();
            funds.Columns.Add("FundID", typeof(int));
            funds.Columns.Add("Allocation", typeof(int));
            funds.Rows.Add(1, 50);
            funds.Rows.Add(2, 50);

            DataRow first = Illustration(1, 100000, 0, funds.DefaultView).Rows[0];

            // An even split gives (1.2 + 0.6) / 2 = 0.9% a year, or 0.00075 a month: 880 × 0.00075
            // = 0.66.
            Assert.Equal(0.9 / 100 / 12, (double)first["FMCharges"], 12);
            Assert.Equal(0.66, first["FMDeduction"]);
        }

        [Fact]
        public void ServiceTaxOnlyWhereTheRuleAddsIt()
        {
            IllustrationProduct("ADRFG", "D");

            DataRow first = Illustration(1, 100000, 10, null).Rows[0];

            Assert.Equal(0.0, first["STOnPremAllo"]);
            // Only rule D adds tax: 10% of 60 = 6. The fund charge becomes (880 − 6) × 0.001 =
            // 0.874.
            Assert.Equal(6.0, first["STOnPolAdm"]);
            Assert.Equal(0.0, first["STOnMort"]);
            Assert.Equal(0.874, (double)first["FMDeduction"], 6);
        }

        [Fact]
        public void SumAtRiskRules()
        {
            IllustrationProduct("ADRFG", "");
            int[] rules = { 1, 3, 5, 10, 11 };
            double[] sumsAtRisk = { 99940, 100060, 119000, 99110, 99050 };

            for (int i = 0; i < rules.Length; i++)
            {
                Sql("update UlipMortCharge set SumAtRisk = @p0", rules[i]);
                DataRow first = Illustration(1, 100000, 0, null).Rows[0];
                Assert.Equal(sumsAtRisk[i], (double)first["SumAtRisk"], 6);
                // Mortality is the sum at risk × 1.2 / 1000 / 12 for each rule. A 500 sum assured
                // gives no mortality deduction.
                Assert.Equal(sumsAtRisk[i] * 0.0012 / 12, (double)first["Mortdeduction"], 6);
            }
            Assert.Equal(0.0, Illustration(1, 500, 0, null).Rows[0]["Mortdeduction"]);
        }

        [Fact]
        public void GuaranteedAdditionInTheMonthBeforeItsDate()
        {
            IllustrationProduct("ADRFCG", "");
            Sql("insert into CashFlowRule (RuleID, CashFlowDesc, PoliYear, SumAssuPerc) values (50, 'Guaranteed Addition', 1, 2), (50, 'Maturity', null, 100)");

            DataTable illustration = Illustration(2, 100000, 0, null);

            Assert.Equal(DBNull.Value, illustration.Rows[10]["GuarAddition"]);
            // A year-1 addition is credited in month 12 (row 11), the month before its
            // anniversary. The neighbouring rows stay null.
            Assert.Equal(2000.0, illustration.Rows[11]["GuarAddition"]);
            Assert.Equal(DBNull.Value, illustration.Rows[12]["GuarAddition"]);
            Assert.Equal(2000.0, (double)illustration.Rows[11]["FundAvaiOnInve"] - ((double)illustration.Rows[10]["FundValue"] + 950 - 60 - (double)illustration.Rows[11]["FMDeduction"]), 6);
        }

        [Fact]
        public void MiscellaneousChargeOnTheBalance()
        {
            IllustrationProduct("ADRFMG", "");
            // Rule M with no UlipMescCharge row leaves the deduction null.
            Assert.Equal(DBNull.Value, Illustration(1, 100000, 0, null).Rows[0]["MescDeduction"]);
            Sql("insert into UlipMescCharge (ProdID, CharStarDate, CharEndDate, Charge) values (500, '2000-01-01', '2099-12-31', 1.2)");

            DataRow first = Illustration(1, 100000, 0, null).Rows[0];

            Assert.Equal(1.2, first["MescChar"]);
            // 1.2% a year is 0.1% a month of 879.12 (880 − 0.88) = 0.87912, which is taken from
            // the balance.
            Assert.Equal(0.87912, (double)first["MescDeduction"], 9);
            Assert.Equal(879.12 - 0.87912, (double)first["FundAvaiOnInve"], 6);
        }

        [Fact]
        public void FundPerformance()
        {
            Sql("insert into NAV (FundID, NAVDate, NAV) values (1, '2020-01-15', 10), (1, '2020-06-15', 11), (1, '2021-01-15', 12.5), (2, '2021-01-15', 30)");

            // Over 12 months, 10 rose to 12.5, a 25% gain. Over 6 months, the base is the mid-year
            // NAV of 11.
            Assert.Equal(25, Convert.ToDouble(ulip.GetFundPerformance(1, 12)), 6);
            Assert.Equal(12.5 / 11 * 100 - 100, Convert.ToDouble(ulip.GetFundPerformance(1, 6)), 6);
            // No NAV lies that far back, and fund 2 has a single NAV, so both give DBNull.
            Assert.Equal(DBNull.Value, ulip.GetFundPerformance(1, 24));
            Assert.Equal(DBNull.Value, ulip.GetFundPerformance(2, 1));
        }
    }
}
