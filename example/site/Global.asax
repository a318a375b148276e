<%-- The host's start: loads the CMS stand-in's example data (App_Data/cms.json) and starts the EPiServer Find connector. --%>
<%@ Application Language="C#" %>
<%@ Import Namespace="Newtonsoft.Json.Linq" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        var data = JObject.Parse(System.IO.File.ReadAllText(Server.MapPath("~/App_Data/cms.json")));
        foreach (var property in data.Properties())
        {
            var list = (System.Collections.IList)typeof(Jallavik.Cms.CmsStore).GetField(property.Name).GetValue(null);
            list.Clear();
            foreach (var item in (System.Collections.IList)property.Value.ToObject(list.GetType()))
            {
                list.Add(item);
            }
        }

        Jallavik.Cms.Find.Application.JallavikFindBootstrapper.Start();
    }
</script>
