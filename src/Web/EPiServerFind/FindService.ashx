<%-- The reindex endpoint: POST action=reindex from this machine starts an index all. --%>
<%@ WebHandler Language="C#" Class="Jallavik.Cms.Find.Web.EPiServerFind.FindService" %>
