// The slip book issue pages: the boxes that GetContactName fills, the issue and the signature grid.

function $id(id) { return document.getElementById(id); }

function PageLoad() {
    $id('trSign').style.display = 'none';
    $id('txtAccount').focus();
}

// No rows for the account: the signature part stays hidden.
function PageLoad1() {
    $id('trSign').style.display = 'none';
}

function AfterShowClickView_IfSlipExist() {
    $id('trSign').style.display = '';
}

function ReceiveServerData(rValue) { }

// dpid~slipType~series~mode~slipFrom~slipTo~bookFrom~bookTo
function SlipArgument(mode) {
    return [$id('ddlDPID').value, $id('ddlSlipType').value, $id('txtSeries').value, mode,
        $id('txtSlipFrom').value, $id('txtSlipTo').value, $id('txtBookNoFrom').value, $id('txtBookNoTo').value].join('~');
}

// After the series or slip type: the next free slip and its book.
function NextSlip() {
    PageMethods.GetContactName(SlipArgument('pre'), function (r) {
        var v = r.split(',');
        $id('txtSlipFrom').value = v[1];
        $id('txtBookNoFrom').value = v[2];
    });
}

// After a slip range: its books and their count.
function BooksOfSlips() {
    if ($id('txtSlipFrom').value == '' || $id('txtSlipTo').value == '') return;
    PageMethods.GetContactName(SlipArgument('slip'), function (r) {
        var v = r.split(',');
        $id('txtBookNoFrom').value = v[1];
        $id('txtBookNoTo').value = v[2];
        $id('txtTotalBook').value = v.length > 3 ? v[3] : (v[1] == '' ? '' : v[2] - v[1] + 1);
    });
}

// After a book range: its slips.
function SlipsOfBooks() {
    if ($id('txtBookNoFrom').value == '' || $id('txtBookNoTo').value == '') return;
    PageMethods.GetContactName(SlipArgument('book'), function (r) {
        var v = r.split(',');
        $id('txtSlipFrom').value = v[1];
        $id('txtSlipTo').value = v[2];
        $id('txtTotalBook').value = $id('txtBookNoTo').value - $id('txtBookNoFrom').value + 1;
    });
}

function IssueSlips() {
    if ($id('txtAccount_hidden').value == '' || $id('txtAccount_hidden').value == 'No Record Found') {
        alert('Please select an account.');
        return;
    }
    ASPxComboBox1.PerformCallback('issue');
}

function IssueEnd(s) {
    var at = s.cpDataExists.indexOf(',');
    $id('lblStatus').innerHTML = s.cpDataExists.substring(at + 1);
    if (s.cpDataExists.substring(0, at) == '1') NextSlip();
}

// The grid keeps the last callback's cp... values: clear them, so that SignEnd sees only this answer's.
function ShowSign() {
    delete gridSign.cpBenID; delete gridSign.cpTranDateValue; delete gridSign.cpLedgerBalance;
    gridSign.PerformCallback('show');
}

function SignEnd(s) {
    if (s.cpBenID === undefined) { PageLoad1(); alert('Record Not Exist'); return; }
    AfterShowClickView_IfSlipExist();
    $id('lblBenID').innerHTML = s.cpBenID;
    $id('lblTranDate').innerHTML = s.cpTranDateValue;
    $id('lblLedgerBalance').innerHTML = s.cpLedgerBalance;
}
