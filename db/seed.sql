-- Just enough master data to sign in and open every page.
insert into tbl_master_company values ('COR0000001', 'Sample Broking Ltd');
insert into tbl_master_segment values (1, 'NSE-CM'), (2, 'CDSL'), (3, 'NSDL');
insert into tbl_master_Exchange values ('EXC0000001', 'NSE'), ('EXC0000002', 'CDSL'), ('EXC0000003', 'NSDL');
insert into tbl_master_companyExchange values
    (1, 'COR0000001', 'EXC0000001', 'CM', 'NSE-CM', '13579'),
    (2, 'COR0000001', 'EXC0000002', 'DP', 'CDSL', '12033200'),
    (3, 'COR0000001', 'EXC0000003', 'DP', 'NSDL', 'IN300126');
insert into tbl_master_branch values (1, 'Head Office', null), (2, 'City Branch', 1);
insert into tbl_master_user values (1, 'admin', 1, 'A');
insert into tbl_trans_Lastsegment values (1, 'COR0000001', 1), (1, 'COR0000001', 2), (1, 'COR0000001', 3);
insert into Master_Currency values (1, 'Indian Rupee', 'INR'), (2, 'US Dollar', 'USD');
insert into tbl_trans_menu (mnu_menuName, mnu_menuLink, mnu_segmentid) values
    ('Welcome Letter', '../management/frm_WelcomeLetter.aspx', 1),
    ('Welcome Letter', '../management/frm_WelcomeLetter.aspx', 2),
    ('Welcome Letter', '../management/frm_WelcomeLetter.aspx', 3);
