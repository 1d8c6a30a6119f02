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
