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
