-- Just enough master data to sign in and open every page.
insert into tbl_master_company values ('COR0000001', 'Sample Broking Ltd');
insert into tbl_master_segment values (1, 'NSE-CM'), (2, 'CDSL'), (3, 'NSDL');
insert into tbl_master_Exchange values ('EXC0000001', 'NSE');
insert into tbl_master_companyExchange values
    (1, 'COR0000001', 'EXC0000001', 'CM', 'NSE-CM', '13579'),
    (2, 'COR0000001', null, 'DP', 'CDSL', '12033200'),
    (3, 'COR0000001', null, 'DP', 'NSDL', 'IN300126');
insert into tbl_master_branch values (1, 'Head Office', null), (2, 'City Branch', 1);
insert into tbl_master_user values (1, 'admin', 1, 'A');
insert into tbl_trans_Lastsegment values (1, 'COR0000001', 1), (1, 'COR0000001', 2), (1, 'COR0000001', 3);
insert into Master_Currency values (1, 'Indian Rupee', 'INR'), (2, 'US Dollar', 'USD');
insert into Master_MainAccount values
    ('SYSTM00001', 'Clients - Trading Account', 'Customers'),
    ('SYSTM00002', 'Clients - Margin Deposit', 'Customers'),
    ('SYSTM00042', 'CDSL Clients', 'DP Clients'),
    ('SYSTM00043', 'NSDL Clients', 'DP Clients');
insert into tbl_trans_menu (mnu_menuName, mnu_menuLink, mnu_segmentid)
select p.name, '../management/' || p.page, seg_id
from (values ('Welcome Letter', 'frm_WelcomeLetter.aspx'),
             ('CDSL Client', 'CdslClient_general.aspx'),
             ('Unreconciled Demat Transactions', 'frm_UnreconciledDematTransactions_Show.aspx'),
             ('Issue Slip Books', 'frm_IssueSlipBooks.aspx'),
             ('Issue Slip Books (DP)', 'frm_IssueSlipBooks1.aspx'),
             ('Cancel Slip', 'frm_CancelSlip.aspx'),
             ('Demat Batches', 'batch_cancel_nsecm.aspx'),
             ('Arbitrage Rates', 'frm_ArbitrageRates_Int.aspx'),
             ('Inter Account Transfer', 'InterAccountTransfer.aspx'),
             ('Pledge Transactions', 'PledgeTransactions.aspx'),
             ('Trade Import', 'Tradesiframe.aspx')) as p(name, page)
cross join tbl_master_segment order by seg_id, p.page;
