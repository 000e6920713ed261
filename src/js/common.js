// 公用脚本: the client functions the code-behind writes calls to.
// Dialogs open with window.open (no showModalDialog); what a dialog leaves in
// window.returnValue reaches the opener as it is set, for its callback when the dialog closes.
var appRoot = document.currentScript ? document.currentScript.src.replace(/js\/common\.js.*$/, '') : '/';

// 单击行: 记下行的值, 加亮该行
function OnRowClick(grid, hidden, value) {
    var h = document.getElementById(hidden);
    if (h) h.value = value;
    var g = document.getElementById(grid), e = window.event;
    if (!g || !e) return;
    for (var i = 0; i < g.rows.length; i++) g.rows[i].style.backgroundColor = '';
    var tr = e.target;
    while (tr && tr.tagName != 'TR') tr = tr.parentNode;
    if (tr) tr.style.backgroundColor = '#c0d8f0';
}

// 单击行并在另一框架打开页面
function OnTRClick(grid, index, mode, frame, url) {
    var e = window.event, tr = e ? e.target : null;
    while (tr && tr.tagName != 'TR') tr = tr.parentNode;
    OnRowClick(grid, index, tr ? tr.rowIndex : '');
    if (mode && document.getElementById(mode)) document.getElementById(mode).value = '';
    if (frame) frame.location = url;
}

// 打开对话框; onclose: 关闭后调用的函数(参数为 returnValue), 或要转到的页面
function OpenModal(url, w, h, onclose) {
    var win = window.open(url, '_blank', 'width=' + parseInt(w || 700) + ',height=' + parseInt(h || 500) + ',resizable=yes,scrollbars=yes');
    window.dialogReturn = undefined;
    var timer = setInterval(function () {
        if (win && !win.closed) return;
        clearInterval(timer);
        if (typeof onclose == 'function') onclose(window.dialogReturn);
        else if (onclose) window.location = onclose;
        else window.location = window.location.href;
    }, 300);
}

// 通过 ShowModal.aspx 打开 aspx/ 下的页面 ('~' 代替 '&')
function ShowModal(url, w, h, onclose) {
    OpenModal(appRoot + 'aspx/ShowModal.aspx?url=' + url, w, h, onclose);
}

// 双击行: Ondbclk(url,id[,w,h,returnPage]); 统计页 Ondbclk(url,perid[,hd]) 另带年月 date1
function Ondbclk(url, id, w, h, returnPage) {
    if (url.indexOf('tj/') == 0) {
        url += '?perid=' + id + (w ? '~hd=' + w : '') + '~date1=' + document.getElementById('txtsdate').value;
        w = null;
    } else if (id != null) url += (url.indexOf('?') < 0 ? '?' : '~') + 'id=' + id;
    ShowModal(url, w, h, returnPage);
}

// 对话框里的页面: returnValue 一经设置即交给打开它的窗口
(function (value) {
    Object.defineProperty(window, 'returnValue', { configurable: true, get: function () { return value; }, set: function (v) {
        value = v;
        if (window.top.opener) window.top.opener.dialogReturn = v;
    } });
})();
