<%-- The provider status page: status checks, Index all, Incremental crawl and the Find service's query statistics. --%>
<%@ Page Language="C#" AutoEventWireup="true" Inherits="Jallavik.Cms.Find.Web.Default" %>
<!DOCTYPE html>
<html>
<head>
    <title><%: Labels["title"] %></title>
</head>
<body>
    <form id="form" runat="server">
        <asp:HiddenField ID="BaseUrl" runat="server" />
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h1><%: Labels["brand"] %> &ndash; <%: Labels["title"] %></h1>
        <asp:UpdatePanel ID="updateStatusPanel" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Repeater ID="rptInfoMessages" runat="server">
                    <ItemTemplate>
                        <div class="message"><strong><%# Server.HtmlEncode((string)Eval("Heading")) %></strong> <%# Server.HtmlEncode((string)Eval("Body")) %></div>
                    </ItemTemplate>
                </asp:Repeater>
                <p>
                    <asp:LinkButton ID="aIndexAll" runat="server" OnClick="OnIndexAll"><%: Labels["indexAllContent"] %></asp:LinkButton> |
                    <asp:LinkButton ID="aIncrementalCrawl" runat="server" OnClick="OnIncrementalCrawl"><%: Labels["incrementalCrawl"] %></asp:LinkButton> |
                    <asp:LinkButton ID="btnRefreshPage" runat="server"><%: Labels["refreshPage"] %></asp:LinkButton>
                </p>
                <h2><%: Labels["systemStatus"] %></h2>
                <asp:Repeater ID="rptStatus" runat="server">
                    <HeaderTemplate><table></HeaderTemplate>
                    <ItemTemplate>
                        <tr class='<%# (bool)Eval("IsOk") ? "ok" : "failed" %>'><th><%# Server.HtmlEncode((string)Eval("Name")) %></th><td><%# Server.HtmlEncode((string)Eval("Message")) %></td></tr>
                    </ItemTemplate>
                    <FooterTemplate></table></FooterTemplate>
                </asp:Repeater>
            </ContentTemplate>
        </asp:UpdatePanel>
        <h2><%: Labels["numberOfSearches"] %></h2>
        <p><%: Labels["numberOfQueries"] %>: <span id="total"></span></p>
        <table id="top"><tr><th><%: Labels["searchPhrase"] %></th><th></th></tr></table>
        <h2><%: Labels["peopleWhoSearchedFor"] %> <span id="phrase"></span>, <%: Labels["alsoSearchedFor"] %></h2>
        <ul id="also"></ul>
    </form>
    <script>
        var baseUrl = document.getElementById('<%= BaseUrl.ClientID %>').value;
        function get(path, done) {
            var xhr = new XMLHttpRequest();
            xhr.onload = function () { done(JSON.parse(xhr.responseText)); };
            xhr.open('GET', baseUrl + path);
            xhr.send();
        }
        function row(parent, tag, text, count) {
            var item = parent.appendChild(document.createElement(tag));
            item.textContent = text + (tag == 'li' ? ' (' + count + ')' : '');
            return item;
        }
        function also(query) {
            document.getElementById('phrase').textContent = '"' + query + '"';
            get('/_stats/also?size=10&query=' + encodeURIComponent(query), function (result) {
                var list = document.getElementById('also');
                list.innerHTML = '';
                result.hits.forEach(function (hit) { row(list, 'li', hit.query, hit.count); });
            });
        }
        get('/_stats/top?size=10', function (result) {
            document.getElementById('total').textContent = result.total;
            var table = document.getElementById('top');
            result.hits.forEach(function (hit) {
                var tr = table.insertRow(-1);
                var link = row(tr.insertCell(0), 'a', hit.query);
                link.href = '#';
                link.onclick = function () { also(hit.query); return false; };
                tr.insertCell(1).textContent = hit.count;
            });
        });
    </script>
</body>
</html>
