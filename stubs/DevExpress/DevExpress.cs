// Stand-in for the DevExpress ASPx controls, a commercial library that no registry serves: the members
// the pages use, each control built on the Web Forms control it resembles. A control's client object
// (window[ClientInstanceName]) has PerformCallback(arg), which raises the server event through ASP.NET's
// callback, puts back the control's new HTML and its cp... properties, then calls its EndCallback.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
    }

    public delegate void CallbackEventHandlerBase(object source, CallbackEventArgsBase e);

    /// <summary>The client-side handlers given in the markup, as ClientSideEvents-EndCallback="...".</summary>
    public class ClientSideEvents
    {
        /// <summary>
        /// Only EndCallback is kept here; the DevExpress class also has Init, BeginCallback and
        /// other handlers, which markup cannot set on this stub.
        /// </summary>
        public string EndCallback { get; set; }
    }

    /// <summary>The client object of a control: its script, its callback and its answer.</summary>
    public static class ClientObject
    {
        const string Library = @"
function DxClient(uid, id, props, endCallback) {
    this.uid = uid; this.id = id; this.endCallback = endCallback;
    for (var k in props) this[k] = props[k];
}
DxClient.prototype.PerformCallback = function (arg) { this.Callback('C' + arg); };
DxClient.prototype.Callback = function (arg) {
    var self = this, form = document.forms[0], data = [];
    for (var i = 0; i < form.elements.length; i++) {
        var el = form.elements[i];
        if (!el.name || el.name == '__EVENTTARGET' || el.name == '__EVENTARGUMENT') continue;
        if ((el.type == 'checkbox' || el.type == 'radio') && !el.checked) continue;
        if (el.type == 'submit' || el.type == 'button') continue;
        data.push(encodeURIComponent(el.name) + '=' + encodeURIComponent(el.value));
    }
    data.push('__CALLBACKID=' + encodeURIComponent(this.uid), '__CALLBACKPARAM=' + encodeURIComponent(arg));
    var xhr = new XMLHttpRequest();
    xhr.open('POST', form.action, true);
    xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    xhr.onreadystatechange = function () {
        if (xhr.readyState != 4) return;
        var doc = xhr.responseText;
        if (doc.charAt(0) == 'e') { alert(doc.substring(1)); return; }
        var bar = doc.indexOf('|');
        if (/^\d+\|/.test(doc)) doc = doc.substring(bar + 1 + parseInt(doc.substring(0, bar), 10));
        var at = doc.indexOf('\n'), props = JSON.parse(doc.substring(0, at));
        for (var k in props) self[k] = props[k];
        document.getElementById(self.id + '_DX').innerHTML = doc.substring(at + 1);
        if (self.endCallback) self.endCallback(self, {});
    };
    xhr.send(data.join('&'));
};";

        /// <summary>Registers the library, the callback and the control's client object; wraps its HTML.</summary>
        public static void Register(Control c, string clientInstanceName, IDictionary<string, object> props, ClientSideEvents events)
        {
            ClientScriptManager cs = c.Page.ClientScript;
            cs.RegisterClientScriptBlock(typeof(ClientObject), "DxClient", Library, true);
            string name = string.IsNullOrEmpty(clientInstanceName) ? c.ClientID : clientInstanceName;
            string end = string.IsNullOrEmpty(events.EndCallback) ? "null" : events.EndCallback;
            cs.RegisterStartupScript(typeof(ClientObject), c.ClientID, "window['" + name + "'] = new DxClient('" + c.UniqueID + "', '"
                + c.ClientID + "', " + new JavaScriptSerializer().Serialize(props) + ", " + end + ");", true);
        }

        public static string Html(Action<HtmlTextWriter> render)
        {
            StringWriter sw = new StringWriter();
            render(new HtmlTextWriter(sw));
            return sw.ToString();
        }

        /// <summary>A callback's answer: the properties as JSON on the first line, then the control's HTML.</summary>
        public static string Answer(IDictionary<string, object> props, string html)
        {
            return new JavaScriptSerializer().Serialize(props) + "\n" + html;
        }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    using DevExpress.Web.ASPxClasses;

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);

    public class ASPxGridViewClientJSPropertiesEventArgs : EventArgs
    {
        public ASPxGridViewClientJSPropertiesEventArgs(Dictionary<string, object> properties) { Properties = properties; }
        public Dictionary<string, object> Properties { get; private set; }
    }

    public delegate void ASPxGridViewClientJSPropertiesEventHandler(object sender, ASPxGridViewClientJSPropertiesEventArgs e);

    public class ASPxGridViewSettings
    {
        public bool ShowFilterRow { get; set; }
    }

    /// <summary>
    /// A GridView with a server callback and a filter row: a filter typed there (Enter) narrows the rows,
    /// each column to the rows whose text holds it; the filter row and the filters travel with the form.
    /// </summary>
    public class ASPxGridView : GridView, ICallbackEventHandler
    {
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();
        string[] postedFilters;
        string filterExpression = string.Empty;

        public ASPxGridView()
        {
            Settings = new ASPxGridViewSettings();
            ShowHeaderWhenEmpty = true;
        }

        public ASPxGridViewSettings Settings { get; private set; }
        public string ClientInstanceName { get; set; }
        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        /// <summary>A DataView row filter; setting it drops the filters typed in the filter row.</summary>
        public string FilterExpression
        {
            get { return filterExpression; }
            // This stub reads the expression as DataView RowFilter syntax; the DevExpress grid
            // takes its own criteria language.
            set { filterExpression = value ?? string.Empty; postedFilters = null; }
        }

        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;
        public event ASPxGridViewClientJSPropertiesEventHandler CustomJSProperties;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!Page.IsPostBack) return;
            Settings.ShowFilterRow = Page.Request.Form[UniqueID + "$ShowFilterRow"] == "1";
            List<string> filters = new List<string>();
            for (int i = 0; Page.Request.Form[UniqueID + "$Filter" + i] != null; i++)
                filters.Add(Page.Request.Form[UniqueID + "$Filter" + i]);
            postedFilters = filters.ToArray();
        }

        protected override void OnDataBinding(EventArgs e)
        {
            // Only a DataTable source is filtered here, and any other source binds unfiltered; the
            // DevExpress grid filters its data whatever the source.
            DataTable table = DataSource as DataTable;
            if (table != null && postedFilters != null)
            {
                List<string> parts = new List<string>();
                // Every column here, numbers and dates too, is matched as its text containing the
                // typed value; the DevExpress filter row chooses its condition by column type and
                // settings.
                for (int i = 0; i < postedFilters.Length && i < table.Columns.Count; i++)
                    if (postedFilters[i].Trim() != "")
                        parts.Add("Convert([" + table.Columns[i].ColumnName + "], 'System.String') LIKE '%"
                            + postedFilters[i].Trim().Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]") + "%'");
                filterExpression = string.Join(" AND ", parts.ToArray());
            }
            if (table != null && filterExpression != "")
                DataSource = new DataView(table, filterExpression, "", DataViewRowState.CurrentRows);
            base.OnDataBinding(e);
        }

        Dictionary<string, object> Properties()
        {
            Dictionary<string, object> props = new Dictionary<string, object>();
            if (CustomJSProperties != null) CustomJSProperties(this, new ASPxGridViewClientJSPropertiesEventArgs(props));
            return props;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientObject.Register(this, ClientInstanceName, Properties(), clientSideEvents);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "_DX\">");
            writer.Write(GridHtml());
            writer.Write("</div>");
        }

        string GridHtml()
        {
            string html = ClientObject.Html(base.Render);
            StringBuilder state = new StringBuilder("<input type=\"hidden\" name=\"" + UniqueID + "$ShowFilterRow\" value=\""
                + (Settings.ShowFilterRow ? "1" : "0") + "\" />");
            int headerEnd = html.IndexOf("</tr>", StringComparison.OrdinalIgnoreCase);
            if (!Settings.ShowFilterRow || headerEnd < 0) return html + state;
            string name = string.IsNullOrEmpty(ClientInstanceName) ? ClientID : ClientInstanceName;
            StringBuilder row = new StringBuilder("<tr class=\"dxgvFilterRow\">");
            for (int i = 0; i < HeaderRow.Cells.Count; i++)
            {
                string value = postedFilters != null && i < postedFilters.Length ? postedFilters[i] : "";
                row.Append("<td><input type=\"text\" name=\"" + UniqueID + "$Filter" + i + "\" value=\"" + HttpUtility.HtmlAttributeEncode(value)
                    + "\" onkeydown=\"if (event.keyCode == 13) { window['" + name + "'].Callback('F'); return false; }\" /></td>");
            }
            row.Append("</tr>");
            return html.Insert(headerEnd + 5, row.ToString()) + state;
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            if (eventArgument.StartsWith("C"))
            {
                if (CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(eventArgument.Substring(1)));
            }
            else DataBind();
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            return ClientObject.Answer(Properties(), GridHtml());
        }
    }
}

namespace DevExpress.Web.ASPxEditors
{
    using DevExpress.Web.ASPxClasses;

    /// <summary>A DropDownList with a server callback and properties for its client object.</summary>
    public class ASPxComboBox : DropDownList, ICallbackEventHandler
    {
        readonly ClientSideEvents clientSideEvents = new ClientSideEvents();

        public ASPxComboBox()
        {
            JSProperties = new Dictionary<string, object>();
        }

        public string ClientInstanceName { get; set; }
        public ClientSideEvents ClientSideEvents { get { return clientSideEvents; } }
        public Dictionary<string, object> JSProperties { get; private set; }
        public string TextField { get { return DataTextField; } set { DataTextField = value; } }
        public string ValueField { get { return DataValueField; } set { DataValueField = value; } }

        public event CallbackEventHandlerBase Callback;

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientObject.Register(this, ClientInstanceName, JSProperties, clientSideEvents);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<span id=\"" + ClientID + "_DX\">");
            base.Render(writer);
            writer.Write("</span>");
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            if (Callback != null) Callback(this, new CallbackEventArgsBase(eventArgument.Substring(1)));
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            return ClientObject.Answer(JSProperties, ClientObject.Html(base.Render));
        }
    }

    /// <summary>A TextBox that shows and reads its date in EditFormatString.</summary>
    public class ASPxDateEdit : TextBox
    {
        public string EditFormatString
        {
            // With no EditFormatString this stub uses dd-MM-yyyy; the DevExpress editor then
            // follows its EditFormat, which by default is the culture's short date.
            get { return (string)ViewState["EditFormatString"] ?? "dd-MM-yyyy"; }
            set { ViewState["EditFormatString"] = value; }
        }

        /// <summary>The date, or null when the box is empty.</summary>
        public object Value
        {
            get
            {
                if (Text.Trim() == "") return null;
                return DateTime.ParseExact(Text.Trim(), EditFormatString, CultureInfo.InvariantCulture);
            }
            set { Text = value == null ? "" : Convert.ToDateTime(value).ToString(EditFormatString, CultureInfo.InvariantCulture); }
        }

        public DateTime Date
        {
            get { return Value == null ? DateTime.MinValue : (DateTime)Value; }
            set { Value = value; }
        }
    }
}
