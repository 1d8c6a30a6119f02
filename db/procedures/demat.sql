-- Procedures over the demat transactions.

-- The exchange segment's demat transactions not yet reconciled: first table one row per customer,
-- second one row per product (ISIN), each with its quantity.
create or replace function sp_Show_Unreconciled_DematTransactions(exchSegId int,
    out customers refcursor, out products refcursor) language plpgsql as $$
begin
    open customers for
        select DematTransactions_CustomerID as "Customer", sum(DematTransactions_Quantity) as "Quantity"
        from trans_demattransactions
        where DematTransactions_ExchangeSegmentID = exchSegId and DematTransactions_IsReconciled = 0
        group by DematTransactions_CustomerID order by 1;
    open products for
        select DematTransactions_ISIN as "ISIN", sum(DematTransactions_Quantity) as "Quantity"
        from trans_demattransactions
        where DematTransactions_ExchangeSegmentID = exchSegId and DematTransactions_IsReconciled = 0
        group by DematTransactions_ISIN order by 1;
end $$;

-- The n-th part (from 1) of the text split at the delimiter.
create or replace function fnSplit(value text, delimiter text, n int) returns text language sql immutable as
$$ select split_part(value, delimiter, n) $$;

-- The type of a batch's transactions: the first word of their remarks when it is POA or DDPI.
create or replace function demat_batch_type(remarks text) returns text language sql immutable as
$$ select case when fnSplit(replace(remarks, ' ', '-'), '-', 1) in ('POA', 'DDPI') then fnSplit(replace(remarks, ' ', '-'), '-', 1) else 'Normal' end $$;

-- The segment's batches exported that day, one row each, with the own account they move from
-- (or, for POA and DDPI batches, to) and the number of their transactions.
create or replace function BatchFetch_Cancel(SegmentID int, ExportDate date)
returns table ("DematTransactions_BatchNumber" text, "DematTransactions_BatchExportDate" timestamp, "OwnAccount" int,
    "AccountName" text, "Transactions" bigint, "Type" text) language sql stable as $$
    select b.batch, b.exported, b.own, rtrim(a.DPACCounts_ShortName), b.n, b.type
    from (select DematTransactions_BatchNumber batch, max(DematTransactions_BatchExportDate) exported,
                 demat_batch_type(DematTransactions_Remarks) type,
                 case when demat_batch_type(DematTransactions_Remarks) = 'Normal' then DematTransactions_ownAccountS else DematTransactions_ownAccountT end own,
                 count(*) n
          from trans_demattransactions
          where DematTransactions_ExchangeSegmentID = SegmentID and DematTransactions_BatchExportDate::date = ExportDate
            and DematTransactions_BatchNumber is not null
          group by 1, 3, 4) b
    left join master_dpaccounts a on a.DPAccounts_ID = b.own
    order by b.exported, b.batch
$$;

-- Which transactions of the batch may be deleted: those not reconciled. First column yes when all
-- may, second their ids; no row when none may.
create or replace function Check_BatchDelete(BatchNo text, ExportDate date)
returns table ("AllowAll" text, "TransactionIds" text) language sql stable as $$
    select case when count(*) filter (where DematTransactions_IsReconciled <> 0) = 0 then 'yes' else 'no' end,
           string_agg(DematTransactions_ID::text, ',' order by DematTransactions_ID) filter (where DematTransactions_IsReconciled = 0)
    from trans_demattransactions
    where DematTransactions_BatchNumber = BatchNo and DematTransactions_BatchExportDate::date = ExportDate
    having count(*) filter (where DematTransactions_IsReconciled = 0) > 0
$$;

-- Deletes the transactions whose ids are listed, comma-separated; answers the rows deleted.
create or replace function DeleteBatch(TransactionIds text, CreateUser int, out rows_affected int) language plpgsql as $$
begin
    delete from trans_demattransactions
    where DematTransactions_ID::text = any (string_to_array(replace(coalesce(TransactionIds, ''), ' ', ''), ','));
    get diagnostics rows_affected = row_count;
end $$;

-- The DP's own accounts for the criteria text its caller builds (a where clause over master_dpaccounts):
-- ID "id~dpid~clientid~type~cmbpid~segment" and the short name.
create or replace function Fetch_AccountName(Criteria text) returns table ("ID" text, "ShortName" text) language plpgsql as $$
begin
    return query execute 'select cast(DPAccounts_ID as varchar) + ''~'' + rtrim(DPACCounts_DPID) + ''~'' + rtrim(DPACCounts_ClientID)'
        || ' + ''~'' + rtrim(DPACCounts_AccountType) + ''~'' + rtrim(isnull(DPACCounts_CMBPID, '''')) + ''~'''
        || ' + rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar), '''')), rtrim(DPACCounts_ShortName)::text'
        || ' from master_dpaccounts ' || Criteria || ' order by DPACCounts_ShortName';
end $$;

-- The holdings of the release-from account (ReleaseAcDetails "id~..."): what demat transactions moved into
-- it less what moved out, per client, scrip and pledge reference, for the chosen clients ('ALL' or a quoted
-- list), scrips ('ALL' or product ids) and branches or groups (GrpType BRANCH or a group type; GrpId 'ALL'
-- or ids). Columns 0 to 8 are what the export renames; the four after them it removes. ClientUcc is the
-- client's UCC, CustomerID the internal id that processing writes.
create or replace function Report_DeliveryProcessing(Finyear text, CompanyID text, Client text, branchhiearchy text,
    Scrip text, GrpId text, GrpType text, ReleaseAcDetails text, SegmentID text default null, PayoutDate text default null,
    "Type" text default null, ActType text default null)
returns table ("GrpName" text, "ClientName" text, "ClientUcc" text, "ScripName" text, "Isin" text, "SegID" text,
    "Reference" text, "ProductID" text, "ReleaseQty" text, "SegName" text, "Quantity" numeric, "OriginalQuantity" numeric, "DpAcId" int, "CustomerID" text)
language sql stable as $$
    with account as (select split_part(ReleaseAcDetails, '~', 1)::int id),
    moves as (
        select DematTransactions_CustomerID cust, DematTransactions_ProductID prod, DematTransactions_ISIN isin,
               DematTransactions_ExchangeSegmentID seg, DematTransactions_Reference ref,
               case when DematTransactions_ownAccountT = (select id from account) then DematTransactions_Quantity else -DematTransactions_Quantity end qty
        from trans_demattransactions
        where (select id from account) in (DematTransactions_ownAccountT, DematTransactions_ownAccountS)
          and DematTransactions_CompanyID = CompanyID),
    holdings as (select cust, prod, isin, seg, ref, sum(qty) qty from moves group by 1, 2, 3, 4, 5 having sum(qty) > 0),
    grouped as (
        select h.*, c.cnt_firstName, c.cnt_UCC, case when GrpType = 'BRANCH' then b.branch_description else g.gpm_Description end grp
        from holdings h
        join tbl_master_contact c on c.cnt_internalId = h.cust
        left join tbl_master_branch b on b.branch_id = c.cnt_branchid
        left join lateral (select gm.gpm_id, gm.gpm_Description from tbl_trans_group tg join tbl_master_groupmaster gm on gm.gpm_id = tg.grp_groupMaster
                           where tg.grp_contactId = h.cust and gm.gpm_Type = GrpType limit 1) g on GrpType <> 'BRANCH'
        where (Client = 'ALL' or h.cust = any (string_to_array(replace(replace(Client, '''', ''), ' ', ''), ',')))
          and (Scrip = 'ALL' or h.prod::text = any (string_to_array(replace(Scrip, ' ', ''), ',')))
          and case when GrpType = 'BRANCH' then
                   c.cnt_branchid::text = any (string_to_array(replace(case when GrpId = 'ALL' then branchhiearchy else GrpId end, ' ', ''), ','))
              else g.gpm_id is not null and (GrpId = 'ALL' or g.gpm_id::text = any (string_to_array(replace(GrpId, ' ', ''), ','))) end)
    select coalesce(g.grp, ''), g.cnt_firstName, g.cnt_UCC, coalesce(rtrim(p.Products_Name), ''), g.isin, g.seg::text,
           coalesce(g.ref, ''), g.prod::text, trim_scale(g.qty)::text, coalesce(s.exch_membershipType, ''),
           g.qty, g.qty, (select id from account), g.cust
    from grouped g
    left join Master_Products p on p.Products_ID = g.prod
    left join tbl_master_companyExchange s on s.exch_internalId = g.seg
    order by 2, 4
$$;

-- One demat transaction per XML row, moving its quantity from the release-from account to the
-- release-to account on the posting date. Answers the rows written.
create or replace function Process_PledgeTransfer(TABLEReport text, Finyear text, CompanyID text, PositingDate timestamp,
    MenuId int, Remarks text, Createuser int, ReleaseFromAcDetails text, ReleaseToAcDetails text, Segmentid int,
    out rows_affected int) language plpgsql as $$
begin
    insert into trans_demattransactions (DematTransactions_Date, DematTransactions_ExchangeSegmentID, DematTransactions_CompanyID,
        DematTransactions_FinYear, DematTransactions_CustomerID, DematTransactions_ISIN, DematTransactions_ProductID,
        DematTransactions_Quantity, DematTransactions_ownAccountS, DematTransactions_ownAccountT, DematTransactions_Remarks,
        DematTransactions_Reference, DematTransactions_CreateUser)
    select PositingDate, coalesce(nullif(x.seg, '')::int, Segmentid), CompanyID, Finyear, x.cust, x.isin, nullif(x.prod, '')::int,
           x.qty, split_part(ReleaseFromAcDetails, '~', 1)::int, split_part(ReleaseToAcDetails, '~', 1)::int,
           Remarks, nullif(x.ref, ''), Createuser
    from xmltable('/NewDataSet/Table' passing xmlparse(document TABLEReport) columns
        cust text path 'CustomerID', prod text path 'Productid', isin text path 'Isin', qty numeric path 'Quantity',
        seg text path 'SegID', ref text path 'Reference') x
    where x.qty > 0;
    get diagnostics rows_affected = row_count;
end $$;
