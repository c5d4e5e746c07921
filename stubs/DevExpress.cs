// Stand-in for DevExpress's ASP.NET controls (commercial, served by no registry here): only the members
// that ECR_PosInvoQuery and its markup use, built on ASP.NET's own controls. The .xls goes through NPOI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxGridView;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxButton : Button { }

    public class ASPxLabel : Label { }

    public class ASPxDateEdit : TextBox
    {
        public DateTime Date
        {
            get { return DateTime.Parse(Text, CultureInfo.InvariantCulture); }
            set { Text = value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture); }
        }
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
        public int ActiveTabIndex { get; set; }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    public enum GridViewRowType { Header, Data }

    public class GridViewDataColumnSettings
    {
        public bool AllowHeaderFilter { get; set; }
    }

    public class ASPxGridViewBehaviorSettings
    {
        public bool AllowFocusedRow { get; set; }
    }

    public class GridViewTemplates
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate DetailRow { get; set; }
    }

    public class GridViewDataColumn
    {
        public String FieldName { get; set; }
        public String Caption { get; set; }
        public GridViewDataColumnSettings Settings { get; } = new GridViewDataColumnSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate DataItemTemplate { get; set; }
    }

    public class GridViewTableCell : TableCell, INamingContainer { }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        public ASPxGridViewTableRowEventArgs(GridViewRowType rowType, object keyValue, TableRow row)
        {
            RowType = rowType;
            KeyValue = keyValue;
            Row = row;
        }
        public GridViewRowType RowType { get; }
        public object KeyValue { get; }
        public TableRow Row { get; }
    }

    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        public ASPxGridViewTableDataCellEventArgs(GridViewDataColumn dataColumn, int visibleIndex, object cellValue)
        {
            DataColumn = dataColumn;
            VisibleIndex = visibleIndex;
            CellValue = cellValue;
        }
        public GridViewDataColumn DataColumn { get; }
        public int VisibleIndex { get; }
        public object CellValue { get; }
    }

    public class ASPxGridViewDetailRowEventArgs : EventArgs
    {
        public ASPxGridViewDetailRowEventArgs(int visibleIndex) { VisibleIndex = visibleIndex; }
        public int VisibleIndex { get; }
    }

    public class FilterValue
    {
        public String DisplayText { get; set; }
        public String Query { get; set; }
    }

    public class ASPxGridViewHeaderFilterEventArgs : EventArgs
    {
        public ASPxGridViewHeaderFilterEventArgs(GridViewDataColumn column) { Column = column; }
        public GridViewDataColumn Column { get; }
        public List<FilterValue> Values { get; } = new List<FilterValue>();
        // value is what DevExpress filters on when query is empty; the page always gives the query.
        public void AddValue(String displayText, String value, String query)
        {
            Values.Add(new FilterValue { DisplayText = displayText, Query = query });
        }
    }

    public class ASPxGridViewCustomButtonCallbackEventArgs : EventArgs { }

    // A table of the bound rows, kept in ViewState; a "+" before a row shows Templates.DetailRow under it,
    // and a header filter is a <select> posted under the grid's UniqueID that filters as DataView.RowFilter.
    public class ASPxGridView : DataBoundControl, INamingContainer, IPostBackDataHandler
    {
        List<TableRow> rows = new List<TableRow>();
        Dictionary<GridViewDataColumn, LiteralControl> filters = new Dictionary<GridViewDataColumn, LiteralControl>();
        String filter = String.Empty;
        bool rendered;

        public String KeyFieldName { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridViewDataColumn> Columns { get; } = new List<GridViewDataColumn>();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates { get; } = new GridViewTemplates();
        public ASPxGridViewBehaviorSettings SettingsBehavior { get; } = new ASPxGridViewBehaviorSettings();

        public int FocusedRowIndex
        {
            get { return (int)(ViewState["FocusedRowIndex"] ?? -1); }
            set { ViewState["FocusedRowIndex"] = value; }
        }

        int ExpandedRowIndex
        {
            get { return (int)(ViewState["ExpandedRowIndex"] ?? -1); }
            set { ViewState["ExpandedRowIndex"] = value; }
        }

        internal DataTable Data { get { return (DataTable)ViewState["Data"]; } }

        public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowCreated;
        public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowPrepared;
        public event EventHandler<ASPxGridViewTableDataCellEventArgs> HtmlDataCellPrepared;
        public event EventHandler<ASPxGridViewDetailRowEventArgs> DetailRowExpandedChanged;
        public event EventHandler<ASPxGridViewHeaderFilterEventArgs> HeaderFilterFillItems;

        public object GetRowValues(int visibleIndex, params String[] fieldNames)
        {
            return Values(Data.Rows[visibleIndex], fieldNames);
        }

        public object GetRowValuesByKeyValue(object keyValue, params String[] fieldNames)
        {
            foreach (DataRow row in Data.Rows)
                if (row[KeyFieldName].Equals(keyValue))
                    return Values(row, fieldNames);
            return null;
        }

        static object Values(DataRow row, String[] fieldNames)
        {
            if (fieldNames.Length == 1)
                return row[fieldNames[0]];
            return Array.ConvertAll(fieldNames, name => row[name]);
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, String id)
        {
            return rows[visibleIndex].Cells[Columns.IndexOf(column) + (Templates.DetailRow == null ? 0 : 1)].FindControl(id);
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
            bool detail = Templates.DetailRow != null;
            Table table = new Table();
            table.GridLines = GridLines.Both;
            Controls.Add(table);
            rows.Clear();
            filters.Clear();
            TableRow header = new TableRow();
            table.Rows.Add(header);
            if (detail)
                header.Cells.Add(new TableHeaderCell());
            foreach (GridViewDataColumn column in Columns)
            {
                TableHeaderCell cell = new TableHeaderCell();
                header.Cells.Add(cell);
                cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(column.Caption)));
                if (column.Settings.AllowHeaderFilter)
                    cell.Controls.Add(filters[column] = new LiteralControl());
            }
            RaiseRowEvents(new ASPxGridViewTableRowEventArgs(GridViewRowType.Header, null, header));

            for (int i = 0; i < Data.Rows.Count; i++)
            {
                DataRow row = Data.Rows[i];
                TableRow tr = new TableRow();
                table.Rows.Add(tr);
                rows.Add(tr);
                if (detail)
                {
                    LinkButton expand = new LinkButton();
                    expand.Text = i == ExpandedRowIndex ? "-" : "+";
                    expand.CommandName = "ExpandRow";
                    expand.CommandArgument = i.ToString();
                    tr.Cells.Add(new TableCell());
                    tr.Cells[0].Controls.Add(expand);
                }
                foreach (GridViewDataColumn column in Columns)
                {
                    GridViewTableCell cell = new GridViewTableCell();
                    tr.Cells.Add(cell);
                    if (column.DataItemTemplate != null)
                        column.DataItemTemplate.InstantiateIn(cell);
                    else
                        cell.Text = HttpUtility.HtmlEncode(row[column.FieldName]);
                    if (HtmlDataCellPrepared != null)
                        HtmlDataCellPrepared(this, new ASPxGridViewTableDataCellEventArgs(column, i, row[column.FieldName]));
                }
                if (SettingsBehavior.AllowFocusedRow && i == FocusedRowIndex)
                    tr.BackColor = Color.LightSkyBlue;
                RaiseRowEvents(new ASPxGridViewTableRowEventArgs(GridViewRowType.Data, row[KeyFieldName], tr));
                if (detail && i == ExpandedRowIndex)
                {
                    GridViewTableCell cell = new GridViewTableCell();
                    cell.ColumnSpan = Columns.Count + 1;
                    table.Rows.Add(new TableRow());
                    table.Rows[table.Rows.Count - 1].Cells.Add(cell);
                    Templates.DetailRow.InstantiateIn(cell);
                    if (dataBinding)
                        cell.DataBind();
                }
            }
        }

        void RaiseRowEvents(ASPxGridViewTableRowEventArgs e)
        {
            if (HtmlRowCreated != null)
                HtmlRowCreated(this, e);
            if (HtmlRowPrepared != null)
                HtmlRowPrepared(this, e);
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs e = args as CommandEventArgs;
            if (e == null || e.CommandName != "ExpandRow")
                return false;
            int index = Convert.ToInt32(e.CommandArgument);
            ExpandedRowIndex = ExpandedRowIndex == index ? -1 : index;
            if (DetailRowExpandedChanged != null)
                DetailRowExpandedChanged(this, new ASPxGridViewDetailRowEventArgs(index));
            Controls.Clear();
            ClearChildViewState();
            CreateRows(true);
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
                ASPxGridViewHeaderFilterEventArgs e = new ASPxGridViewHeaderFilterEventArgs(item.Key);
                if (HeaderFilterFillItems != null)
                    HeaderFilterFillItems(this, e);
                StringBuilder select = new StringBuilder("<select name=\"" + UniqueID + "\" onchange=\"this.form.submit()\"><option value=\"\">(全部)</option>");
                foreach (FilterValue value in e.Values)
                    select.AppendFormat("<option value=\"{0}\"{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(value.Query),
                        value.Query == filter ? " selected" : "", HttpUtility.HtmlEncode(value.DisplayText));
                item.Value.Text = select + "</select>";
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
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet(fileName.Length > 0 ? fileName : "Sheet1");
            for (int r = -1; r < grid.Data.Rows.Count; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < grid.Columns.Count; c++)
                    row.CreateCell(c).SetCellValue(r < 0 ? grid.Columns[c].Caption : Convert.ToString(grid.Data.Rows[r][grid.Columns[c].FieldName]));
            }
            MemoryStream stream = new MemoryStream();
            book.Write(stream);
            HttpResponse response = Context.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", (saveAsFile ? "attachment" : "inline") + "; filename*=UTF-8''" + Uri.EscapeDataString(fileName + ".xls"));
            response.BinaryWrite(stream.ToArray());
            response.End();
        }
    }
}
