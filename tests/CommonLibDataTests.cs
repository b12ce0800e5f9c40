/*
 * Exercises the data lookups and calculations of CommonLibBL against a real database, one scenario
 * per test method. Each test starts from the empty tables left by DatabaseTest, inserts rows
 * through Sql (often via the shared Policies setup), calls the business class and checks its
 * result. Several tests rely on identity columns restarting at 1, so keys such as PoliKey and the
 * commission bill id are predicted from insertion order.
 */
using System;
using System.Data;
using Bralerio.AppServices.BusinessLogic.VMGold.MI;
using Bralerio.Shared.VMGold.MI;
using Npgsql;
using Xunit;

namespace Bralerio.Tests
{
    public class CommonLibDataTests : DatabaseTest
    {
        private readonly CommonLibBL commonLib;

        public CommonLibDataTests(DatabaseFixture fixture) : base(fixture)
        {
            // Built on the fixture's DataLib, so the class reads exactly the rows each test has
            // just inserted.
            commonLib = new CommonLibBL(Db);
        }

        /// <summary>
        /// Group 1 (G1, head 1) holds members 1 and 2; member 3 is in group 2. Policy 1 (member 1,
        /// insurer 1, product 10, LIC) buys 1000 of fund 5 on 15/01/2020; policy 2 (member 2)
        /// buys 1000 of fund 6 on 15/07/2020.
        /// </summary>
        private void Policies()
        {
            Sql("insert into Insurer (InsuID, InsuCode) values (1, 'LIC'), (2, 'HDFC')");
            Sql("insert into Product (ProdID, InsuID, ProdCate, JoinLife, CashFlowRuleID) values (10, 1, 'Endowment', true, 7), (11, 2, 'Term', false, null)");
            Sql("insert into MembGroup (GroupID, GroupCode, GroupName, HeadMembID) values (1, 'G1', 'Sharma Family', 1), (2, 'G2', 'Rao Family', 3)");
            Sql("insert into Member (MembID, GroupID, MembName, Addressing) values (1, 1, 'Anil', 'Mr.'), (2, 1, 'Asha', 'Mrs.'), (3, 2, 'Ravi', null)");
            // PoliKey is not supplied: it comes from the identity column, which the truncate in
            // DatabaseTest restarts, so P1, P2 and P3 get keys 1, 2 and 3 in this order.
            Sql("insert into Policy (PoliNo, InsuID, ProdID, MembID, AgenCode, PoliStatCode, CommDate, Term, PremTerm, PaymMode, SumAssu, BasiPrem) values " +
                "('P1', 1, 10, 1, 'A1', 'IF', '2020-01-15', 10, 10, 'Y', 100000, 10000), ('P2', 1, 10, 2, 'A2', 'IF', '2015-03-01', 10, 10, 'Y', 50000, 5000), " +
                "('P3', 2, 11, 3, 'A1', 'IF', '2016-01-01', 5, 5, 'Y', 50000, 5000)");
            // These rows point at PoliKey 1 and 2, the first two policies inserted above.
            Sql("insert into PoliTran (PoliKey, FundID, TranDate, TranTypeID, Amount) values (1, 5, '2020-01-15', 1, 1000), (2, 6, '2020-07-15', 1, 1000)");
        }

        [Fact]
        public void PolicyXIRR()
        {
            Policies();

            // One purchase of 1000 and a value of 1100 a year later span 366 days, and
            // 1.1^(365/366) − 1 ≈ 0.0997136.
            Assert.Equal(0.0997136, commonLib.GetXIRR(1, 1, 5, 1100, false, D("15/01/2021"), true), 6);
            // Policy 1 has no transactions in fund 6, which belongs to policy 2, so the expected
            // rate is 0.
            Assert.Equal(0, commonLib.GetXIRR(1, 1, 6, 1100, false, D("15/01/2021"), true));
        }

        [Fact]
        public void XIRRBranches()
        {
            Policies();
            // Adds a 500 cash-out with IsVMPro false and a second 1000 purchase with IsVMPro true,
            // both half a year after the first purchase.
            Sql("insert into PoliTran (PoliKey, FundID, TranDate, TranTypeID, Amount, IsVMPro) values (1, 5, '2020-07-15', 3, 500, false), (1, 5, '2020-07-15', 1, 1000, true)");

            // With the flag false, only the unflagged rows count: −1000, then +500 after 182 days,
            // then 550 at the end, which solves to about 0.0662442.
            Assert.Equal(0.0662442, commonLib.GetXIRR(1, 1, 5, 550, false, D("15/01/2021"), true), 6);
            // With the flag true, both mid-year rows count, giving a net −500 after 182 days.
            // Against −1000 at the start and 1650 at the end, this solves to about 0.1202058.
            Assert.Equal(0.1202058, commonLib.GetXIRR(1, 1, 5, 1650, true, D("15/01/2021"), true), 6);
            Assert.Equal(0.0997136, commonLib.GetXIRR(1, 1, 5, 1100, false, D("01/07/2020"), D("15/01/2021"), true), 6);
            Assert.Equal(0.0997136, commonLib.GetXIRR(1, 1100, XIRRType.Member, false, D("01/07/2020"), D("15/01/2021"), true), 6);
            Assert.Equal(0.5703301, commonLib.GetXIRR(1, 2200, XIRRType.Group, false, D("01/01/2021"), D("15/01/2021"), true), 6);
            // Builds a second CommonLibBL from the database name and a server-level DataLib, and
            // expects the member overload to match the unflagged result above.
            Assert.Equal(0.0662442, new CommonLibBL(Fixture.DatabaseName, Fixture.ServerDataLib).GetXIRR(1, 550, XIRRType.Member, false, D("01/01/2021"), D("15/01/2021")), 6);
            // Member 3's only policy, P3, has no fund transactions, so the member rate is 0.
            Assert.Equal(0, commonLib.GetXIRR(3, 1000, XIRRType.Member, false));
        }

        [Fact]
        public void NAVs()
        {
            Sql("insert into Fund (FundID, FundName) values (1, 'Alpha'), (2, 'Beta'), (3, 'Gamma')");
            Sql("insert into NAV (FundID, NAVDate, NAV, UpdaDate) values (1, '2020-01-10', 10, '2020-01-11 10:00'), (1, '2020-01-15', 10.5, '2020-01-16 09:30'), (2, '2020-01-14', 20, '2020-01-14 18:00')");
            Sql("insert into NAVTicker (UserID, FundID) values (7, 1), (7, 2), (8, 3)");

            // The latest NAVDate is returned, while the next line expects the latest UpdaDate,
            // including its time of day.
            Assert.Equal(D("15/01/2020"), commonLib.GetLastNAVDate());
            Assert.Equal(new DateTime(2020, 1, 16, 9, 30, 0), commonLib.GetLastUpdatedNAVDate());
            // With no NAV on the requested day, the latest earlier NAV (10) is expected. Before
            // the first NAV, the supplied default 99 comes back.
            Assert.Equal(10, commonLib.GetNAV(1, D("14/01/2020"), 99));
            Assert.Equal(99, commonLib.GetNAV(1, D("09/01/2020"), 99));
            // User 7 follows funds 1 and 2. Each appears as "name : latest NAV", and the entries
            // are joined by ", ".
            Assert.Equal("Alpha : 10.5, Beta : 20", commonLib.GetNavTicker(7));
            Assert.Equal(2, commonLib.GetNAVTickerData(7).Rows.Count);
        }

        [Fact]
        public void PolicyLookUps()
        {
            Policies();

            // P2 exists only under insurer 1, so asking under insurer 2 gives 0.
            Assert.Equal(2, commonLib.GetPolicyKey(1, "P2"));
            Assert.Equal(0, commonLib.GetPolicyKey(2, "P2"));
            Assert.True(commonLib.IsPoliExistForInsu(2));
            Assert.False(commonLib.IsPoliExistForInsu(3));
            Assert.True(commonLib.IsPoliExistForInsu("P3", 2));
            Assert.False(commonLib.IsPoliExistForInsu("P3", 1));
            Assert.True(commonLib.IsJointLifeAvailable(10));
            Assert.False(commonLib.IsJointLifeAvailable(11));
            Assert.Equal("Term", commonLib.GetProductCategory(11).Rows[0]["ProdCate"]);
        }

        [Fact]
        public void CommissionRateExists()
        {
            Sql("insert into CommissionRate (ProdID, InsuID, WEFDate, PoliYearFrom, PoliYearTo, CommRate) values (10, 1, '2020-01-01', 1, 1, 25)");
            DataTable rules = Db.GetDataTable("select * from CommissionRate");
            DataRow rule = rules.Rows[0];

            // The row just read back from the table matches itself, yet false is expected while it
            // keeps its own CommID. Giving it another id makes the stored row count as a match,
            // and changing PoliYearTo removes the match.
            Assert.False(commonLib.IsCommissionRateExist(rule));
            rule["CommID"] = 99;
            Assert.True(commonLib.IsCommissionRateExist(rule));
            rule["PoliYearTo"] = 2;
            Assert.False(commonLib.IsCommissionRateExist(rule));
        }

        [Fact]
        public void PremiumDepositsAndCashOuts()
        {
            Policies();
            Sql("insert into PremDepo (PoliKey, DueDate, Amount) values (1, '2020-01-15', 10000), (1, '2021-01-15', 10000)");
            Sql("insert into PoliTran (PoliKey, FundID, TranDate, TranTypeID, Amount, IsVMPro) values (1, 5, '2020-06-01', 3, 300, false), (1, 5, '2021-06-01', 3, 400, false), (1, 5, '2020-06-01', 3, 500, true)");
            DataTable entry = new DataTable();
            entry.Columns.Add("PoliKey", typeof(int));
            entry.Columns.Add("DueDate", typeof(DateTime));

            // Only policy 1 has PremDepo rows. For policy 2, the due date lookup gives DBNull
            // rather than a date.
            Assert.True(commonLib.IsPremDepoOrRecordUpdated(1));
            Assert.False(commonLib.IsPremDepoOrRecordUpdated(2));
            Assert.Equal(D("15/01/2021"), commonLib.GetPolicyLastPremDepoDueDate(1));
            Assert.Equal(DBNull.Value, commonLib.GetPolicyLastPremDepoDueDate(2));
            // IsPremDepoEntryExist returns an int: 1 for an existing PoliKey and DueDate pair, 0
            // otherwise.
            Assert.Equal(1, commonLib.IsPremDepoEntryExist(entry.Rows.Add(1, D("15/01/2021"))));
            Assert.Equal(0, commonLib.IsPremDepoEntryExist(entry.Rows.Add(1, D("15/02/2021"))));
            // The unflagged cash-outs are 300 (first year) and 400 (second year). Only the 300
            // falls on or before the end of the first year, and the flagged 500 is left out.
            DataTable cashOut = commonLib.GetCashOutTillDate(1, false, D("31/12/2020"));
            Assert.Equal(1, cashOut.Rows.Count);
            Assert.Equal(300.0, cashOut.Rows[0]["Amount"]);
            // With the flag true, the first row returned is the flagged 500.
            Assert.Equal(500.0, commonLib.GetCashOutTillDate(1, true, D("31/12/2020")).Rows[0]["Amount"]);
        }

        /// <summary>
        /// Builds a one-column int table and returns its DefaultView. Callers needing the table
        /// itself take .Table.
        /// </summary>
        private static DataView IDs(string column, params int[] ids)
        {
            DataTable table = new DataTable();
            table.Columns.Add(column, typeof(int));
            foreach (int id in ids)
                table.Rows.Add(id);
            return table.DefaultView;
        }

        [Fact]
        public void MembersAndGroups()
        {
            Policies();
            Sql("insert into CommBill (BillCode, AgenID) values ('B1', 4), ('B1', 5)");

            // Group 1 brings members 1 and 2, and the explicit list adds 2 and 3. Three rows means
            // member 2 is not repeated.
            DataTable members = commonLib.GetGroupMembersTable(IDs("GroupID", 1), IDs("MembID", 2, 3));

            Assert.Equal(3, members.Rows.Count);
            Assert.Equal(1, commonLib.GetHeadMembId("G1"));
            Assert.Equal(0, commonLib.GetHeadMembId("G9"));
            Assert.Equal("Rao Family", commonLib.GetGroupName("G2"));
            Assert.Equal("Mrs.", commonLib.GetCustomerAddressing(2)["Addressing"]);
            Assert.Null(commonLib.GetCustomerAddressing(9));
            // The two CommBill rows get identity ids 1 and 2, so bill B1 for agent 5 is 2. An
            // unknown bill code gives 0.
            Assert.Equal(2, commonLib.GetCommBillId("B1", 5));
            Assert.Equal(0, commonLib.GetCommBillId("B2", 5));
        }

        [Fact]
        public void LICReports()
        {
            Policies();
            Sql("insert into CashFlowRule (RuleID, CashFlowDesc, PoliYear, SumAssuPerc) values (7, 'Survival Benefit', 4, 15), (7, 'Survival Benefit', 8, 15), (7, 'Maturity', null, 70)");
            DataTable members = IDs("MembID", 1, 2, 3).Table;

            // Members 2 and 3 hold P2 (insurer 1) and P3 (insurer 2), and only P2 comes back.
            DataTable policies = commonLib.GetMembLICPolicies(IDs("MembID", 2, 3).Table);
            // P2 has a ten-year term and matures within the requested year, so its member 2 is the
            // only maturing member. P1 matures later.
            DataTable maturing = commonLib.GetLICMaturityBeneficiaryMembers(D("01/01/2025"), D("31/12/2025"), "", "IF", members);
            DataTable benefits = commonLib.GetLICSurvivalBenefits(D("01/01/2024"), D("31/12/2024"), "A1", "IF", members, maturing);

            Assert.Equal(1, policies.Rows.Count);
            Assert.Equal("P2", policies.Rows[0]["PoliNo"]);
            Assert.Equal(1, maturing.Rows.Count);
            Assert.Equal(2, maturing.Rows[0]["MembID"]);
            // The agent filter A1 drops P2, which belongs to agent A2. Status LA drops it too,
            // since every policy is IF.
            Assert.Equal(0, commonLib.GetLICMaturityBeneficiaryMembers(D("01/01/2025"), D("31/12/2025"), "A1", "IF", members).Rows.Count);
            Assert.Equal(0, commonLib.GetLICMaturityBeneficiaryMembers(D("01/01/2025"), D("31/12/2025"), "", "LA", members).Rows.Count);
            Assert.Equal(1, benefits.Rows.Count);
            // Rule 7 pays 15% in policy year 4. P1 is agent A1's policy, and its benefit falls
            // four years after commencement: 15% of 100000 is 15000.
            Assert.Equal(D("15/01/2024"), benefits.Rows[0]["CashFlowDate"]);
            Assert.Equal(15000.0, benefits.Rows[0]["CashFlowAmou"]);
        }

        [Fact]
        public void NewIDsOnTheCallersTransaction()
        {
            Policies();
            using (NpgsqlConnection connection = Db.OpenConnection())
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            {
                // Both ids are drawn on the same caller transaction, so consecutive calls are
                // expected to differ by exactly one.
                int first = commonLib.GetNewID(transaction);
                Assert.Equal(first + 1, commonLib.GetNewID(transaction));
                // PoliKey reaches 3 after Policies, so the next master id is 4.
                Assert.Equal(4, commonLib.GetMasterNewID("Policy", "PoliKey", transaction));
                // A table name carrying extra SQL text is expected to raise the application's own
                // exception instead of being run.
                Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => commonLib.GetMasterNewID("Policy; drop table Policy", "PoliKey", transaction));
            }
        }

        [Fact]
        public void TemporaryTablesOnTheCallersConnection()
        {
            DataTable ids = IDs("MembID", 4, 5, 6).Table;
            ids.Columns.Add("MembName", typeof(string));
            ids.Rows[0]["MembName"] = "Anil";
            using (NpgsqlConnection connection = Db.OpenConnection())
            {
                // The temporary tables are created on the caller's connection. PostgreSQL temp
                // tables live only in that session, so they are queried through the same
                // connection.
                Assert.Equal("TempIDs", commonLib.CreateTempTable(connection, "TempIDs", ids, "MembID"));
                // Only the rows visible through the view (MembID 5 and 6) are copied, hence a
                // count of 2.
                commonLib.CreateTempTable(connection, "TempView", new DataView(ids, "MembID > 4", "", DataViewRowState.CurrentRows), "MembID");
                // This overload copies every listed column, so the name set on the first row
                // survives.
                commonLib.CreateTempTable(connection, "TempBoth", ids.DefaultView, new[] { "MembID", "MembName" });

                // Member ids 4 + 5 + 6 sum to 15.
                Assert.Equal(15L, Convert.ToInt64(new NpgsqlCommand("select sum(MembID) from TempIDs", connection).ExecuteScalar()));
                Assert.Equal(2L, new NpgsqlCommand("select count(*) from TempView", connection).ExecuteScalar());
                Assert.Equal("Anil", new NpgsqlCommand("select MembName from TempBoth where MembID = 4", connection).ExecuteScalar());
            }
        }
    }
}
