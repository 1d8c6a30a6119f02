-- Products from the exchange's security file, for the imported trades that name none.

-- Loads the kept lines of the security file (token|symbol|series|company|ISIN|face value in paise|lot
-- size|listing date and issue start date in seconds from 1980) into TempTableAll.
create or replace function CsvBulkImportPID(FilePath text, TempTableName text) returns void language sql as $$
    delete from TempTableAll;
    insert into TempTableAll
    select trim(f[1]), trim(f[2]), trim(f[3]), trim(f[4]), trim(f[5]), trim(f[6]), trim(f[7]), trim(f[8]), trim(f[9])
    from regexp_split_to_table(pg_read_file(replace(FilePath, '\', '/')), E'\r?\n') as line, string_to_array(line, '|') f
    where trim(line) <> '';
$$;

-- SelectTempTablePid: the loaded lines. InsUpdateMasterProductTxt: adds or updates the product of the
-- symbol and series with its equity details, and gives the segment's trades of them their product.
create or replace function ImportTxtISInData1(Module text, ProductsName text default null, ProductsCompanyID text default null,
    ProductsShortName text default null, Symbol text default null, ISIN_Number text default null, ISIN_FaceValue numeric default null,
    Equity_Series text default null, Equity_TradingLot numeric default null, Equity_ListingDate timestamp default null,
    Equity_TickerCode text default null, Equity_EffectiveDate timestamp default null, Segment text default null,
    tradedate text default null, SegmentId text default null)
returns table ("Symbol" text, "CmpName" text, "ISIN" text, "FaceValue" text, "Series" text, "LotSize" text,
    "ListingDate" text, "Token" text, "IssuseStrtDate" text) language plpgsql as $$
declare
    product int;
begin
    if Module = 'SelectTempTablePid' then
        return query select t.Symbol, t.CmpName, t.ISIN, t.FaceValue, t.Series, t.LotSize, t.ListingDate, t.Token, t.IssuseStrtDate from TempTableAll t;
        return;
    end if;
    select p.Products_ID into product from Master_Products p join Master_Equity e on e.Equity_ProductID = p.Products_ID
    where p.Products_ShortName = ImportTxtISInData1.Symbol and e.Equity_Series = ImportTxtISInData1.Equity_Series;
    if product is null then
        insert into Master_Products (Products_Name, Products_ShortName, Products_ISIN, Products_CompanyID, Products_ExchangeSegmentID)
        values (coalesce(ProductsName, ProductsShortName), ProductsShortName, ISIN_Number, nullif(ProductsCompanyID, '')::int, nullif(SegmentId, '')::int)
        returning Products_ID into product;
        insert into Master_Equity (Equity_ProductID, Equity_Series) values (product, ImportTxtISInData1.Equity_Series);
    else
        update Master_Products set Products_Name = coalesce(ProductsName, Products_Name), Products_ISIN = ISIN_Number,
            Products_CompanyID = nullif(ProductsCompanyID, '')::int where Products_ID = product;
    end if;
    update Master_Equity set Equity_FaceValue = ISIN_FaceValue, Equity_TradingLot = ImportTxtISInData1.Equity_TradingLot,
        Equity_ListingDate = ImportTxtISInData1.Equity_ListingDate, Equity_TickerCode = ImportTxtISInData1.Equity_TickerCode,
        Equity_EffectiveDate = ImportTxtISInData1.Equity_EffectiveDate, Equity_ExchangeSegmentID = nullif(SegmentId, '')::int
    where Equity_ProductID = product;
    update Trans_ExchangeTrades set ExchangeTrades_ProductID = product
    where ExchangeTrades_SecuritySymbol = ImportTxtISInData1.Symbol and trade_series(ExchangeTrades_SecuritySeries) = ImportTxtISInData1.Equity_Series
      and ExchangeTrades_Segment = Segment::int and ExchangeTrades_ProductID is null;
end $$;

-- SelectMaster_Companies: the issuer companies.
create or replace function ImportData(Module text) returns table ("Company_ID" int, "Company_Name" text) language sql stable as
$$ select Company_ID, Company_Name::text from Master_Companies order by Company_ID $$;

-- SelectTempTableBySymbol: the symbol's loaded line, with its company as NAME OF COMPANY.
create or replace function ImportTxtISInData(Module text, symbol text)
returns table ("Symbol" text, "Series" text, "NAME OF COMPANY" text, "ISIN" text) language sql stable as
$$ select t.Symbol, t.Series, t.CmpName, t.ISIN from TempTableAll t where t.Symbol = ImportTxtISInData.symbol limit 1 $$;
