-- DP slip books: the stock, issuing slips to accounts, and what the issue pages show.
-- A SlipNoPrefix of '!' (or none) means "no series".

create or replace function slip_series(prefix text) returns text language sql immutable as
$$ select nullif(nullif(trim(prefix), ''), '!') $$;

-- The stock rows of a DP id, slip type and series, with the slips each book holds.
create or replace function slip_stock(dpid text, sliptype text, prefix text)
returns table (bookfrom int, bookto int, slipfrom int, slipto int, perbook int) language sql stable as $$
    select DPSlipsStock_BookFrom, DPSlipsStock_BookTo, DPSlipsStock_SlipFrom, DPSlipsStock_SlipTo,
           (DPSlipsStock_SlipTo - DPSlipsStock_SlipFrom + 1) / (DPSlipsStock_BookTo - DPSlipsStock_BookFrom + 1)
    from Master_DPSlipsStock
    where DPSlipsStock_DPID = dpid and DPSlipsStock_SlipType = sliptype
      and DPSlipsStock_SlipNoPrefix is not distinct from slip_series(prefix)
$$;

-- The first slip of the stock not issued yet, and its book.
create or replace function ShowNxtSlip(DpId text, SlipType text, SlipNoPrefix text)
returns table ("DPSlipsStock_SlipFrom" int, "DPSlipsStock_BookFrom" int) language sql stable as $$
    select n, s.bookfrom + (n - s.slipfrom) / s.perbook
    from slip_stock(DpId, SlipType, SlipNoPrefix) s, generate_series(s.slipfrom, s.slipto) n
    where not exists (select 1 from Master_DPSlipsIssue
                      where DPSlipsIssue_DPID = DpId and DPSlipsIssue_SlipType = SlipType
                        and DPSlipsIssue_SlipNoPrefix is not distinct from slip_series(SlipNoPrefix) and DPSlipsIssue_SlipNo = n)
    order by n limit 1
$$;

-- The books that hold a slip range, and how many they are.
create or replace function ShowBook(DpId text, SlipType text, SlipNoPrefix text, SlipFrom int, SlipTo int)
returns table (bookfrom int, bookto int, "TotalBooks" int) language sql stable as $$
    select b.f, b.t, b.t - b.f + 1
    from (select min(s.bookfrom + (n - s.slipfrom) / s.perbook) f, max(s.bookfrom + (n - s.slipfrom) / s.perbook) t
          from slip_stock(DpId, SlipType, SlipNoPrefix) s, generate_series(s.slipfrom, s.slipto) n
          where n between ShowBook.SlipFrom and ShowBook.SlipTo) b
    where b.f is not null
$$;

-- The slips of a book range: a status, the first and the last slip.
create or replace function cdslAssignSlips(DpId text, SlipType text, SlipNoPrefix text, BookFrom int, BookTo int)
returns table ("Status" int, "SlipFrom" int, "SlipTo" int) language sql stable as $$
    select case when min(n) is null then 0 else 1 end, min(n), max(n)
    from slip_stock(DpId, SlipType, SlipNoPrefix) s, generate_series(s.slipfrom, s.slipto) n
    where s.bookfrom + (n - s.slipfrom) / s.perbook between cdslAssignSlips.BookFrom and cdslAssignSlips.BookTo
$$;

-- Issues the slips SlipNoFrom..SlipNoTo of the stock to the account. Answers a status (1 issued, 0 not)
-- and a message; slips outside the stock or already issued are refused.
create or replace function insertMaster_DPSlipsStockIssue(DpId text, SlipType text, Account text, Poa text,
    IssueDate date, SlipNoFrom int, SlipNoTo int, "user" int, SlipNoPrefix text default null,
    BookNoFrom int default null, BookNoTo int default null, TotalNoOfBooks int default null,
    Remarks text default null, IsLoosed text default null, DisFormat text default null)
returns table ("Status" int, "Message" text) language plpgsql as $$
declare
    missing int; taken text;
begin
    if SlipNoTo < SlipNoFrom then
        return query select 0, 'Slip range is not valid.'; return;
    end if;
    select count(*) into missing from generate_series(SlipNoFrom, SlipNoTo) n
    where not exists (select 1 from slip_stock(DpId, SlipType, SlipNoPrefix) s where n between s.slipfrom and s.slipto);
    if missing > 0 then
        return query select 0, 'Slips ' || SlipNoFrom || ' to ' || SlipNoTo || ' are not in the stock.'; return;
    end if;
    select string_agg(DPSlipsIssue_SlipNo::text, ',' order by DPSlipsIssue_SlipNo) into taken from Master_DPSlipsIssue
    where DPSlipsIssue_DPID = DpId and DPSlipsIssue_SlipType = SlipType
      and DPSlipsIssue_SlipNoPrefix is not distinct from slip_series(SlipNoPrefix)
      and DPSlipsIssue_SlipNo between SlipNoFrom and SlipNoTo;
    if taken is not null then
        return query select 0, 'Slips already issued: ' || taken; return;
    end if;
    insert into Master_DPSlipsIssue (DPSlipsIssue_DPID, DPSlipsIssue_SlipType, DPSlipsIssue_SlipNoPrefix, DPSlipsIssue_SlipNo,
        DPSlipsIssue_BookNo, DPSlipsIssue_AccountID, DPSlipsIssue_POA, DPSlipsIssue_IsLoose, DPSlipsIssue_DisFormat,
        DPSlipsIssue_IssueDate, DPSlipsIssue_Remarks, DPSlipsIssue_CreateUser)
    select DpId, SlipType, slip_series(SlipNoPrefix), n, s.bookfrom + (n - s.slipfrom) / s.perbook, Account, Poa,
           IsLoosed, DisFormat, IssueDate, Remarks, "user"
    from slip_stock(DpId, SlipType, SlipNoPrefix) s, generate_series(s.slipfrom, s.slipto) n
    where n between SlipNoFrom and SlipNoTo;
    return query select 1, 'Slips ' || SlipNoFrom || ' to ' || SlipNoTo || ' issued successfully.';
end $$;

-- The account's rows for the signature grid: ID its ledger sub-account, its name, its last ledger
-- transaction's date and its signature. dp is CDSL (AccountID the BOID) or NSDL (the client id).
create or replace function sp_Fetch_doublecapture_EnteredSlipDetailByID(dp text, dpId int, slipType text, AccountID text, usertype text)
returns table ("ID" text, "AccName" text, "LastTransDate" text, "Signature" text) language sql stable as $$
    select c.id, c.name,
           (select to_char(max(AccountsLedger_TransactionDate), 'DD-MM-YYYY') from Trans_AccountsLedger
            where AccountsLedger_SubAccountID = c.id and AccountsLedger_ExchangeSegmentID = dpId),
           c.sign
    from (select cdslclients_boid id, cdslclients_FirstHolderName name, cdslclients_Signature sign
          from master_cdslclients where dp = 'CDSL' and cdslclients_boid = AccountID
          union all
          select NsdlClients_BenAccountID, NsdlClients_BenFirstHolderName, NsdlClients_Signature
          from master_nsdlclients where dp = 'NSDL' and NsdlClients_BenAccountID = AccountID) c
$$;

-- Cancels the slips of the range that are issued to the account and unused, keeping the reason.
-- First row's second column: -1 when no slip of the range is issued to the account, 0 when all were
-- cancelled, [x] when some were not; then a row per slip not cancelled: its number and 1 (not issued to
-- this account, or already cancelled), 2 (used) or 0 (partly used).
create or replace function sp_CancelDpSlip(dpid text, benId text, slipType text, slipPrefix text,
    slipFrom int, slipTo int, reason text)
returns table ("SlipNo" text, "Result" text) language plpgsql as $$
declare
    issued int; cancelled int;
begin
    create temp table range_slips on commit drop as
    select n, i.DPSlipsIssue_ID as id, i.DPSlipsIssue_Status as status
    from generate_series(sp_CancelDpSlip.slipFrom, sp_CancelDpSlip.slipTo) n
    left join Master_DPSlipsIssue i on i.DPSlipsIssue_DPID = sp_CancelDpSlip.dpid and i.DPSlipsIssue_SlipType = sp_CancelDpSlip.slipType
        and i.DPSlipsIssue_SlipNoPrefix is not distinct from slip_series(sp_CancelDpSlip.slipPrefix)
        and i.DPSlipsIssue_SlipNo = n and i.DPSlipsIssue_AccountID = sp_CancelDpSlip.benId;
    select count(id) into issued from range_slips;
    if issued = 0 then
        return query select '', '-1'; return;
    end if;
    update Master_DPSlipsIssue set DPSlipsIssue_Status = 'C', DPSlipsIssue_CancelReason = sp_CancelDpSlip.reason
    where DPSlipsIssue_ID in (select id from range_slips where status = 'I');
    get diagnostics cancelled = row_count;
    if cancelled = (select count(*) from range_slips) then
        return query select cancelled::text, '0'; return;
    end if;
    return query select cancelled::text, '[x]';
    return query select coalesce(slip_series(sp_CancelDpSlip.slipPrefix), '') || n,
        case when status = 'U' then '2' when status = 'P' then '0' else '1' end
    from range_slips where status is distinct from 'I' order by n;
end $$;
