// Stand-in for the SharePoint server object model (a host program that can't be had here): only the members
// FieldUpdater calls, over a small site file whose path is in the environment variable FIELDUPDATER_SITE.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>The site of the current request, loaded once a request, with the list and item that its List and ID parameters name.</summary>
    public class SPContext
    {
        /// <summary>
        /// Outside an HTTP request this stub builds a fresh context, unlike SharePoint, whose
        /// SPContext.Current is null there.
        /// </summary>
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null)
                    return new SPContext();
                if (http.Items[typeof(SPContext)] == null)
                    http.Items[typeof(SPContext)] = new SPContext();
                return (SPContext)http.Items[typeof(SPContext)];
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get { return Web.Lists[new Guid(HttpContext.Current.Request["List"])]; } }
        public SPListItem ListItem
        {
            get
            {
                string id = HttpContext.Current.Request["ID"];
                return id == null ? null : List.GetItemById(int.Parse(id));
            }
        }

        private SPContext()
        {
            Site = new SPSite(Environment.GetEnvironmentVariable("FIELDUPDATER_SITE"));
            Web = new SPWeb(Site);
        }
    }

    public class SPSite
    {
        internal readonly string Path;
        internal readonly XDocument Document;

        public SPSite(string path)
        {
            Path = path;
            Document = XDocument.Load(path);
        }

        public SPWeb OpenWeb(Guid id)
        {
            SPWeb web = new SPWeb(this);
            if (web.ID != id)
                throw new FileNotFoundException("No web " + id);
            return web;
        }
    }

    public class SPWeb : IDisposable
    {
        internal readonly SPSite Site;

        internal SPWeb(SPSite site)
        {
            Site = site;
        }

        public Guid ID { get { return new Guid((string)Site.Document.Root.Attribute("Id")); } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public string Url
        {
            get
            {
                HttpRequest request = HttpContext.Current == null ? null : HttpContext.Current.Request;
                return request == null ? "http://localhost" : request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath.TrimEnd('/');
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, where disposing an SPWeb releases the
        /// resources it holds.
        /// </summary>
        public void Dispose() { }
    }

    public class SPListCollection
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[Guid id]
        {
            get { return new SPList(web, web.Site.Document.Root.Elements("List").Single(list => new Guid((string)list.Attribute("Id")) == id)); }
        }
    }

    public class SPList
    {
        internal readonly SPWeb Web;
        internal readonly XElement Element;

        internal SPList(SPWeb web, XElement element)
        {
            Web = web;
            Element = element;
        }

        public Guid ID { get { return new Guid((string)Element.Attribute("Id")); } }
        public SPFolder RootFolder { get { return new SPFolder(this); } }
        public SPFieldCollection Fields
        {
            get
            {
                SPFieldCollection fields = new SPFieldCollection();
                foreach (XElement field in Element.Elements("Field"))
                    fields.Add(SPField.Create(this, field));
                return fields;
            }
        }

        public SPListItem GetItemById(int id)
        {
            XElement item = Element.Elements("Item").SingleOrDefault(element => (int)element.Attribute("ID") == id);
            if (item == null)
                throw new ArgumentException("Item does not exist: " + id);
            return new SPListItem(item);
        }

        /// <summary>All items, or those that the query's single &lt;Where&gt;&lt;Eq&gt; condition selects.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            SPListItemCollection items = new SPListItemCollection();
            // Only one Eq directly under the query root is honoured, compared as plain text.
            // SharePoint evaluates full CAML, including other operators, field types and And/Or.
            XElement eq = string.IsNullOrEmpty(query.Query) ? null : XElement.Parse(query.Query).Element("Eq");
            foreach (XElement item in Element.Elements("Item"))
                if (eq == null || (string)item.Attribute((string)eq.Element("FieldRef").Attribute("Name")) == eq.Element("Value").Value)
                    items.Add(new SPListItem(item));
            return items;
        }
    }

    public class SPFieldCollection : List<SPField>
    {
        public SPField this[string title]
        {
            get
            {
                SPField field = this.SingleOrDefault(f => f.Title == title);
                if (field == null)
                    throw new ArgumentException("Value does not fall within the expected range: " + title);
                return field;
            }
        }
    }

    public class SPField
    {
        internal SPList List;
        internal XElement Element;

        public string Title { get { return (string)Element.Attribute("Name"); } }

        internal static SPField Create(SPList list, XElement element)
        {
            string type = (string)element.Attribute("Type");
            SPField field = type == "Lookup" ? new SPFieldLookup() : type == "Choice" ? new SPFieldChoice() : type == "Text" ? new SPFieldText() : new SPField();
            field.List = list;
            field.Element = element;
            return field;
        }
    }

    public class SPFieldText : SPField { }

    public class SPFieldChoice : SPField
    {
        public IEnumerable<string> Choices { get { return Element.Elements("Choice").Select(choice => choice.Value); } }
    }

    public class SPFieldLookup : SPField
    {
        public Guid LookupWebId { get { return List.Web.ID; } }
        public string LookupList { get { return (string)Element.Attribute("List"); } }
        public string LookupField { get { return (string)Element.Attribute("ShowField"); } }
    }

    /// <summary>A list's root folder; Update writes its properties back to the site file.</summary>
    public class SPFolder
    {
        private readonly SPList list;

        internal SPFolder(SPList list)
        {
            this.list = list;
            Properties = new Hashtable();
            foreach (XElement property in list.Element.Elements("Property"))
                Properties[(string)property.Attribute("Name")] = property.Value;
        }

        public Hashtable Properties { get; private set; }

        public void Update()
        {
            list.Element.Elements("Property").Remove();
            foreach (DictionaryEntry property in Properties)
                list.Element.Add(new XElement("Property", new XAttribute("Name", property.Key), property.Value));
            list.Web.Site.Document.Save(list.Web.Site.Path);
        }
    }

    public class SPListItem
    {
        private readonly XElement element;

        internal SPListItem(XElement element)
        {
            this.element = element;
        }

        public int ID { get { return (int)element.Attribute("ID"); } }
        /// <summary>
        /// Gives the raw attribute string, or null for a field the item lacks. SharePoint instead
        /// throws ArgumentException for a field the list does not have, and gives typed values such
        /// as id;#text for lookups.
        /// </summary>
        public object this[string fieldName] { get { return (string)element.Attribute(fieldName); } }
    }

    public class SPListItemCollection : List<SPListItem> { }

    public class SPQuery
    {
        public string Query { get; set; }
    }
}
