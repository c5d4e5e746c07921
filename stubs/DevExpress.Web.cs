// Stand-in for DevExpress's editors, page control and exporter (commercial): the members that ECR_PosInvoQuery uses.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxButton : Button { }

    public class ASPxLabel : Label { }

    public class ASPxDateEdit : TextBox
    {
        /// <summary>
        /// Date has only a setter here, unlike DevExpress, whose Date can also be read.
        /// </summary>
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
        /// <summary>
        /// A plain field, so setting it switches no tab, unlike DevExpress.
        /// </summary>
        public int ActiveTabIndex;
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
            ISheet sheet = book.CreateSheet();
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
