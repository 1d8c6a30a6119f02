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
    DematTransactions_ownAccountS varchar(30),
    DematTransactions_ownAccountT varchar(30),
    DematTransactions_BatchNumber varchar(20),
    DematTransactions_BatchExportDate timestamp,
    DematTransactions_Slipnumber varchar(20),
    DematTransactions_Remarks varchar(200),
    DematTransactions_IsReconciled int not null default 0,
    DematTransactions_CreateUser int,
    DematTransactions_CreateDateTime timestamp default localtimestamp
);
