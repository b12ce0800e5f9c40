-- The back-office database that the data layer reads and writes (PostgreSQL).

create table Insurer (InsuID int primary key, InsuCode varchar(20) not null, InsuName varchar(100));

create table Product (ProdID int primary key, InsuID int, ProdName varchar(100), ProdCate varchar(50),
    JoinLife boolean not null default false, CashFlowRuleID int, MortCharPara varchar(1));

-- A rule row's cash flow falls PoliYear years after commencement (at the end of the term where
-- PoliYear is null), for SumAssuPerc percent of the sum assured.
create table CashFlowRule (CashFlowID serial primary key, RuleID int not null, CashFlowDesc varchar(50) not null,
    PoliYear int, SumAssuPerc float8 not null);

create table CommissionRate (CommID serial primary key, ProdID int not null, InsuID int not null, WEFDate date not null,
    PoliYearFrom int, PoliYearTo int, TermFrom int, TermTo int, PPTFrom int, PPTTo int, SumFrom float8, SumTo float8,
    AnnuPremFrom float8, AnnuPremTo float8, AgeFrom int, AgeTo int, PaymMode varchar(20), CommRate float8, TopUpRate float8);

-- A row with neither ProdID nor InsuID is the general rate.
create table ServiceTax (STaxID serial primary key, WEFDate date not null, ProdID int, InsuID int, Rate float8 not null);

create table CommissionRecievable (PoliKey int not null, DueDate date not null, CommPrem float8, CommRate float8, CommAmou float8,
    primary key (PoliKey, DueDate));

create table UlipAdminCharge (AdmiCharID serial primary key, ProdID int not null, CharStarDate date, CharEndDate date,
    Mode varchar(1), PaymMode varchar(20), SumFrom float8, SumTo float8, PremFrom float8, PremTo float8, TermFrom int, TermTo int,
    PPTFrom int, PPTTo int, InitCharFromMont int, InitCharToMont int, InitChar float8, InitCharUnit varchar(1), NotExceTo float8,
    IncrMode varchar(1), IncrRate float8, IncrUnit varchar(1), CharBaseOn varchar(1), AddiChar float8, AddiCharUnit varchar(1));

create table UlipAllocCharge (AlloCharID serial primary key, ProdID int not null, CharStarDate date, CharEndDate date,
    TermFrom int, TermTo int, PPTFrom int, PPTTo int, PremFrom float8, PremTo float8, PoliYearFrom int, PoliYearTo int,
    PaymMode varchar(20), Mode varchar(1), AlloChar float8, Unit varchar(1));

create table UlipMortCharge (MortCharID serial primary key, ProdID int not null, PaymMode varchar(20), TermFrom int, TermTo int,
    PPTFrom int, PPTTo int, CharStarDate date, CharEndDate date, Age int, SumAtRisk int, Unit varchar(1), MaleChar float8, FemaChar float8);

create table UlipMescCharge (MescCharID serial primary key, ProdID int not null, CharStarDate date, CharEndDate date, Charge float8);

create table Fund (FundID int primary key, FundName varchar(100));

create table UlipFundCharge (FundCharID serial primary key, ProdID int not null, FundID int not null,
    CharStarDate date, CharEndDate date, Charges float8);

-- The charges of a product's illustration, in the order SeqNo gives.
create table UlipCalcRule (ProdID int not null, SeqNo int not null, CharID varchar(1) not null, AddServTax boolean not null default false,
    primary key (ProdID, SeqNo));

create table NAV (FundID int not null, NAVDate date not null, NAV float8 not null, UpdaDate timestamp not null default now(),
    primary key (FundID, NAVDate));

create table NAVTicker (UserID int not null, FundID int not null, primary key (UserID, FundID));

create table MembGroup (GroupID int primary key, GroupCode varchar(20) unique, GroupName varchar(100), HeadMembID int);

create table Member (MembID int primary key, GroupID int, MembName varchar(100), MembBirtDate date, Addressing varchar(50));

create table Policy (PoliKey serial primary key, PoliNo varchar(30) not null, InsuID int, ProdID int, MembID int,
    AgenCode varchar(20), PoliStatCode varchar(10), CommDate date, Term int, PremTerm int, PaymMode varchar(1),
    SumAssu float8, BasiPrem float8, IsVMPro boolean not null default false);

-- TranTypeID 3 is a redemption; every other type is a purchase.
create table PoliTran (TranID serial primary key, PoliKey int not null, FundID int, TranDate date not null,
    TranTypeID smallint not null, Amount float8 not null, IsVMPro boolean not null default false);

create table PremDepo (PremDepoID serial primary key, PoliKey int not null, DueDate date not null, Amount float8);

create table CommBill (CommBillID serial primary key, BillCode varchar(20) not null, AgenID int not null);

create sequence NewID;

-- Named settings: BackupPath, BackupNoOfDays, BackupMailIDs, CompanyName, CheckSum, VMProInstalled.
create table AppSetting (SettName varchar(50) primary key, SettValu text);

create table BackupLog (BackupDate timestamp not null);

create table Agency (AgenID int primary key, AgenCode varchar(20), AgenName varchar(100), Address varchar(200));

create table LetterHead (LineNumb int primary key, LineText varchar(200));

create table DBVersion (MajorVer int not null, MinorVer int not null, BuildVer int not null, UpdaDate timestamp not null default now());

create table MinDBVersion (ApplMajorVer int, ApplMinorVer int, ApplBuildVer int, MinMajorVer int, MinMinorVer int, MinBuildVer int,
    primary key (ApplMajorVer, ApplMinorVer, ApplBuildVer));

create table MenuSetting (MenuName varchar(30) primary key, IsVisible boolean not null);

create table ReportSchedule (ScheConfID int primary key, Intimation boolean not null default false, TempScheConf text);

create table Theme (ThemeID int primary key, ThemeName varchar(50), ThemeData text);

create table FlashFile (FlashFileID serial primary key, ApplTypeID int not null, FileName varchar(100));

create table DEForm (DEFormID serial primary key, FormData text);

create table ImportStructure (StructureID int primary key, LastImportDate timestamp);

create table SchemeData (ScheID serial primary key, ScheInfo text, OtheInfo text, LiceType int unique);

create table AddonLicense (AddoLiceID serial primary key, ScheType varchar(30), ScheDeta text, NAVUpto varchar(30));
