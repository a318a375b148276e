<%-- The connectors page: lists, saves, deletes, starts and stops the Find service's connectors through the page methods. --%>
<%@ Page Language="C#" AutoEventWireup="true" Inherits="Jallavik.Cms.Find.Web.EPiServerFind.CrawlExternalSite" %>
<!DOCTYPE html>
<html>
<head>
    <title><%: Labels["crawlTitle"] %></title>
</head>
<body>
    <form id="form1" runat="server" onsubmit="save(); return false;">
        <h1><%: Labels["crawlTitle"] %></h1>
        <div id="message"></div>
        <table id="connectors"><tr><th><%: Labels["name"] %></th><th><%: Labels["type"] %></th><th><%: Labels["status"] %></th><th></th></tr></table>
        <h2><%: Labels["addConnector"] %></h2>
        <input type="hidden" id="id" />
        <p><label><%: Labels["name"] %> <input id="name" /></label>
            <label><%: Labels["type"] %> <select id="type"><option value="crawler"><%: Labels["crawler"] %></option><option value="rss_atom"><%: Labels["rss_atom"] %></option></select></label></p>
        <p><label><%: Labels["startUrl"] %><br /><textarea id="starting_urls"></textarea></label></p>
        <p><label><%: Labels["feedUrl"] %><br /><textarea id="feed_urls"></textarea></label></p>
        <p><label><%: Labels["pathIncludedWhenCrawling"] %><br /><textarea id="included_crawl_patterns"></textarea></label></p>
        <p><label><%: Labels["pathExcludedWhenCrawling"] %><br /><textarea id="excluded_crawl_patterns"></textarea></label></p>
        <p><label><%: Labels["pathExcludedWhenIndexing"] %><br /><textarea id="excluded_index_patterns"></textarea></label></p>
        <p><label><%: Labels["excludeMediaTypes"] %><br /><textarea id="excluded_mime_type_patterns"></textarea></label></p>
        <p><label><%: Labels["excludeQueryParameters"] %><br /><textarea id="remove_query_args"></textarea></label></p>
        <p><label><%: Labels["schedule"] %> (cron) <input id="cron" /></label> <%: Labels["scheduleLocalTimeWarning"] %></p>
        <p><button type="submit"><%: Labels["saveConnector"] %></button> <button type="button" onclick="edit({})"><%: Labels["cancel"] %></button></p>
    </form>
    <script>
        var labels = <%= Newtonsoft.Json.JsonConvert.SerializeObject(Labels) %>;
        var lists = ['starting_urls', 'feed_urls', 'included_crawl_patterns', 'excluded_crawl_patterns', 'excluded_index_patterns', 'excluded_mime_type_patterns', 'remove_query_args'];
        function field(id) { return document.getElementById(id); }
        function call(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.onload = function () {
                var result = JSON.parse(xhr.responseText || '{}');
                if (xhr.status != 200) { field('message').textContent = result.Message || xhr.statusText; return; }
                field('message').textContent = '';
                if (done) { done(result.d ? JSON.parse(result.d) : null); }
            };
            if (args) {
                xhr.open('POST', 'CrawlExternalSite.aspx/' + method);
            } else {
                xhr.open('GET', 'CrawlExternalSite.aspx/' + method);
            }
            xhr.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
            xhr.send(args ? JSON.stringify(args) : null);
        }
        function button(cell, text, action) {
            var b = cell.appendChild(document.createElement('button'));
            b.type = 'button';
            b.textContent = text;
            b.onclick = action;
        }
        function edit(c) {
            var configuration = c.configuration || {};
            field('id').value = c.id || '';
            field('name').value = c.name || '';
            field('type').value = c.type || 'crawler';
            lists.forEach(function (name) { field(name).value = (configuration[name] || []).join('\n'); });
            field('cron').value = c.schedule ? c.schedule.cron : '';
        }
        function save() {
            var param = { id: field('id').value, name: field('name').value, type: field('type').value, configuration: {}, schedule: { cron: field('cron').value } };
            lists.forEach(function (name) { param.configuration[name] = field(name).value.split('\n').filter(function (line) { return line.trim(); }); });
            call('SaveConnector', { param: param }, function () { edit({}); load(); });
        }
        function load() {
            call('GetConnectorStatus', null, function (status) {
                var states = {};
                status.hits.forEach(function (job) { states[job.id] = job.state; });
                call('GetConnector?size=100&page=1', null, function (result) {
                    var table = field('connectors');
                    while (table.rows.length > 1) { table.deleteRow(1); }
                    result.hits.forEach(function (c) {
                        var tr = table.insertRow(-1);
                        tr.insertCell(0).textContent = c.name;
                        tr.insertCell(1).textContent = labels[c.type] || c.type;
                        tr.insertCell(2).textContent = states[c.id];
                        var cell = tr.insertCell(3);
                        button(cell, labels.edit, function () { edit(c); });
                        button(cell, labels.delete, function () { if (confirm(labels.confirmDeleteConnector)) { call('DeleteConnector', { id: c.id }, load); } });
                        button(cell, labels.start, function () { call('StartConnectorJob', { id: c.id }, load); });
                        button(cell, labels.stop, function () { call('StopConnectorJob', { id: c.id }, load); });
                    });
                });
            });
        }
        load();
    </script>
</body>
</html>
