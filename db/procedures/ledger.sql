-- Inter-account transfer of clients' balances between main accounts of the ledger.

-- The currency's rate (the value of one unit in the base currency) on the date: the latest rate up to it, else 1.
create or replace function currency_rate(currency int, on_date date) returns numeric language sql stable as $$
    select coalesce((select CurrencyRate_Rate from Master_CurrencyRate
                     where CurrencyRate_CurrencyID = currency and CurrencyRate_Date <= on_date
                     order by CurrencyRate_Date desc limit 1), 1)
$$;

-- First table: one row per client whose balance in the source account at the date passes the start
-- amount on the chosen side (D debit, C credit), with the client's name, sub-account and branch, the
-- balance (positive) and its side (ForCredit for a debit balance), the share that goes to the target
-- and the rest to the residual account (all of it to the target when there is none: 'O'), and the
-- amount to move. Client is a quoted, comma-separated list of client ids, or null for all clients.
-- Second table: the total of the balances, debit positive.
create or replace function SelectInterAccountTransfer(SAccount text, "Date" timestamp, Segment int, CompanyID text,
    Client text, FinYear text, Amount numeric, DrCr text, ActiveCurrency int, TradeCurrency int, TargetCurrency int,
    Portion int, Residualaccount text, TAccount text, out clients refcursor, out total refcursor) language plpgsql as $$
begin
    create temp table iat_rows on commit drop as
    select c.cnt_internalId as sub, c.cnt_firstName as name, c.cnt_branchid as branch, b.balance
    from (select AccountsLedger_SubAccountID sub, sum(AccountsLedger_AmountDr - AccountsLedger_AmountCr) balance
          from Trans_AccountsLedger
          where AccountsLedger_MainAccountID = SAccount and AccountsLedger_CompanyID = CompanyID
            and AccountsLedger_ExchangeSegmentID = Segment and AccountsLedger_TransactionDate <= "Date"
          group by 1) b
    join tbl_master_contact c on c.cnt_internalId = b.sub
    where (Client is null or c.cnt_internalId = any (string_to_array(replace(replace(Client, '''', ''), ' ', ''), ',')))
      and case when DrCr = 'D' then b.balance > 0 and b.balance >= Amount else b.balance < 0 and -b.balance >= Amount end;
    open clients for
        select name as "Client", sub as "SubAccountID", branch as "BranchID", abs(balance) as "SourceBalance",
               case when balance > 0 then 'ForCredit' else 'ForDebit' end as "DrCr",
               round(abs(balance) * case when Residualaccount = 'O' then 100 else Portion end / 100, 2) as "TBalance",
               abs(balance) - round(abs(balance) * case when Residualaccount = 'O' then 100 else Portion end / 100, 2) as "RBalance",
               case when Residualaccount = 'O' then '' else Residualaccount end as "RAccount",
               'Inter Account Transfer of ' || name as "TNarr",
               abs(balance) as "Amount"
        from iat_rows order by name;
    open total for select coalesce(sum(balance), 0) as "Total" from iat_rows;
end $$;

-- One journal voucher per XML row: the amount (Debit for a debit balance, else Credit) leaves the
-- client's sub-account in the source main account; the target main account takes the target's share
-- of it and the residual account the rest, converted into the target currency at the transfer date.
-- Answers the ledger rows written.
create or replace function CreateJVForInterAccountTransfer(clientPayoutData text, CreateUser int, TDate timestamp,
    segmentid int, compID text, "Type" text, ActiveCurrency int, out rows_affected int) language plpgsql as $$
declare
    r record; amount numeric; tshare numeric; rate numeric; voucher text; written int := 0;
begin
    for r in
        select x.* from xmltable('/NewDataSet/Table' passing xmlparse(document clientPayoutData) columns
            CustomerID text path 'CustomerID', FinYear text path 'FinYear', MainAccID text path 'MainAccID',
            Debit numeric path 'Debit', DammyMainAccID text path 'DammyMainAccID', MNarration text path 'MNarration',
            Credit numeric path 'Credit', TargetCurrency int path 'TargetCurrency', TBalance numeric path 'TBalance',
            RBalance numeric path 'RBalance', RAccount text path 'RAccount', TNarr text path 'TNarr') x
    loop
        amount := coalesce(r.Debit, 0) + coalesce(r.Credit, 0);
        continue when amount = 0;
        tshare := case when coalesce(r.RBalance, 0) = 0 or coalesce(r.RAccount, '') = '' then amount
                       else round(amount * r.TBalance / (r.TBalance + r.RBalance), 2) end;
        rate := currency_rate(ActiveCurrency, TDate::date) / currency_rate(r.TargetCurrency, TDate::date);
        voucher := 'IAT' || lpad(nextval('iat_voucher')::text, 8, '0');
        insert into Trans_AccountsLedger (AccountsLedger_TransactionDate, AccountsLedger_MainAccountID, AccountsLedger_SubAccountID,
            AccountsLedger_AmountDr, AccountsLedger_AmountCr, AccountsLedger_ExchangeSegmentID, AccountsLedger_CompanyID,
            AccountsLedger_FinYear, AccountsLedger_CurrencyID, AccountsLedger_TransactionType, AccountsLedger_TransactionReferenceID,
            AccountsLedger_Narration, AccountsLedger_CreateUser)
        select TDate, e.main, r.CustomerID, case when r.Debit > 0 then e.dr else e.cr end, case when r.Debit > 0 then e.cr else e.dr end,
               segmentid, compID, r.FinYear, e.currency, 'JV', voucher, e.narration, CreateUser
        from (values (r.MainAccID, 0, amount, ActiveCurrency, r.MNarration),
                     (r.DammyMainAccID, round(tshare * rate, 2), 0, r.TargetCurrency, coalesce(nullif(r.TNarr, ''), r.MNarration)),
                     (r.RAccount, round((amount - tshare) * rate, 2), 0, r.TargetCurrency, r.MNarration))
             as e(main, dr, cr, currency, narration)
        where e.main <> '' and e.dr + e.cr > 0;
        get diagnostics rows_affected = row_count;
        written := written + rows_affected;
    end loop;
    rows_affected := written;
end $$;
create sequence if not exists iat_voucher;
