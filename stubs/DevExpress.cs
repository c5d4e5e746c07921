// Stand-in for DevExpress's ASP.NET controls (commercial, served by no registry here): the members that
// ECR_PosInvoQuery and its markup use, on ASP.NET's own controls; the .xls is written by NPOI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxButton : Button { }

    public class ASPxLabel : Label { }

    public class ASPxDateEdit : TextBox
    {
        public DateTime Date { set { Text = value.ToString("yyyy'/'MM'/'dd"); } }
    }

    public class ASPxComboBox : DropDownList
    {
        public String TextFormatString { get; set; }

        protected override void PerformDataBinding(IEnumerable data)
        {
            Items.Clear();
            foreach (DataRowView row in data)
                Items.Add(String.Format(TextFormatString, row.Row.ItemArray));
        }
    }
}

namespace DevExpress.Web.ASPxTabControl
{
    public class ASPxPageControl : Panel
    {
        public int ActiveTabIndex;
    }
}

namespace DevExpress.Web.ASPxGridView
{
    public enum GridViewRowType { Header, Data }

    public class GridViewDataColumnSettings { public bool AllowHeaderFilter { get; set; } }

    public class ASPxGridViewBehaviorSettings { public bool AllowFocusedRow { get; set; } }

    public class GridViewTemplates { public ITemplate DetailRow { get; set; } }

    public class GridViewDataColumn
    {
        public String FieldName { get; set; }
        public String Caption { get; set; }
        public GridViewDataColumnSettings Settings { get; } = new GridViewDataColumnSettings();
        public ITemplate DataItemTemplate { get; set; }
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs { public GridViewRowType RowType; public object KeyValue; public TableRow Row; }

    public class ASPxGridViewTableDataCellEventArgs : EventArgs { public GridViewDataColumn DataColumn; public int VisibleIndex; public object CellValue; }

    public class ASPxGridViewDetailRowEventArgs : EventArgs { public int VisibleIndex; }

    public class ASPxGridViewCustomButtonCallbackEventArgs : EventArgs { }

    public class ASPxGridViewHeaderFilterEventArgs : EventArgs
    {
        public GridViewDataColumn Column;
        public List<String[]> Values = new List<String[]>();
        // value is what DevExpress filters on when query is empty: the page always gives the query.
        public void AddValue(String displayText, String value, String query) { Values.Add(new[] { displayText, query }); }
    }

    public class GridViewCell : TableCell, INamingContainer { }

    // The bound rows are kept in ViewState; "+" before a row shows Templates.DetailRow under it; a header
    // filter is a <select> posted under the grid's UniqueID, filtering as DataView.RowFilter.
    public class ASPxGridView : DataBoundControl, INamingContainer, IPostBackDataHandler
    {
        List<TableRow> rows = new List<TableRow>();
        Dictionary<GridViewDataColumn, LiteralControl> filters = new Dictionary<GridViewDataColumn, LiteralControl>();
        String filter = "";
        bool rendered;

        public String KeyFieldName { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridViewDataColumn> Columns { get; } = new List<GridViewDataColumn>();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates { get; } = new GridViewTemplates();
        public ASPxGridViewBehaviorSettings SettingsBehavior { get; } = new ASPxGridViewBehaviorSettings();
        public int FocusedRowIndex { get { return (int)(ViewState["Focused"] ?? -1); } set { ViewState["Focused"] = value; } }
        int ExpandedRowIndex { get { return (int)(ViewState["Expanded"] ?? -1); } set { ViewState["Expanded"] = value; } }
        internal DataTable Data { get { return (DataTable)ViewState["Data"]; } }

        public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowCreated, HtmlRowPrepared;
        public event EventHandler<ASPxGridViewTableDataCellEventArgs> HtmlDataCellPrepared;
        public event EventHandler<ASPxGridViewDetailRowEventArgs> DetailRowExpandedChanged;
        public event EventHandler<ASPxGridViewHeaderFilterEventArgs> HeaderFilterFillItems;

        public object GetRowValues(int visibleIndex, params String[] fieldNames)
        {
            DataRow row = Data.Rows[visibleIndex];
            return fieldNames.Length == 1 ? row[fieldNames[0]] : Array.ConvertAll(fieldNames, name => row[name]);
        }

        public object GetRowValuesByKeyValue(object keyValue, params String[] fieldNames)
        {
            foreach (DataRow row in Data.Rows)
                if (row[KeyFieldName].Equals(keyValue))
                    return GetRowValues(Data.Rows.IndexOf(row), fieldNames);
            return null;
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, String id)
        {
            return rows[visibleIndex].Cells[Columns.IndexOf(column) + 1].FindControl(id);
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            DataView view = (DataView)data;
            view.RowFilter = filter;
            ViewState["Data"] = view.ToTable();
            Controls.Clear();
            ClearChildViewState();
            CreateRows(true);
            ChildControlsCreated = true;
        }

        protected override void CreateChildControls()
        {
            if (Data != null)
                CreateRows(false);
        }

        void CreateRows(bool dataBinding)
        {
            Table table = new Table();
            table.GridLines = GridLines.Both;
            Controls.Add(table);
            rows.Clear();
            filters.Clear();
            TableRow tr = AddRow(table, GridViewRowType.Header, null);
            foreach (GridViewDataColumn column in Columns)
            {
                tr.Cells.Add(new TableHeaderCell());
                tr.Cells[tr.Cells.Count - 1].Controls.Add(new LiteralControl(column.Caption));
                if (column.Settings.AllowHeaderFilter)
                    tr.Cells[tr.Cells.Count - 1].Controls.Add(filters[column] = new LiteralControl());
            }
            for (int i = 0; i < Data.Rows.Count; i++)
            {
                DataRow row = Data.Rows[i];
                rows.Add(tr = AddRow(table, GridViewRowType.Data, row[KeyFieldName]));
                if (Templates.DetailRow != null)
                {
                    LinkButton expand = new LinkButton();
                    expand.Text = i == ExpandedRowIndex ? "-" : "+";
                    expand.CommandArgument = i.ToString();
                    tr.Cells[0].Controls.Add(expand);
                }
                foreach (GridViewDataColumn column in Columns)
                {
                    GridViewCell cell = new GridViewCell();
                    tr.Cells.Add(cell);
                    if (column.DataItemTemplate != null)
                        column.DataItemTemplate.InstantiateIn(cell);
                    else
                        cell.Text = HttpUtility.HtmlEncode(row[column.FieldName]);
                    if (HtmlDataCellPrepared != null)
                        HtmlDataCellPrepared(this, new ASPxGridViewTableDataCellEventArgs { DataColumn = column, VisibleIndex = i, CellValue = row[column.FieldName] });
                }
                if (SettingsBehavior.AllowFocusedRow && i == FocusedRowIndex)
                    tr.BackColor = Color.LightSkyBlue;
                if (HtmlRowPrepared != null)
                    HtmlRowPrepared(this, new ASPxGridViewTableRowEventArgs { RowType = GridViewRowType.Data, KeyValue = row[KeyFieldName], Row = tr });
                if (Templates.DetailRow != null && i == ExpandedRowIndex)
                {
                    GridViewCell cell = new GridViewCell();
                    cell.ColumnSpan = Columns.Count + 1;
                    table.Rows.Add(new TableRow());
                    table.Rows[table.Rows.Count - 1].Cells.Add(cell);
                    Templates.DetailRow.InstantiateIn(cell);
                    if (dataBinding)
                        cell.DataBind();
                }
            }
        }

        TableRow AddRow(Table table, GridViewRowType rowType, object keyValue)
        {
            TableRow tr = new TableRow();
            table.Rows.Add(tr);
            tr.Cells.Add(new TableCell());
            if (HtmlRowCreated != null)
                HtmlRowCreated(this, new ASPxGridViewTableRowEventArgs { RowType = rowType, KeyValue = keyValue, Row = tr });
            return tr;
        }

        protected override bool OnBubbleEvent(object source, EventArgs e)
        {
            if (!(source is LinkButton))
                return false;
            int index = Convert.ToInt32(((LinkButton)source).CommandArgument);
            ExpandedRowIndex = ExpandedRowIndex == index ? -1 : index;
            if (DetailRowExpandedChanged != null)
                DetailRowExpandedChanged(this, new ASPxGridViewDetailRowEventArgs { VisibleIndex = index });
            PerformDataBinding(new DataView(Data));
            return true;
        }

        bool IPostBackDataHandler.LoadPostData(String postDataKey, NameValueCollection postCollection)
        {
            filter = postCollection[postDataKey];
            RequiresDataBinding = true;
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }

        // Once rendered, a grid no longer follows its data source, which a header filter's handler may point elsewhere.
        protected override void OnDataSourceViewChanged(object sender, EventArgs e)
        {
            if (!rendered)
                base.OnDataSourceViewChanged(sender, e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            rendered = true;
            foreach (KeyValuePair<GridViewDataColumn, LiteralControl> item in filters)
            {
                ASPxGridViewHeaderFilterEventArgs e = new ASPxGridViewHeaderFilterEventArgs { Column = item.Key };
                if (HeaderFilterFillItems != null)
                    HeaderFilterFillItems(this, e);
                item.Value.Text = "<select name=\"" + UniqueID + "\" onchange=\"this.form.submit()\"><option value=\"\">(全部)</option>";
                foreach (String[] value in e.Values)
                    item.Value.Text += String.Format("<option value=\"{0}\"{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(value[1]),
                        value[1] == filter ? " selected" : "", HttpUtility.HtmlEncode(value[0]));
                item.Value.Text += "</select>";
            }
            base.Render(writer);
        }
    }
}

namespace DevExpress.Web.ASPxGridView.Export
{
    public class ASPxGridViewExporter : Control
    {
        public String GridViewID { get; set; }

        public void WriteXlsToResponse(String fileName, bool saveAsFile)
        {
            ASPxGridView grid = (ASPxGridView)NamingContainer.FindControl(GridViewID);
            NPOI.HSSF.UserModel.HSSFWorkbook book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet = book.CreateSheet();
            for (int r = -1; r < grid.Data.Rows.Count; r++)
                for (int c = 0; c < grid.Columns.Count; c++)
                    (sheet.GetRow(r + 1) ?? sheet.CreateRow(r + 1)).CreateCell(c).SetCellValue(r < 0 ? grid.Columns[c].Caption : grid.Data.Rows[r][grid.Columns[c].FieldName].ToString());
            MemoryStream stream = new MemoryStream();
            book.Write(stream);
            Page.Response.ContentType = "application/vnd.ms-excel";
            Page.Response.AddHeader("Content-Disposition", (saveAsFile ? "attachment" : "inline") + "; filename*=UTF-8''" + Uri.EscapeDataString(fileName + ".xls"));
            Page.Response.BinaryWrite(stream.ToArray());
            Page.Response.End();
        }
    }
}
