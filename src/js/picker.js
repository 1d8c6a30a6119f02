// Picking clients, scrips, groups or branches with the type-ahead: the picks go to the page's
// server callback as "Kind~id;name,id;name" (CallServer), and its answer to ReceiveServerData.
var pickKind = '', picked = [];

function StartPick(kind) {
    pickKind = kind; picked = [];
    document.getElementById('lblPickKind').innerHTML = kind;
    document.getElementById('lblPicked').innerHTML = '';
    document.getElementById('divPick').style.display = '';
}

function PickQuery() {
    if (pickKind == 'Clients')
        return "select top 10 cnt_internalId, cnt_firstName from tbl_master_contact where cnt_internalId like 'CL%' and cnt_firstName like @text order by cnt_firstName";
    if (pickKind == 'ScripsExchange')
        return "select top 10 Products_ID, rtrim(Products_Name) from Master_Products where Products_Name like @text order by Products_Name";
    if (pickKind == 'Group')
        return "select top 10 gpm_id, gpm_Description from tbl_master_groupmaster where gpm_Type = '"
            + document.getElementById('ddlgrouptype').value.replace(/'/g, "''") + "' and gpm_Description like @text";
    return "select top 10 branch_id, branch_description from tbl_master_branch where branch_description like @text";
}

function AddPick() {
    var box = document.getElementById('txtPick'), id = document.getElementById('txtPick_hidden');
    if (id.value == '' || id.value == 'No Record Found') return;
    picked.push(id.value + ';' + box.value);
    document.getElementById('lblPicked').innerHTML = picked.join(', ');
    box.value = id.value = '';
}

function DonePick() {
    if (picked.length) CallServer(pickKind + '~' + picked.join(','), '');
    document.getElementById('divPick').style.display = 'none';
}
