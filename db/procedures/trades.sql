-- Trade file imports. Every file procedure of the trade import page reads its file through one
-- import with its own layout; the layouts stand here, one row a procedure. The database server reads
-- the file at FilePath (backslashes read as '/').

create table if not exists trade_file_layouts (
    procedure_name text primary key,
    format text not null,         -- the page's file format(s)
    delimiter text not null,
    header_lines int not null,
    date_format text not null,    -- of the trade date and time field
    f_trade_no int not null, f_symbol int not null, f_series int not null, f_buy_sell int not null,
    f_quantity int not null, f_price int not null, f_client int not null, f_trade_time int not null,
    f_order_no int not null, f_settlement int not null
);
delete from trade_file_layouts;
insert into trade_file_layouts
select p, f, d, h, 'DD Mon YYYY HH24:MI:SS', 1, 2, 3, 4, 5, 6, 7, 8, 9, 10
from (values
    ('Import_TradeNSECM_CSV', '1', ',', 1),
    ('CsvBulkImportTrade', '2, 3', '|', 0),
    ('Import_TradeNSECM_Neat', '4', ',', 0),
    ('SP_INSUP_TradeODIN', '5', ',', 0),
    ('SP_INSUP_TradeNOW', '6', ',', 0),
    ('SP_INSUP_TradeGreek', '7, 9, 10', ',', 0),
    ('SP_INSUP_TradeNOW_OLD', '8', ',', 0),
    ('Import_TradeNSECM_OdinDEF', '11', ',', 0),
    ('Import_TradeNSECM_OldTXT', '12', ',', 0),
    ('Update_NSETrades', '13', ',', 0),
    ('TradeImport_RTSCMCsv', '14', ',', 1),
    ('Import_TradeNSECM_OFS', '15', '|', 0),
    ('Import_TradeNSECM_FTPT', '16', ',', 0),
    ('Import_TradeNSECM_SS', '17', ',', 0),
    ('Import_TradeNSECM_MOSL', '18', ',', 1),
    ('Import_TradeNSECM_JMTxt', '19', ',', 0),
    ('Import_TradeNSECM_BB', '20', '|', 0),
    ('Import_TradeNSECM_Influx', '21', ',', 0),
    ('Tradeimport_NseCMAtin', '22', ',', 0),
    ('Tradeimport_NseCMBLITZ', '23', ',', 0),
    ('Import_NSETrades_WinTrade', '24', ',', 0),
    ('Import_TradeNSECM_Other', '25', ',', 0)) as v(p, f, d, h);

-- The trades of a file, in the layout of the procedure that reads it.
create or replace function read_trade_file(procedure_name text, file_path text)
returns table (trade_no text, symbol text, series text, buy_sell text, quantity numeric, price numeric,
    client text, trade_time timestamp, order_no text, settlement text) language sql stable as $$
    select trim(f[l.f_trade_no]), trim(f[l.f_symbol]), trim(f[l.f_series]), upper(trim(f[l.f_buy_sell])),
           trim(f[l.f_quantity])::numeric, trim(f[l.f_price])::numeric, trim(f[l.f_client]),
           to_timestamp(trim(f[l.f_trade_time]), l.date_format)::timestamp, trim(f[l.f_order_no]), trim(f[l.f_settlement])
    from trade_file_layouts l,
         regexp_split_to_table(pg_read_file(replace(file_path, '\', '/')), E'\r?\n') with ordinality as t(line, n),
         string_to_array(line, l.delimiter) f
    where lower(l.procedure_name) = lower(read_trade_file.procedure_name) and n > l.header_lines and trim(line) <> ''
$$;

-- The lock and expiry checks of a file's trade times: a time that can't be read stops the file, the earliest
-- date is checked against the lock date and the latest against the expiry date. The message that stops the import, or null.
create or replace function trade_lock_message(times timestamp[], LckTradeDate date, ExpireDate date) returns text language sql immutable as $$
    select case when array_position(times, null) is not null then 'A trade of the file has no readable date and time: the file can not be imported.'
                when min(t)::date <= LckTradeDate then 'Trades up to ' || to_char(LckTradeDate, 'DD-MM-YYYY') || ' are locked: the trades of '
                                                     || to_char(min(t), 'DD-MM-YYYY') || ' can not be imported.'
                when max(t)::date > ExpireDate or ExpireDate is null then 'The product has expired: trades after '
                                                     || coalesce(to_char(ExpireDate, 'DD-MM-YYYY'), '-') || ' can not be imported.' end
    from unnest(times) t
$$;

create or replace function trade_series(series text) returns text language sql immutable as
$$ select case when series in ('BE', 'BT', 'IL', 'RL') then 'EQ' else series end $$;

-- The product of a symbol and series.
create or replace function trade_product(symbol text, series text) returns int language sql stable as $$
    select p.Products_ID from Master_Products p join Master_Equity e on e.Equity_ProductID = p.Products_ID
    where p.Products_ShortName = symbol and e.Equity_Series = trade_series(series) limit 1
$$;

-- The three tables of an import: the client codes not found among clients, one row per settlement
-- with its buy, sell and net obligation, and the trade date.
create or replace function trade_import_answer(ExcSegmt int, CompanyID text, trade_date date,
    out clients refcursor, out summary refcursor, out tradedate refcursor) language plpgsql as $$
begin
    open clients for
        select distinct t.ExchangeTrades_CustomerUCC as "ExchangeTrades_CustomerUCC" from Trans_ExchangeTrades t
        where t.ExchangeTrades_Segment = ExcSegmt and t.ExchangeTrades_CompanyID = CompanyID
          and t.ExchangeTrades_TradeDate::date = trade_date and t.ExchangeTrades_CustomerID is null order by 1;
    open summary for
        select t.ExchangeTrades_SettlementNumber as "Sett.No",
               coalesce((select max(s.Settlements_TypeSuffix) from Master_Settlements s where s.Settlements_Number = t.ExchangeTrades_SettlementNumber), 'N') as "Sett.Type",
               count(*) as "Records",
               sum(case when t.ExchangeTrades_BuySell = 'B' then t.ExchangeTrades_Quantity * t.ExchangeTrades_Price else 0 end) as "Buy Obligation",
               sum(case when t.ExchangeTrades_BuySell = 'S' then t.ExchangeTrades_Quantity * t.ExchangeTrades_Price else 0 end) as "Sell Obligation",
               sum(case when t.ExchangeTrades_BuySell = 'B' then 1 else -1 end * t.ExchangeTrades_Quantity * t.ExchangeTrades_Price) as "Net Obligation"
        from Trans_ExchangeTrades t
        where t.ExchangeTrades_Segment = ExcSegmt and t.ExchangeTrades_CompanyID = CompanyID and t.ExchangeTrades_TradeDate::date = trade_date
        group by t.ExchangeTrades_SettlementNumber order by 1;
    open tradedate for select trade_date::timestamp as "TradeDate";
end $$;

-- Imports a file's trades (or, for CsvBulkImportTrade, what TempTableTrade holds) for the company,
-- segment and user. Before any trade is written: the lock and expiry checks (LockMsg), and the
-- settlement numbers that stand twice in the settlement master (a first table of Settlements_Number).
-- Trades already imported with the same numbers on that date are replaced; replace_day replaces all
-- the day's trades.
create or replace function import_trades(procedure_name text, FilePath text, ModifyUser text, ExcSegmt int, CompanyID text,
    LckTradeDate date, ExpireDate date, replace_day boolean default false,
    out "LockMsg" text, out clients refcursor, out summary refcursor, out tradedate refcursor) language plpgsql as $$
declare
    trade_date date;
begin
    create temp table file_trades on commit drop as
    select * from read_trade_file(procedure_name, FilePath) where lower(procedure_name) <> 'csvbulkimporttrade'
    union all
    select trim(Trd_TradeNumber), trim(Trd_Symbol), trim(Trd_Series), upper(trim(Trd_BuySell)), Trd_Quantity::numeric, Trd_Price::numeric,
           trim(Trd_ClientCode), to_timestamp(trim(Trd_EntryDate), 'DD Mon YYYY HH24:MI:SS')::timestamp, trim(Trd_OrderNumber), trim(Trd_SettlementNumber)
    from TempTableTrade where lower(procedure_name) = 'csvbulkimporttrade';
    select min(trade_time)::date into trade_date from file_trades;
    "LockMsg" := trade_lock_message(array(select trade_time from file_trades), LckTradeDate, ExpireDate);
    if "LockMsg" is not null then return; end if;
    if exists (select 1 from Master_Settlements where Settlements_Number in (select settlement from file_trades)
               group by Settlements_Number having count(*) > 1) then
        open clients for select Settlements_Number as "Settlements_Number" from Master_Settlements
            where Settlements_Number in (select settlement from file_trades) group by Settlements_Number having count(*) > 1;
        return;
    end if;
    delete from Trans_ExchangeTrades where ExchangeTrades_Segment = ExcSegmt and ExchangeTrades_CompanyID = CompanyID
        and ExchangeTrades_TradeDate::date = trade_date and (replace_day or ExchangeTrades_TradeNumber in (select trade_no from file_trades));
    insert into Trans_ExchangeTrades (ExchangeTrades_CompanyID, ExchangeTrades_Segment, ExchangeTrades_TradeNumber, ExchangeTrades_SecuritySymbol,
        ExchangeTrades_SecuritySeries, ExchangeTrades_BuySell, ExchangeTrades_Quantity, ExchangeTrades_Price, ExchangeTrades_CustomerUCC,
        ExchangeTrades_CustomerID, ExchangeTrades_TradeDate, ExchangeTrades_OrderNumber, ExchangeTrades_SettlementNumber,
        ExchangeTrades_ProductID, ExchangeTrades_ModifyUser)
    select CompanyID, ExcSegmt, f.trade_no, f.symbol, f.series, case when f.buy_sell in ('1', 'B', 'BUY') then 'B' else 'S' end,
           f.quantity, f.price, f.client, (select c.cnt_internalId from tbl_master_contact c where c.cnt_UCC = f.client limit 1),
           f.trade_time, f.order_no, f.settlement, trade_product(f.symbol, f.series), ModifyUser
    from file_trades f;
    select * into clients, summary, tradedate from trade_import_answer(ExcSegmt, CompanyID, trade_date);
end $$;

-- One procedure a layout that imports (the page passes the same six arguments to each).
do $$
declare l record;
begin
    for l in select procedure_name from trade_file_layouts
             where procedure_name not in ('CsvBulkImportTrade', 'Update_NSETrades', 'SP_INSUP_TradeODIN', 'SP_INSUP_TradeNOW_OLD') loop
        execute format('create or replace function %s(ModifyUser text, ExcSegmt int, FilePath text, ExchangeTrades_CompanyID text,'
            || ' LckTradeDate date, ExpireDate date, out "LockMsg" text, out clients refcursor, out summary refcursor, out tradedate refcursor)'
            || ' language sql as $f$ select * from import_trades(%L, FilePath, ModifyUser, ExcSegmt, ExchangeTrades_CompanyID, LckTradeDate, ExpireDate) $f$',
            lower(l.procedure_name), l.procedure_name);
    end loop;
end $$;

-- Formats 2 and 3: the file goes into TempTableTrade first (with its entry date), then SP_INSUP_Trade imports it.
create or replace function CsvBulkImportTrade(FilePath text, TempTableName text) returns void language plpgsql as $$
begin
    delete from TempTableTrade;
    insert into TempTableTrade select trade_no, f[2], f[3], f[4], f[5], f[6], f[7], f[8], f[9], f[10]
    from (select trim(fields[1]) trade_no, fields f
          from trade_file_layouts l,
               regexp_split_to_table(pg_read_file(replace(FilePath, '\', '/')), E'\r?\n') with ordinality as t(line, n),
               string_to_array(line, l.delimiter) fields
          where l.procedure_name = 'CsvBulkImportTrade' and n > l.header_lines and trim(line) <> '') x;
end $$;

create or replace function SP_INSUP_Trade(ModifyUser text, ExcSegmt int, ExchangeTrades_CompanyID text, LckTradeDate date, ExpireDate date,
    out "LockMsg" text, out clients refcursor, out summary refcursor, out tradedate refcursor) language sql as $$
    select * from import_trades('CsvBulkImportTrade', null, ModifyUser, ExcSegmt, ExchangeTrades_CompanyID, LckTradeDate, ExpireDate)
$$;

-- Format 13: a modification file changes the client, side, quantity and price of trades already imported.
create or replace function Update_NSETrades(ModifyUser text, ExcSegmt int, FilePath text, ExchangeTrades_CompanyID text,
    LckTradeDate date, ExpireDate date, out "LockMsg" text, out clients refcursor, out summary refcursor, out tradedate refcursor)
language plpgsql as $$
declare
    trade_date date;
begin
    create temp table file_trades on commit drop as select * from read_trade_file('Update_NSETrades', FilePath);
    select min(trade_time)::date into trade_date from file_trades;
    "LockMsg" := trade_lock_message(array(select trade_time from file_trades), LckTradeDate, ExpireDate);
    if "LockMsg" is not null then return; end if;
    update Trans_ExchangeTrades t set ExchangeTrades_CustomerUCC = f.client,
        ExchangeTrades_CustomerID = (select c.cnt_internalId from tbl_master_contact c where c.cnt_UCC = f.client limit 1),
        ExchangeTrades_BuySell = case when f.buy_sell in ('1', 'B', 'BUY') then 'B' else 'S' end,
        ExchangeTrades_Quantity = f.quantity, ExchangeTrades_Price = f.price, ExchangeTrades_ModifyUser = Update_NSETrades.ModifyUser
    from file_trades f
    where t.ExchangeTrades_TradeNumber = f.trade_no and t.ExchangeTrades_TradeDate::date = f.trade_time::date
      and t.ExchangeTrades_Segment = ExcSegmt and t.ExchangeTrades_CompanyID = Update_NSETrades.ExchangeTrades_CompanyID;
    select * into clients, summary, tradedate from trade_import_answer(ExcSegmt, Update_NSETrades.ExchangeTrades_CompanyID, trade_date);
end $$;

-- Format 5 (ODIN): the check answers the lock or expiry message, else how many trades of the file's date
-- are already imported; then the modify (the day's trades replaced) or insert procedure, and the date.
create or replace function SP_INSUP_TradeODINCHECK(Module text, ModifyUser text, ExcSegmt int, FilePath text, ExchangeTrades_CompanyID text,
    LckTradeDate date, ExpireDate date, out "LockMsg" text, out imported refcursor) language plpgsql as $$
declare
    times timestamp[] := array(select trade_time from read_trade_file('SP_INSUP_TradeODIN', FilePath));
begin
    "LockMsg" := trade_lock_message(times, LckTradeDate, ExpireDate);
    if "LockMsg" is not null then return; end if;
    open imported for select count(*) as "Imported" from Trans_ExchangeTrades t
        where t.ExchangeTrades_Segment = ExcSegmt and t.ExchangeTrades_CompanyID = SP_INSUP_TradeODINCHECK.ExchangeTrades_CompanyID
          and t.ExchangeTrades_TradeDate::date = (select min(d)::date from unnest(times) d);
end $$;

create or replace function SP_INSUP_TradeODIN(Module text, ModifyUser text, ExcSegmt int, FilePath text, ExchangeTrades_CompanyID text,
    LckTradeDate date, ExpireDate date) returns table ("LockMsg" text) language sql as $$
    select "LockMsg" from import_trades('SP_INSUP_TradeODIN', FilePath, ModifyUser, ExcSegmt, ExchangeTrades_CompanyID, LckTradeDate, ExpireDate)
$$;

create or replace function SP_INSUP_TradeODINMODIFIED(Module text, ModifyUser text, ExcSegmt int, FilePath text, ExchangeTrades_CompanyID text,
    LckTradeDate date, ExpireDate date) returns table ("LockMsg" text) language sql as $$
    select "LockMsg" from import_trades('SP_INSUP_TradeODIN', FilePath, ModifyUser, ExcSegmt, ExchangeTrades_CompanyID, LckTradeDate, ExpireDate, true)
$$;

create or replace function trade_file_date(procedure_name text, FilePath text) returns table ("TradeDate" timestamp) language sql stable as $$
    select min(trade_time)::date::timestamp from read_trade_file(procedure_name, FilePath)
$$;

create or replace function SP_INSUP_TradeODINDATE(Module text, FilePath text) returns table ("TradeDate" timestamp) language sql stable as
$$ select * from trade_file_date('SP_INSUP_TradeODIN', FilePath) $$;

create or replace function SP_INSUP_TradeODINMODIFIEDDATE(Module text, FilePath text) returns table ("TradeDate" timestamp) language sql stable as
$$ select * from trade_file_date('SP_INSUP_TradeODIN', FilePath) $$;

-- Format 8: the old NOW file, and its date.
create or replace function SP_INSUP_TradeNOW_OLD(Module text, ModifyUser text, ExcSegmt int, FilePath text, ExchangeTrades_CompanyID text,
    LckTradeDate date, ExpireDate date, out "LockMsg" text, out clients refcursor, out summary refcursor, out tradedate refcursor) language sql as $$
    select * from import_trades('SP_INSUP_TradeNOW_OLD', FilePath, ModifyUser, ExcSegmt, ExchangeTrades_CompanyID, LckTradeDate, ExpireDate)
$$;

create or replace function SP_INSUP_TradeNOWDATE_OLD(Module text, FilePath text) returns table ("TradeDate" timestamp) language sql stable as
$$ select * from trade_file_date('SP_INSUP_TradeNOW_OLD', FilePath) $$;

-- The imported trades of the segment and company take their clients' NSDL depository details.
create or replace function SP_INSUP_TradeNsdl(Module text, ModifyUser text, ExcSegmt int, ExchangeTrades_CompanyID text, out rows_affected int)
language plpgsql as $$
begin
    update Trans_ExchangeTrades t set ExchangeTrades_DPID = d.dpd_DPID, ExchangeTrades_DPClientID = d.dpd_ClientID
    from tbl_master_contactdpdetails d
    where d.dpd_cntId = t.ExchangeTrades_CustomerID and d.dpd_DepositoryType = 'NSDL'
      and t.ExchangeTrades_Segment = ExcSegmt and t.ExchangeTrades_CompanyID = SP_INSUP_TradeNsdl.ExchangeTrades_CompanyID
      and t.ExchangeTrades_DPID is distinct from d.dpd_DPID;
    get diagnostics rows_affected = row_count;
end $$;

-- SelectNullPId: the symbols and series of the date's trades that match no product.
create or replace function SP_SelectTradeProduct(Module text, Segment int, tradedate date)
returns table (exchangetrades_securitysymbol text, exchangetrades_securityseries text) language sql stable as $$
    select distinct ExchangeTrades_SecuritySymbol, ExchangeTrades_SecuritySeries from Trans_ExchangeTrades
    where ExchangeTrades_Segment = Segment and ExchangeTrades_TradeDate::date = tradedate and ExchangeTrades_ProductID is null
    order by 1, 2
$$;
