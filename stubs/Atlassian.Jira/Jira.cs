// Stand-in for the Atlassian Jira SDK (not served by NuGet): a small client creating issues through the server's REST API.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Atlassian.Jira
{
    public class Jira
    {
        internal readonly string Url;
        internal readonly string User;
        internal readonly string Password;

        private Jira(string url, string user, string password)
        {
            Url = url.TrimEnd('/');
            User = user;
            Password = password;
        }

        /// <summary>
        /// settings is ignored here; in the Atlassian SDK it carries the REST client's settings.
        /// </summary>
        public static Jira CreateRestClient(string url, string user, string password, object settings = null)
        {
            return new Jira(url, user, password);
        }

        public Issue CreateIssue(string project, string parentKey = null)
        {
            return new Issue(this, project, parentKey);
        }
    }

    /// <summary>
    /// Only holds and prints the value here; the SDK's ComparableString also compares with plain
    /// strings through its operators.
    /// </summary>
    public class ComparableString
    {
        public ComparableString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class Issue
    {
        private readonly Jira FJira;
        private readonly string FProject;
        private readonly string FParentKey;

        internal Issue(Jira jira, string project, string parentKey)
        {
            FJira = jira;
            FProject = project;
            FParentKey = parentKey;
        }

        public string Assignee { get; set; }
        public string Reporter { get; set; }
        public string Priority { get; set; }
        public string Type { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Null until SaveChanges has created the issue on the server.
        /// </summary>
        public ComparableString Key { get; private set; }

        /// <summary>
        /// Posts the issue to /rest/api/2/issue and keeps the key the server gives it.
        /// </summary>
        public void SaveChanges()
        {
            var fields = new Dictionary<string, object>
            {
                { "project", Named("key", FProject) },
                { "summary", Summary },
                { "description", Description ?? "" },
                { "issuetype", Named("name", Type) },
            };
            if (Assignee != null) fields["assignee"] = Named("name", Assignee);
            if (Reporter != null) fields["reporter"] = Named("name", Reporter);
            if (Priority != null) fields["priority"] = Named("name", Priority);
            if (FParentKey != null) fields["parent"] = Named("key", FParentKey);

            var json = new JavaScriptSerializer();
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(FJira.User + ":" + FJira.Password));
                var answer = client.UploadString(FJira.Url + "/rest/api/2/issue", json.Serialize(new Dictionary<string, object> { { "fields", fields } }));
                var created = (Dictionary<string, object>)json.DeserializeObject(answer);
                Key = new ComparableString((string)created["key"]);
            }
        }

        private static Dictionary<string, object> Named(string key, string value)
        {
            return new Dictionary<string, object> { { key, value } };
        }
    }
}
