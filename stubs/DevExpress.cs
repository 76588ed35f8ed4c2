// Stand-in for DevExpress's ASP.NET controls and charts, a commercial library that no registry here serves.
// The editors build on ASP.NET's own; the chart renders plain HTML: its titles and, for each series,
// a table of its points (values only when the series' labels are visible).
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }
}

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxComboBox : DropDownList
    {
        public bool ClientVisible
        {
            get { return ViewState["ClientVisible"] == null || (bool)ViewState["ClientVisible"]; }
            set { ViewState["ClientVisible"] = value; }
        }
        public bool ReadOnly
        {
            get { return ViewState["ReadOnly"] != null && (bool)ViewState["ReadOnly"]; }
            set { ViewState["ReadOnly"] = value; }
        }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!ClientVisible)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
            if (!Enabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }
            base.AddAttributesToRender(writer);
        }
    }

    public class ASPxDateEdit : TextBox
    {
        public DateTime Date
        {
            get { return Convert.ToDateTime(Text); }
            set { Text = value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture); }
        }
    }
}

namespace DevExpress.XtraCharts
{
    using DevExpress.Utils;

    public enum ViewType { Bar, ScatterLine }
    public enum ChartTitleDockStyle { Top }

    public class Title
    {
        public bool Visible { get; set; }
        public string Text { get; set; }
        public StringAlignment Alignment { get; set; }
        public Color TextColor { get; set; }
        public bool Antialiasing { get; set; }
        public Font Font { get; set; }
    }

    public class ChartTitle : Title
    {
        public bool WordWrap { get; set; }
        public int MaxLineCount { get; set; }
        public ChartTitleDockStyle Dock { get; set; }
        public int Indent { get; set; }
    }

    public class Axis
    {
        private Title title = new Title();
        public Title Title { get { return title; } }
    }

    public class XYDiagram
    {
        private Axis axisX = new Axis();
        private Axis axisY = new Axis();
        public Axis AxisX { get { return axisX; } }
        public Axis AxisY { get { return axisY; } }
    }

    public class Series
    {
        private List<string> valueDataMembers = new List<string>();

        public Series(string name, ViewType viewType)
        {
            Name = name;
            ViewType = viewType;
        }
        public string Name { get; set; }
        public ViewType ViewType { get; set; }
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; }
        public List<string> ValueDataMembers { get { return valueDataMembers; } }
        public DefaultBoolean LabelsVisibility { get; set; }
    }
}

namespace DevExpress.XtraCharts.Web
{
    using DevExpress.Utils;

    public class WebChartControl : WebControl
    {
        private List<Series> series = new List<Series>();
        private List<ChartTitle> titles = new List<ChartTitle>();
        private XYDiagram diagram = new XYDiagram();

        public List<Series> Series { get { return series; } }
        public List<ChartTitle> Titles { get { return titles; } }
        public XYDiagram Diagram { get { return diagram; } }
        public DefaultBoolean CrosshairEnabled { get; set; }

        // The titles outlive the postback, as the page sets them on its first request only.
        protected override object SaveViewState()
        {
            List<string> texts = new List<string>();
            foreach (ChartTitle title in titles)
            {
                texts.Add(title.Visible ? title.Text : null);
            }
            return new Pair(base.SaveViewState(), texts.ToArray());
        }
        protected override void LoadViewState(object savedState)
        {
            Pair pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            foreach (string text in (string[])pair.Second)
            {
                ChartTitle title = new ChartTitle();
                title.Visible = text != null;
                title.Text = text;
                titles.Add(title);
            }
        }
        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (ChartTitle title in titles)
            {
                RenderTitle(writer, "h3", title);
            }
            RenderTitle(writer, "p", diagram.AxisX.Title);
            RenderTitle(writer, "p", diagram.AxisY.Title);
            foreach (Series s in series)
            {
                writer.Write("<table><caption>" + HttpUtility.HtmlEncode(s.Name + " " + s.ViewType) + "</caption>");
                // DataSource must be a DataTable in this stub, as the cast shows; the DevExpress
                // series also binds to other sources, such as a DataView or a list.
                foreach (DataRow row in ((DataTable)s.DataSource).Rows)
                {
                    writer.Write("<tr><td>" + HttpUtility.HtmlEncode(row[s.ArgumentDataMember].ToString()) + "</td>");
                    if (s.LabelsVisibility == DefaultBoolean.True)
                    {
                        writer.Write("<td>" + HttpUtility.HtmlEncode(row[s.ValueDataMembers[0]].ToString()) + "</td>");
                    }
                    writer.Write("</tr>");
                }
                writer.Write("</table>");
            }
        }
        private void RenderTitle(HtmlTextWriter writer, string tag, Title title)
        {
            if (title.Visible)
            {
                writer.Write("<" + tag + ">" + HttpUtility.HtmlEncode(title.Text) + "</" + tag + ">");
            }
        }
    }
}
