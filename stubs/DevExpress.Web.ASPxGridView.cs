// Stand-in for DevExpress's ASPxGridView (commercial): the members that ECR_PosInvoQuery uses, on ASP.NET's Table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxGridView;

public enum GridViewRowType { Data }

public class GridViewDataColumnSettings { public bool AllowHeaderFilter { get; set; } }

/// <summary>
/// Nothing here reads AllowFocusedRow, so it has no effect, whereas in DevExpress it turns on row
/// focusing.
/// </summary>
public class ASPxGridViewBehaviorSettings { public bool AllowFocusedRow; }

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
    /// <summary>
    /// The value argument is dropped and query becomes the option value posted back as the row
    /// filter; DevExpress keeps the value argument.
    /// </summary>
    public void AddValue(String displayText, String value, String query) { Values.Add(new[] { displayText, query }); }
}

public class GridViewCell : TableCell, INamingContainer { }

public class ASPxGridView : DataBoundControl, INamingContainer, IPostBackDataHandler
{
    List<TableRow> rows = new List<TableRow>();
    GridViewDataColumn filterColumn;
    LiteralControl filterList;
    String filter = "";
    bool rendered;

    public String KeyFieldName { get; set; }
    public List<GridViewDataColumn> Columns { get; } = new List<GridViewDataColumn>();
    public GridViewTemplates Templates { get; } = new GridViewTemplates();
    public ASPxGridViewBehaviorSettings SettingsBehavior { get; } = new ASPxGridViewBehaviorSettings();
    public int FocusedRowIndex { get { return (int)(ViewState["Focused"] ?? -1); } set { ViewState["Focused"] = value; } }
    int ExpandedRowIndex { get { return (int)(ViewState["Expanded"] ?? -1); } set { ViewState["Expanded"] = value; } }
    internal DataTable Data { get { return (DataTable)ViewState["Data"]; } }

    public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowCreated, HtmlRowPrepared;
    public event EventHandler<ASPxGridViewTableDataCellEventArgs> HtmlDataCellPrepared;
    public event EventHandler<ASPxGridViewDetailRowEventArgs> DetailRowExpandedChanged;
    public event EventHandler<ASPxGridViewHeaderFilterEventArgs> HeaderFilterFillItems;

    /// <summary>
    /// Only the first field name is read, whereas DevExpress returns an object array when several
    /// names are given.
    /// </summary>
    public object GetRowValues(int visibleIndex, params String[] fieldNames)
    {
        return Data.Rows[visibleIndex][fieldNames[0]];
    }

    public object GetRowValuesByKeyValue(object keyValue, params String[] fieldNames)
    {
        foreach (DataRow row in Data.Rows)
            if (row[KeyFieldName].Equals(keyValue))
                return row[fieldNames[0]];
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
        Controls.Add(table);
        rows.Clear();
        filterColumn = null;
        TableRow tr = AddRow(table);
        foreach (GridViewDataColumn column in Columns)
        {
            TableHeaderCell th = new TableHeaderCell();
            tr.Cells.Add(th);
            th.Controls.Add(new LiteralControl(column.Caption));
            if (column.Settings.AllowHeaderFilter)
            {
                // Only the last column that allows a header filter gets a drop-down, unlike
                // DevExpress, which shows one for each such column.
                filterColumn = column;
                th.Controls.Add(filterList = new LiteralControl());
            }
        }
        for (int i = 0; i < Data.Rows.Count; i++)
        {
            DataRow row = Data.Rows[i];
            rows.Add(tr = AddRow(table));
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
            ASPxGridViewTableRowEventArgs e = new ASPxGridViewTableRowEventArgs { RowType = GridViewRowType.Data, KeyValue = row[KeyFieldName], Row = tr };
            if (HtmlRowCreated != null)
                HtmlRowCreated(this, e);
            if (HtmlRowPrepared != null)
                HtmlRowPrepared(this, e);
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

    TableRow AddRow(Table table)
    {
        TableRow tr = new TableRow();
        table.Rows.Add(tr);
        tr.Cells.Add(new TableCell());
        return tr;
    }

    protected override bool OnBubbleEvent(object source, EventArgs e)
    {
        if (!(source is LinkButton))
            return false;
        int index = Convert.ToInt32(((LinkButton)source).CommandArgument);
        // Only one detail row stays open, since expanding another replaces it, unlike DevExpress's
        // default, which lets several master rows stay expanded.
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

    // A header filter's handler may point a data source elsewhere once the grids have rendered.
    protected override void OnDataSourceViewChanged(object sender, EventArgs e)
    {
        if (!rendered)
            base.OnDataSourceViewChanged(sender, e);
    }

    protected override void Render(HtmlTextWriter writer)
    {
        rendered = true;
        if (filterColumn != null)
        {
            ASPxGridViewHeaderFilterEventArgs e = new ASPxGridViewHeaderFilterEventArgs { Column = filterColumn };
            if (HeaderFilterFillItems != null)
                HeaderFilterFillItems(this, e);
            filterList.Text = "<select name=\"" + UniqueID + "\" onchange=\"this.form.submit()\"><option value=\"\">(全部)</option>";
            foreach (String[] value in e.Values)
                filterList.Text += String.Format("<option value=\"{0}\"{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(value[1]),
                    value[1] == filter ? " selected" : "", HttpUtility.HtmlEncode(value[0]));
            filterList.Text += "</select>";
        }
        base.Render(writer);
    }
}
