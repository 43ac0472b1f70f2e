// Stand-in for the host's part of a SharePoint list item form (a host program that can't be had here): the form
// renders each field of the request's list through the "CompositeField" rendering template of the control templates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate Template { get; set; }
    }

    /// <summary>Holds one field's copy of a rendering template.</summary>
    public class TemplateContainer : Control
    {
        public string FieldName { get; set; }
    }

    /// <summary>A control of a list item form, for the field of the template container it sits in.</summary>
    public class FieldMetadata : Control
    {
        public Guid ListId { get { return SPContext.Current.List.ID; } }
        public SPWeb Web { get { return SPContext.Current.Web; } }
        public SPListItem ListItem { get { return SPContext.Current.ListItem; } }
        public SPControlMode ControlMode { get { return ListItem == null ? SPControlMode.New : SPControlMode.Edit; } }
        public SPField Field
        {
            get
            {
                Control container = Parent;
                while (!(container is TemplateContainer))
                    container = container.Parent;
                return SPContext.Current.List.Fields[((TemplateContainer)container).FieldName];
            }
        }
    }

    /// <summary>The field's input, carrying its title: a text box, or a drop-down for a choice or a lookup.</summary>
    public class FormField : FieldMetadata
    {
        protected override void Render(HtmlTextWriter writer)
        {
            SPField field = Field;
            string value = ListItem == null ? null : (string)ListItem[field.Title];
            if (!(field is SPFieldChoice || field is SPFieldLookup))
            {
                writer.Write("<input type='text' title='{0}' value='{1}' />", HttpUtility.HtmlAttributeEncode(field.Title), HttpUtility.HtmlAttributeEncode(value));
                return;
            }
            IEnumerable<KeyValuePair<string, string>> options;
            SPFieldLookup lookup = field as SPFieldLookup;
            if (lookup != null)
                options = Web.Lists[new Guid(lookup.LookupList)].GetItems(new SPQuery()).Select(item => new KeyValuePair<string, string>(item.ID.ToString(), (string)item[lookup.LookupField]));
            else
                options = ((SPFieldChoice)field).Choices.Select(choice => new KeyValuePair<string, string>(choice, choice));
            writer.Write("<select title='{0}'><option value=''>(None)</option>", HttpUtility.HtmlAttributeEncode(field.Title));
            foreach (KeyValuePair<string, string> option in options)
                writer.Write("<option value='{0}'{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(option.Key), option.Key == value ? " selected" : "", HttpUtility.HtmlEncode(option.Value));
            writer.Write("</select>");
        }
    }

    /// <summary>Renders each field of the request's list, labelled, through the CompositeField rendering template.</summary>
    public class ListFieldIterator : Control
    {
        protected override void CreateChildControls()
        {
            RenderingTemplate template = null;
            foreach (string file in Directory.GetFiles(Context.Server.MapPath("~/_controltemplates"), "*.ascx"))
                template = (RenderingTemplate)Page.LoadControl("~/_controltemplates/" + Path.GetFileName(file)).FindControl("CompositeField") ?? template;
            foreach (SPField field in SPContext.Current.List.Fields)
            {
                TemplateContainer container = new TemplateContainer { FieldName = field.Title };
                template.Template.InstantiateIn(container);
                Controls.Add(new LiteralControl("<p><label>" + HttpUtility.HtmlEncode(field.Title) + "</label> "));
                Controls.Add(container);
            }
        }
    }
}
