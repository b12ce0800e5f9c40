/*
 * Checks the settings, backup, version, menu, licence and screen-data helpers of CommonLibBL and
 * the add-on licence class. Each test writes AppSetting values or table rows directly, calls the
 * business method and often reads the table back through Db to confirm what was stored. The
 * Setting helper upserts, so a test can overwrite a value it set earlier.
 */
using System;
using System.Data;
using Bralerio.AppServices.BusinessLogic.VMGold.MI;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.Common;
using Xunit;

namespace Bralerio.Tests
{
    public class CommonLibSettingsTests : DatabaseTest
    {
        private readonly CommonLibBL commonLib;

        public CommonLibSettingsTests(DatabaseFixture fixture) : base(fixture)
        {
            commonLib = new CommonLibBL(Db);
        }

        private void Setting(string name, string value)
        {
            // Upserts on SettName, so calling Setting twice for one name leaves only the last
            // value. The name and value bind to @p0 and @p1.
            Sql("insert into AppSetting (SettName, SettValu) values (@p0, @p1) on conflict (SettName) do update set SettValu = excluded.SettValu", name, value);
        }

        [Fact]
        public void Backup()
        {
            Setting("BackupPath", "/var/backups/bralerio");
            Setting("BackupNoOfDays", "7");
            Setting("BackupMailIDs", "office@example.com");

            Assert.Equal("/var/backups/bralerio", commonLib.GetBackupPath());
            Assert.Equal(7, commonLib.GetBackupNoOfDays());
            Assert.True(commonLib.TakeDataBackup());
        }

        [Fact]
        public void BackupNotDue()
        {
            // No settings at all, then only a path, both give false. A backup is expected only
            // when the path, day count and mail ids are all set.
            Assert.False(commonLib.TakeDataBackup());
            Setting("BackupPath", "/var/backups/bralerio");
            Assert.False(commonLib.TakeDataBackup());
            Setting("BackupNoOfDays", "7");
            Setting("BackupMailIDs", "office@example.com");
            Sql("insert into BackupLog (BackupDate) values (now() - interval '6 days')");
            // Last backup 6 days ago with a 7-day interval is not due. At 8 days it is.
            Assert.False(commonLib.TakeDataBackup());
            Sql("update BackupLog set BackupDate = now() - interval '8 days'");
            Assert.True(commonLib.TakeDataBackup());
        }

        [Fact]
        public void CompanyData()
        {
            Setting("CompanyName", "Bralerio Insurance Services");
            Sql("insert into Agency (AgenID, AgenCode, AgenName) values (2, 'A2', 'North'), (1, 'A1', 'Main')");
            Sql("insert into LetterHead (LineNumb, LineText) values (2, 'Pune'), (1, 'Bralerio Insurance Services')");

            Assert.Equal("Bralerio Insurance Services", commonLib.GetCompanyName());
            // Agencies and letter-head lines are inserted out of order. The expectations show rows
            // come back ordered by id and by line number.
            Assert.Equal("A1", commonLib.GetAgencyData().Rows[0]["AgenCode"]);
            Assert.Equal("Pune", commonLib.GetLetterHead().Rows[1]["LineText"]);
            Assert.NotEqual("", commonLib.GetServerHostName().Rows[0]["HostName"]);
        }

        [Fact]
        public void VersionsAndCheckSums()
        {
            Sql("insert into DBVersion (MajorVer, MinorVer, BuildVer, UpdaDate) values (3, 1, 0, '2020-01-01'), (3, 2, 5, '2021-01-01')");
            // MinDBVersion is filled positionally. Row (4, 0, 1, …) carries the minor version 2
            // read back as MinMinorVer.
            Sql("insert into MinDBVersion values (4, 0, 1, 3, 2, 0), (4, 1, 0, 3, 3, 0)");
            Setting("CheckSum", "stored");
            commonLib.SaveSchemeData("scheme", "other", LicenseType.Licensed);
            string checkSum = commonLib.GetCurrentCheckSum();

            // Of the two DBVersion rows, the newer (build 5) comes first.
            Assert.Equal(5, commonLib.GetCurrentDBVersion().Rows[0]["BuildVer"]);
            Assert.Equal(2, commonLib.GetMinDBVersion(4, 0, 1).Rows[0]["MinMinorVer"]);
            Assert.Equal(0, commonLib.GetMinDBVersion(5, 0, 0).Rows.Count);
            Assert.Equal("stored", commonLib.GetCheckSumData());
            // The checksum is a 32-character string. It is stable across calls and changes once
            // the scheme data is saved with different content.
            Assert.Equal(32, checkSum.Length);
            Assert.Equal(checkSum, commonLib.GetCurrentCheckSum());
            commonLib.SaveSchemeData("scheme", "changed", LicenseType.Licensed);
            Assert.NotEqual(checkSum, commonLib.GetCurrentCheckSum());
        }

        /// <summary>
        /// Reads the IsVisible flag of the MenuSetting row named after the enum member.
        /// </summary>
        private bool Visible(AddonLicenseType menu)
        {
            return (bool)Db.ExecuteScalar("select IsVisible from MenuSetting where MenuName = @p0", menu.ToString());
        }

        [Fact]
        public void Menus()
        {
            // The Hide… methods hide the menu when passed true and show it when passed false.
            // ShowHideCustomerLoginMenu(true) makes its menu visible.
            Assert.True(commonLib.HideSMSAndPortfolioMenu(true));
            Assert.False(Visible(AddonLicenseType.SMS));
            Assert.False(Visible(AddonLicenseType.Portfolio));
            Assert.True(commonLib.HideSMSMenu(false));
            Assert.True(Visible(AddonLicenseType.SMS));
            commonLib.HidePortFolioMenu(false);
            Assert.True(Visible(AddonLicenseType.Portfolio));
            commonLib.ShowHideCustomerLoginMenu(true);
            Assert.True(Visible(AddonLicenseType.CustomerLogin));
        }

        [Fact]
        public void ReportSchedulesAndScreenData()
        {
            Sql("insert into ReportSchedule (ScheConfID, Intimation) values (1, true), (2, false)");
            Sql("insert into Theme (ThemeID, ThemeName) values (1, 'Blue')");
            Sql("insert into FlashFile (ApplTypeID, FileName) values (1, 'FlashIntro'), (1, ' '), (1, null), (1, 'Chart'), (2, 'FlashOther')");
            Sql("insert into DEForm (FormData) values ('draft')");
            Sql("insert into ImportStructure (StructureID) values (3)");

            Assert.True(commonLib.IsReportScheduleIntimation(1));
            Assert.False(commonLib.IsReportScheduleIntimation(2));
            Assert.True(commonLib.SaveTempScheduleConfig("daily", 2));
            // Schedule 9 does not exist, so nothing is updated and false is returned.
            Assert.False(commonLib.SaveTempScheduleConfig("daily", 9));
            Assert.Equal("daily", Db.ExecuteScalar("select TempScheConf from ReportSchedule where ScheConfID = 2"));
            Assert.Equal("Blue", commonLib.GetTheme().Tables[0].Rows[0]["ThemeName"]);
            // For type 1, the blank and null names are skipped and the Flash prefix is dropped.
            // The remaining names are joined with '~'. A type with no rows gives an empty string.
            Assert.Equal("Intro~Chart", commonLib.GetFlashFilesString(1));
            Assert.Equal("", commonLib.GetFlashFilesString(3));
            Assert.True(commonLib.ClearDEForm());
            Assert.Equal(0L, Db.ExecuteScalar("select count(*) from DEForm"));
            Assert.True(commonLib.UpdateLastImportDate(3, D("15/01/2020")));
            Assert.Equal(D("15/01/2020"), Db.ExecuteScalar("select LastImportDate from ImportStructure"));
        }

        [Fact]
        public void SchemeData()
        {
            Assert.Null(commonLib.GetSchemeData(1));
            commonLib.SaveSchemeData("first", "other", LicenseType.Licensed);
            commonLib.SaveSchemeData("second", "other", LicenseType.Licensed);
            commonLib.SaveSchemeData("demo", "other", LicenseType.Demo);

            // After two licensed saves, the integer lookup returns the second. Looking up "first"
            // by its text gives null, so the earlier licensed entry is no longer stored.
            Assert.Equal("second", commonLib.GetSchemeData(1)["ScheInfo"]);
            Assert.Equal((int)LicenseType.Demo, commonLib.GetSchemeData("demo")["LiceType"]);
            Assert.Null(commonLib.GetSchemeData("first"));
        }

        [Fact]
        public void InstallationAndDemoLimit()
        {
            Assert.False(commonLib.IsVmproInstalled());
            Setting("VMProInstalled", "True");
            Assert.True(commonLib.IsVmproInstalled());
            Sql("insert into Policy (PoliNo) select 'P' || n from generate_series(1, 25) n");
            // 25 policies stay within the demo limit, and the 26th exceeds it.
            Assert.False(commonLib.IsDemoOverFlow());
            Sql("insert into Policy (PoliNo) values ('P26')");
            Assert.True(commonLib.IsDemoOverFlow());
        }

        [Fact]
        public void UnregisteredLicenceGivesNoCustomer()
        {
            // With no scheme data stored, the key and serial come back as two empty strings.
            Assert.Equal(new[] { "", "" }, commonLib.GetLicenceKeySerialCode(1));
            Assert.Equal("", commonLib.GetCustomerInfo("any key", "S1", "not a licence"));
            Assert.Equal("", commonLib.GetCustomerInfo("any key", "S1", ""));
            // The string overload given a plain word is expected to throw InvalidCastException.
            Assert.Throws<InvalidCastException>(() => commonLib.GetLicenceKeySerialCode("Life"));
        }

        [Fact]
        public void AddonLicence()
        {
            AddonLicenseTypeBL addon = new AddonLicenseTypeBL(Db);
            commonLib.SaveSchemeData(null, "other", LicenseType.Licensed);

            // With scheme data saved from null, no SMS add-on info is returned, before or after
            // saving.
            Assert.Null(addon.GetAddonLicenseInfo(AddonLicenseType.SMS));
            Assert.True(addon.SaveAddonLicenseInfo("SMS", "stored value", "31/03/2027"));
            // SaveAddonLicenseInfo stores the third argument as text in NAVUpto, next to the
            // scheme detail.
            Assert.Equal("31/03/2027", Db.ExecuteScalar("select NAVUpto from AddonLicense where ScheDeta = 'stored value'"));
            Assert.Null(addon.GetAddonLicenseInfo(AddonLicenseType.SMS));
        }

        [Fact]
        public void AddonLicenceNeedsReadableSchemeData()
        {
            commonLib.SaveSchemeData("not encrypted", "other", LicenseType.Licensed);

            // Scheme data that is not in the stored licence form makes the add-on lookup throw the
            // application exception.
            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new AddonLicenseTypeBL(Db).GetAddonLicenseInfo(AddonLicenseType.SMS));
        }
    }
}
