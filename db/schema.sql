-- The back office's tables, named as the code's SQL names them (unquoted: any case matches).

-- Sign-in: users, companies, their exchange segments, branches, currencies, the menu.
create table tbl_master_user (
    user_id int primary key,
    user_name varchar(100) not null,
    user_branchId int,
    user_EntryProfileType varchar(10)
);
create table tbl_master_company (
    cmp_internalid varchar(20) primary key,
    cmp_Name varchar(200) not null
);
create table tbl_master_segment (
    seg_id int primary key,
    seg_name varchar(50) not null
);
create table tbl_master_Exchange (
    exh_cntId varchar(20) primary key,
    exh_shortName varchar(50)
);
create table tbl_master_companyExchange (
    exch_internalId int primary key,
    exch_compId varchar(20) references tbl_master_company,
    exch_exchId varchar(20),
    exch_segmentId varchar(20),
    exch_membershipType varchar(50),
    exch_TMCode varchar(20)
);
create table tbl_trans_Lastsegment (
    ls_userid int,
    ls_lastCompany varchar(20),
    ls_lastSegment int
);
create table tbl_master_branch (
    branch_id int primary key,
    branch_description varchar(100),
    branch_parentId int
);
create table Master_Currency (
    Currency_InfluxID int primary key,
    Currency_Name varchar(50),
    Currency_Symbol varchar(10)
);
create table tbl_trans_menu (
    mnu_id serial primary key,
    mnu_menuName varchar(100),
    mnu_menuLink varchar(200),
    mnu_segmentid int
);

-- Depository clients.
create table master_cdslclients (
    cdslclients_boid varchar(16) primary key,
    cdslclients_BenAccountNumber varchar(8) not null,
    cdslclients_FirstHolderName varchar(100) not null,
    cdslclients_PAN varchar(10),
    cdslclients_AccountStatus varchar(20),
    cdslclients_OpeningDate date
);

-- Demat transactions: deliveries between clients' and own accounts, batched for export.
create table trans_demattransactions (
    DematTransactions_ID serial primary key,
    DematTransactions_Date timestamp not null,
    DematTransactions_ExchangeSegmentID int,
    DematTransactions_CompanyID varchar(20),
    DematTransactions_FinYear varchar(10),
    DematTransactions_CustomerID varchar(20),
    DematTransactions_ISIN varchar(12),
    DematTransactions_ProductID int,
    DematTransactions_Quantity numeric(18, 4) not null,
    DematTransactions_ownAccountS int,
    DematTransactions_ownAccountT int,
    DematTransactions_BatchNumber varchar(20),
    DematTransactions_BatchExportDate timestamp,
    DematTransactions_Slipnumber varchar(20),
    DematTransactions_Remarks varchar(200),
    DematTransactions_Reference varchar(30),
    DematTransactions_IsReconciled int not null default 0,
    DematTransactions_CreateUser int,
    DematTransactions_CreateDateTime timestamp default localtimestamp
);

create table master_nsdlclients (
    NsdlClients_BenAccountID varchar(8) primary key,
    NsdlClients_DPID varchar(8),
    NsdlClients_BenFirstHolderName varchar(100) not null,
    NsdlClients_Signature varchar(200)
);
alter table master_cdslclients add column cdslclients_Signature varchar(200);

-- The DP's stock of delivery instruction slips: books BookFrom..BookTo holding slips SlipFrom..SlipTo,
-- as many slips in each book, per DP id, slip type and series (SlipNoPrefix, null when none).
create table Master_DPSlipsStock (
    DPSlipsStock_ID serial primary key,
    DPSlipsStock_DPID varchar(16) not null,
    DPSlipsStock_SlipType varchar(10) not null,
    DPSlipsStock_SlipNoPrefix varchar(2),
    DPSlipsStock_BookFrom int not null,
    DPSlipsStock_BookTo int not null,
    DPSlipsStock_SlipFrom int not null,
    DPSlipsStock_SlipTo int not null
);

-- The slips issued to accounts, one row a slip. Status: I issued, U used, P partly used, C cancelled.
create table Master_DPSlipsIssue (
    DPSlipsIssue_ID serial primary key,
    DPSlipsIssue_DPID varchar(16) not null,
    DPSlipsIssue_SlipType varchar(10) not null,
    DPSlipsIssue_SlipNoPrefix varchar(2),
    DPSlipsIssue_SlipNo int not null,
    DPSlipsIssue_BookNo int,
    DPSlipsIssue_AccountID varchar(16) not null,
    DPSlipsIssue_POA varchar(1),
    DPSlipsIssue_IsLoose varchar(1),
    DPSlipsIssue_DisFormat varchar(10),
    DPSlipsIssue_IssueDate date,
    DPSlipsIssue_Status varchar(1) not null default 'I',
    DPSlipsIssue_Remarks varchar(200),
    DPSlipsIssue_CancelReason varchar(200),
    DPSlipsIssue_CreateUser int
);

-- The accounts ledger: debits and credits of sub-accounts within main accounts.
create table Trans_AccountsLedger (
    AccountsLedger_ID serial primary key,
    AccountsLedger_TransactionDate timestamp not null,
    AccountsLedger_MainAccountID varchar(20) not null,
    AccountsLedger_SubAccountID varchar(20),
    AccountsLedger_AmountDr numeric(18, 2) not null default 0,
    AccountsLedger_AmountCr numeric(18, 2) not null default 0,
    AccountsLedger_ExchangeSegmentID int,
    AccountsLedger_CompanyID varchar(20),
    AccountsLedger_FinYear varchar(10),
    AccountsLedger_CurrencyID int,
    AccountsLedger_TransactionType varchar(20),
    AccountsLedger_TransactionReferenceID varchar(30),
    AccountsLedger_Narration varchar(300),
    AccountsLedger_CreateUser int
);

-- The DP's own accounts (pool, margin pledge and re-pledge accounts, ...).
create table master_dpaccounts (
    DPAccounts_ID serial primary key,
    DPACCounts_CompanyID varchar(20),
    DPACCounts_ExchangeSegmentID int,
    DPACCounts_DPID varchar(16),
    DPACCounts_ClientID varchar(16),
    DPACCounts_CMBPID varchar(16),
    DPACCounts_AccountType varchar(20),
    DPACCounts_ShortName varchar(100),
    DpAccounts_IsClosed varchar(1)
);

-- Files exported for the segment, such as the demat batch files in ExportFiles/DematBatch/.
create table trans_exportfiles (
    ExportFiles_ID serial primary key,
    ExportFiles_segment int,
    ExportFiles_BatchNumber varchar(20),
    ExportFiles_type varchar(50),
    ExportFiles_Name varchar(200)
);

-- Exchanges, products (scrips and underlying assets) and inter-exchange arbitrage rates.
create table Master_Exchange (
    Exchange_id serial primary key,
    Exchange_shortname varchar(20) not null,
    Exchange_Name varchar(100)
);
create table Master_Products (
    Products_ID serial primary key,
    Products_Name varchar(200) not null,
    Products_ShortName varchar(50),
    Products_ISIN varchar(12),
    Products_CompanyID int,
    Products_ExchangeSegmentID int
);
create table Master_Equity (
    Equity_ID serial primary key,
    Equity_ProductID int not null references Master_Products,
    Equity_Series varchar(5),
    Equity_FaceValue numeric(18, 4),
    Equity_TradingLot numeric(18, 4),
    Equity_ListingDate timestamp,
    Equity_EffectiveDate timestamp,
    Equity_TickerCode varchar(20),
    Equity_ExchangeSegmentID int
);
create table Trans_IntArbRates (
    IntArbRates_ID serial primary key,
    IntArbRates_Date timestamp not null,
    IntArbRates_AssetID int not null,
    IntArbRates_ExchangeFrom int not null,
    IntArbRates_ExchangeTo int not null,
    IntArbRates_ExpiryFrom timestamp,
    IntArbRates_ExpiryTo timestamp,
    IntArbRates_Rate numeric(18, 4),
    IntArbRates_HChrg numeric(18, 4),
    IntArbRates_Prm numeric(18, 4),
    IntArbRates_FPrm numeric(18, 4),
    IntArbRates_CreateTime timestamp,
    IntArbRates_CreateUser int,
    IntArbRates_ExchangeSegmentID int
);

-- Main accounts of the ledger, currency rates, and the clients with their groups, branches and DP details.
create table Master_MainAccount (
    MainAccount_AccountCode varchar(20) primary key,
    MainAccount_Name varchar(100) not null,
    MainAccount_SubLedgerType varchar(30)
);
create table Master_CurrencyRate (
    CurrencyRate_CurrencyID int not null,
    CurrencyRate_Date date not null,
    CurrencyRate_Rate numeric(18, 6) not null,
    primary key (CurrencyRate_CurrencyID, CurrencyRate_Date)
);
create table tbl_master_contact (
    cnt_internalId varchar(20) primary key,
    cnt_firstName varchar(100) not null,
    cnt_branchid int,
    cnt_UCC varchar(20)
);
create table tbl_master_groupmaster (
    gpm_id serial primary key,
    gpm_Description varchar(100) not null,
    gpm_Type varchar(50) not null
);
create table tbl_trans_group (
    grp_contactId varchar(20) not null,
    grp_groupMaster int not null
);
create table tbl_master_contactdpdetails (
    dpd_cntId varchar(20) not null,
    dpd_POA int not null default 0,
    dpd_DepositoryType varchar(10),
    dpd_DPID varchar(16),
    dpd_ClientID varchar(16)
);

-- Exchange trades imported from trade files, the settlement master, and the table the bulk trade
-- file is loaded into first.
create table Trans_ExchangeTrades (
    ExchangeTrades_ID serial primary key,
    ExchangeTrades_CompanyID varchar(20) not null,
    ExchangeTrades_Segment int not null,
    ExchangeTrades_TradeNumber varchar(30) not null,
    ExchangeTrades_SecuritySymbol varchar(30),
    ExchangeTrades_SecuritySeries varchar(5),
    ExchangeTrades_BuySell varchar(1),
    ExchangeTrades_Quantity numeric(18, 4),
    ExchangeTrades_Price numeric(18, 4),
    ExchangeTrades_CustomerUCC varchar(20),
    ExchangeTrades_CustomerID varchar(20),
    ExchangeTrades_TradeDate timestamp,
    ExchangeTrades_OrderNumber varchar(30),
    ExchangeTrades_SettlementNumber varchar(20),
    ExchangeTrades_ProductID int,
    ExchangeTrades_DPID varchar(16),
    ExchangeTrades_DPClientID varchar(16),
    ExchangeTrades_ModifyUser varchar(20)
);
create table Master_Settlements (
    Settlements_ID serial primary key,
    Settlements_Number varchar(20) not null,
    Settlements_TypeSuffix varchar(2),
    Settlements_ExchangeSegmentID int
);
create table TempTableTrade (
    Trd_TradeNumber text,
    Trd_Symbol text,
    Trd_Series text,
    Trd_BuySell text,
    Trd_Quantity text,
    Trd_Price text,
    Trd_ClientCode text,
    Trd_EntryDate text,
    Trd_OrderNumber text,
    Trd_SettlementNumber text
);

-- Issuer companies, and the lines of the exchange's security file kept for the missing products.
create table Master_Companies (
    Company_ID serial primary key,
    Company_Name varchar(200) not null
);
create table TempTableAll (
    Token text,
    Symbol text,
    Series text,
    CmpName text,
    ISIN text,
    FaceValue text,
    LotSize text,
    ListingDate text,
    IssuseStrtDate text
);
