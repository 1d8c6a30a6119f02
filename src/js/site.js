// Script the pages share.

// Sends the top window to the sign-in page.
function SignOff() {
    window.top.location.href = '../SignIn.aspx';
}

// Fits the hosting frame to the page.
function height() {
    if (window.frameElement)
        window.frameElement.style.height = document.body.scrollHeight + 'px';
}

// The type-ahead list of an account, asset or exchange box: asks the site for the "id;name" rows that
// match the typed letters and offers them under the box; a pick puts the name into the box and the id
// into its <box>_hidden partner, and "No Record Found" goes there when nothing matches.
function CallAjax(box, listName, e, query) {
    var key = e ? (e.keyCode || e.which) : 0;
    if (key == 9 || key == 13 || (key >= 37 && key <= 40)) return;
    var hidden = document.getElementById(box.id + '_hidden');
    var url = '../AjaxList.ashx?list=' + encodeURIComponent(listName) + '&text=' + encodeURIComponent(box.value);
    if (query) url += '&query=' + encodeURIComponent(query);
    var xhr = new XMLHttpRequest();
    xhr.open('GET', url, true);
    xhr.onreadystatechange = function () {
        if (xhr.readyState != 4 || xhr.status != 200) return;
        var rows = xhr.responseText.split('\n').filter(function (r) { return r != ''; });
        var listId = box.id + '_list', list = document.getElementById(listId);
        if (list) list.parentNode.removeChild(list);
        if (hidden) hidden.value = rows.length ? '' : 'No Record Found';
        if (!rows.length) return;
        list = document.createElement('div');
        list.id = listId;
        list.style.cssText = 'position:absolute;background:#fff;border:1px solid #999;z-index:100';
        rows.forEach(function (r) {
            var at = r.indexOf(';'), item = document.createElement('div');
            item.textContent = r.substring(at + 1);
            item.style.cursor = 'pointer';
            item.onmousedown = function () {
                box.value = r.substring(at + 1);
                if (hidden) hidden.value = r.substring(0, at);
                list.parentNode.removeChild(list);
            };
            list.appendChild(item);
        });
        box.parentNode.insertBefore(list, box.nextSibling);
    };
    xhr.send();
}
