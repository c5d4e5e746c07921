/*
 * Serves a web page that queries POS invoice records for one register and business date, shows
 * them in ASPxGridView1 with a per-row detail of transaction lines, lists registers in
 * ASPxGridView3, and lets a user mark an invoice void or undo that mark. Page_Load scopes the
 * register and store sources to the logged-in user's store code. It binds the main grid either to
 * query-string values (SqlDataSource3) or to the date picker and register combo (SqlDataSource1).
 * Grid events colour rows, fill store names and load detail lines through mainlib.mainfunc. Button
 * handlers re-point SqlDataSource1's parameters before the grid binds again.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxTabControl;
using System.Data;

/// <summary>
/// Implements IRequiresSessionState because every load reads Session["LoginUserId"] to work out the
/// user's store and menu rights.
/// </summary>
public class ECR_PosInvoQuery : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected ASPxComboBox cbECRNO;
    protected ASPxDateEdit deSYS_DATE;
    protected ASPxButton btnQUERY0;
    protected ASPxButton btnEXPORT;
    protected Panel Panel2;
    protected ASPxGridView ASPxGridView1;
    protected EntityDataSource edsPOS_ecrdat;
    protected SqlDataSource SqlDataSource1;
    protected SqlDataSource SqlDataSource3;
    protected EntityDataSource EntityDataSource1;
    protected ASPxGridViewExporter ASPxGridViewExporter1;
    protected ASPxGridView ASPxGridView3;
    protected ASPxLabel ASPxLabel2;
    protected SqlDataSource SqlDataSource2;
    protected ASPxPageControl ASPxPageControl1;

    /// <summary>
    /// Compared with the integer returned by mf.rtnInvoiceSave in ASPxButton1_Click to pick the
    /// success or failure alert.
    /// </summary>
    private int CONST_SUCCEED = 0;
    private int CONST_FAILURE = 1;

    /// <summary>
    /// Gives typed access to the request's profile object by casting Context.Profile.
    /// </summary>
    protected global::System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (global::System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }

    /// <summary>
    /// Casts the running application object to the site's global_asax type for typed access.
    /// </summary>
    protected global::ASP.global_asax ApplicationInstance
    {
        get
        {
            return (global::ASP.global_asax)this.Context.ApplicationInstance;
        }
    }

    /// <summary>
    /// Starts the recursive search at the page, so any control in the whole page tree can be found
    /// by type and ID.
    /// </summary>
    public T FindControl<T>(String id) where T : Control
    {
        return FindControl<T>(this.Page, id);
    }

    /// <summary>
    /// Searches depth-first in child order and returns the first control of type T whose ID matches
    /// case-insensitively, or null if none does. A control that is already of type T but has
    /// another ID is not descended into, so a matching T nested inside a non-matching T is not
    /// found.
    /// </summary>
    public static T FindControl<T>(Control startingControl, string id) where T : Control
    {
        T ctrl = null;

        int ctrlCount = startingControl.Controls.Count;

        // Are there any child controls we should look in?
        if (ctrlCount > 0)
        {
            // Loop through each child control.
            for (int i = 0; i < ctrlCount; i++)
            {
                // If it is of the Type we are looking for...
                if (startingControl.Controls[i] is T)
                {
                    // Cast the control to the Type.
                    ctrl = startingControl.Controls[i] as T;

                    // Is it the control we are looking for based on the "id" parameter?
                    if (string.Compare(id, ctrl.ID, true) == 0)
                    {
                        // Yes it is.  Return the control. 
                        break;
                    }
                    else
                    {
                        // It is of the correct type, but not the correct ID. 
                        // Set to null and keep looking.
                        ctrl = null;
                    }
                }
                // It isn't the correct control, so check to see if this control has children
                // we need to loop through. 
                else
                {
                    // Search the children of this control by calling the function 
                    // we are currently in recursively. 
                    ctrl = FindControl<T>(startingControl.Controls[i], id);

                    // If we have found the control, return it out of the 
                    // function.
                    if (ctrl != null)
                        break;
                }
            }
        }

        // Return the control. 
        return ctrl;
    }

    /// <summary>
    /// Registers a startup script under the fixed key "ALERT", so a second call with the same key
    /// in one request does not add a second alert.
    /// </summary>
    public void showAlert(String mesg)
    {
        ScriptManager.RegisterStartupScript(this, GetType(), "ALERT", "alert('" + mesg + "');", true);

    } 

    /// <summary>
    /// Rebuilds the data-source filters on every request, because the parameters added here are set
    /// up in code each time, and first-time-only setup is kept to the !IsPostBack branch.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        String iDATE = String.Empty;
        String iCOMM = String.Empty;
        String iPOSNO = String.Empty;
        String iUID = String.Empty;
        // Empty result means no store restriction. The branches below then skip the ECR_FLOOR
        // filter and pass STORE_NO "9999".
        String iUser = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
        
        if (!this.Page.IsPostBack)
        {
            // A result of 0 means the user may not open this menu entry, and the page redirects
            // before any data source is configured.
            int ia = mf.CheckUserMenu(Session["LoginUserId"].ToString(),Request.QueryString["Sel"]);
            if (ia == 0)
            {
                Response.Redirect("MainPage.aspx?Sel=ECR_PosInvoQuery");
                return;
            }

            // These query-string values are only used when UID is present, to bind the grid
            // straight to a transaction without the user picking a register.
            iDATE = mf.ISDBNULLT(Request.QueryString["DATE"]);
            iCOMM = mf.ISDBNULLT(Request.QueryString["COMM"]);
            iPOSNO = mf.ISDBNULLT(Request.QueryString["POSNO"]);
            iUID = mf.ISDBNULLT(Request.QueryString["UID"]);

            // Sets the date picker to today, so the default query below uses today's date.
            deSYS_DATE.Date = DateTime.Now;
            if (iUser.Length > 0)
            {
                // Limits the register list (which feeds cbECRNO) to rows whose ECR_FLOOR equals
                // the user's store code.
                edsPOS_ecrdat.WhereParameters.Clear();
                edsPOS_ecrdat.WhereParameters.Add("ECR_FLOOR", iUser);
                edsPOS_ecrdat.Where = "it.ECR_FLOOR = @ECR_FLOOR";
            }
            else
            {
                mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
            }

            // Binds the combo now so cbECRNO.Text holds a register entry before it is split
            // further down.
            cbECRNO.DataBind();

            ASPxGridView thisDataGrid3 = this.FindControl<ASPxGridView>("ASPxGridView3");
            if (thisDataGrid3 != null)
            {
                thisDataGrid3.SettingsBehavior.AllowFocusedRow = false;
            }
            SqlDataSource2.SelectParameters.Clear();
            if (iUser.Length > 0)
                SqlDataSource2.SelectParameters.Add("STORE_NO", iUser);
            else
                SqlDataSource2.SelectParameters.Add("STORE_NO", "9999");
            SqlDataSource2.DataBind();

            ASPxPageControl1.ActiveTabIndex = 0;

            if (iUID.Length > 0)
            {
                // A UID in the query string switches the grid to SqlDataSource3, keyed by date,
                // register, company and UID taken from the URL.
                ASPxGridView1.DataSourceID = "SqlDataSource3";
                SqlDataSource3.SelectParameters.Clear();
                SqlDataSource3.SelectParameters.Add("SYS_DATE", iDATE);
                SqlDataSource3.SelectParameters.Add("ECR_NO", iPOSNO);
                SqlDataSource3.SelectParameters.Add("COMNO", iCOMM);
                SqlDataSource3.SelectParameters.Add("UID", iUID);
            }
            else
            {
                ASPxGridView1.DataSourceID = "SqlDataSource1";
                SqlDataSource1.SelectParameters.Clear();
                SqlDataSource1.SelectParameters.Add("SYS_DATE", deSYS_DATE.Text.Trim());
                // The combo text carries three ';'-separated parts. For example, " 01 ; 2 ; x "
                // gives ECR_NO "01" and COMNO "2", and the third part goes to strDBname.
                String keyText = cbECRNO.Text;
                String[] sText = keyText.Split(';');
                String strECRNO = sText[0].Trim();
                String strCOMNO = sText[1].Trim();
                String strDBname = sText[2].Trim();
                SqlDataSource1.SelectParameters.Add("ECR_NO", strECRNO);
                SqlDataSource1.SelectParameters.Add("COMNO", strCOMNO);
            }

            // Clears the focused row so nothing is selected until a detail row is expanded.
            ASPxGridView1.FocusedRowIndex = -1;
        }
        else 
        {
            // Postbacks repeat the store filter and the STORE_NO parameter so these sources are
            // filtered the same way as on the first load.
            if (iUser.Length > 0)
            {
                edsPOS_ecrdat.WhereParameters.Clear();
                edsPOS_ecrdat.WhereParameters.Add("ECR_FLOOR", iUser);
                edsPOS_ecrdat.Where = "it.ECR_FLOOR = @ECR_FLOOR";
            }
            else
            {
                mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
            }

            ASPxGridView thisDataGrid3 = this.FindControl<ASPxGridView>("ASPxGridView3");
            if (thisDataGrid3 != null)
            {
                thisDataGrid3.SettingsBehavior.AllowFocusedRow = false;
            }
            SqlDataSource2.SelectParameters.Clear();
            if (iUser.Length > 0)
                SqlDataSource2.SelectParameters.Add("STORE_NO", iUser);
            else
                SqlDataSource2.SelectParameters.Add("STORE_NO", "9999");
            SqlDataSource2.DataBind();
        }
    }

    /// <summary>
    /// Points the grid at SqlDataSource1 with the picker date and the register and company parts of
    /// the combo text. The grid then reads its rows from these parameters.
    /// </summary>
    protected void btnQUERY0_Click(object sender, EventArgs e)
    {
        ASPxGridView1.DataSourceID = "SqlDataSource1";
        SqlDataSource1.SelectParameters.Clear();
        SqlDataSource1.SelectParameters.Add("SYS_DATE", deSYS_DATE.Text.Trim());
        String keyText = cbECRNO.Text;
        String[] sText = keyText.Split(';');
        String strECRNO = sText[0].Trim();
        String strCOMNO = sText[1].Trim();
        String strDBname = sText[2].Trim();
        SqlDataSource1.SelectParameters.Add("ECR_NO", strECRNO);
        SqlDataSource1.SelectParameters.Add("COMNO", strCOMNO);
    }

    /// <summary>
    /// Focuses the expanded row, then uses that row's ECR_NO, SYS_DATE, TRN_COUNT and COMCODE to
    /// get a key from mf.GetTranSaleDate. The key becomes EntityDataSource1's MsgId filter for the
    /// detail lines.
    /// </summary>
    protected void ASPxGridView1_DetailRowExpandedChanged(object sender, ASPxGridViewDetailRowEventArgs e)
    {
        ASPxGridView thisDataGrid = this.FindControl<ASPxGridView>("ASPxGridView1");
        if (thisDataGrid != null)
        {
            thisDataGrid.FocusedRowIndex = e.VisibleIndex;
            String wECRNO = thisDataGrid.GetRowValues(thisDataGrid.FocusedRowIndex, new string[] { "ECR_NO" }).ToString();
            String wSYSDATE = thisDataGrid.GetRowValues(thisDataGrid.FocusedRowIndex, new string[] { "SYS_DATE" }).ToString();
            // TRN_COUNT must hold an integer string, since Convert.ToInt32 is given the row
            // value's text.
            Int32 wTRNCOUNT = Convert.ToInt32(thisDataGrid.GetRowValues(thisDataGrid.FocusedRowIndex, new string[] { "TRN_COUNT" }).ToString());
            String wCOMCODE = thisDataGrid.GetRowValues(thisDataGrid.FocusedRowIndex, new string[] { "COMCODE" }).ToString();

            mainlib.mainfunc mf = new mainlib.mainfunc();
            String wMsg = mf.GetTranSaleDate(wECRNO, wSYSDATE, wTRNCOUNT, wCOMCODE);

            EntityDataSource1.WhereParameters ["MsgId"].DefaultValue = wMsg;
            EntityDataSource1.DataBind();
            // An empty key from GetTranSaleDate is treated as no detail rows and reported to the
            // user.
            if (wMsg.Length==0)
              showAlert("資料筆數為零。");
        }
    }

    /// <summary>
    /// Colours data rows by INVO_TYPE: "作廢發票" rows get white text on light gray, and "交易取消" rows
    /// get black text on gray. Other values keep the default style.
    /// </summary>
    protected void ASPxGridView1_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
    {
        ASPxGridView thisDataGrid = this.FindControl<ASPxGridView>("ASPxGridView1");
        if (thisDataGrid != null && e.RowType == GridViewRowType.Data)
        {
            // Reads the value by the row's key rather than its visible index, so the row key field
            // must be unique in the bound data.
            String iINVOTYPE = thisDataGrid.GetRowValuesByKeyValue(e.KeyValue, new string[] { "INVO_TYPE" }).ToString().Trim();
            if (iINVOTYPE == "作廢發票")
            {
                e.Row.ForeColor = System.Drawing.Color.White;
                e.Row.BackColor = System.Drawing.Color.LightGray;
            }    
            if (iINVOTYPE == "交易取消")
            {
                e.Row.ForeColor = System.Drawing.Color.Black;
                e.Row.BackColor = System.Drawing.Color.Gray;
            }      
        }
    }
    
    /// <summary>
    /// Shows rows of the register grid in red text when their pos_status is "開機中".
    /// </summary>
    protected void ASPxGridView3_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
    {
        ASPxGridView thisDataGrid = this.FindControl<ASPxGridView>("ASPxGridView3");
        if (thisDataGrid != null && e.RowType == GridViewRowType.Data)
        {
            String iPOS_STATUS = thisDataGrid.GetRowValuesByKeyValue(e.KeyValue, new string[] { "pos_status" }).ToString().Trim();
            if (iPOS_STATUS == "開機中")
            {
                e.Row.ForeColor = System.Drawing.Color.Red;
            }      
        }
    }

    /// <summary>
    /// Adds client-side hover highlighting. The row's current background is saved in the
    /// page-global variable defcolor on mouseover and put back on mouseout.
    /// </summary>
    protected void ASPxGridView1_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
    {
        if (e.RowType != GridViewRowType.Data) return;
        e.Row.Attributes.Add("onmouseover", "defcolor=this.style.backgroundColor;this.style.backgroundColor='#FFBB33';");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=defcolor;");
    }

    /// <summary>
    /// Replaces the header filter choices for the ecrfloor column with every NM_STORE from
    /// POS_storedat in NO_STORE order. Each choice filters with [ecrfloor] = '&lt;name&gt;'.
    /// </summary>
    protected void ASPxGridView3_HeaderFilterFillItems(object sender, ASPxGridViewHeaderFilterEventArgs e)
    {
        if (e.Column.FieldName == "ecrfloor")
        {
            e.Values.Clear();
            // Reuses SqlDataSource1, so its select command and parameters are replaced for the
            // rest of this request.
            SqlDataSource1.SelectCommand = "select NM_STORE from dbo.POS_storedat order by NO_STORE";
            SqlDataSource1.SelectParameters.Clear();
            DataView dtsb = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
            if (dtsb.Count > 0)
            {
                DataTable dtx = dtsb.ToTable();
                foreach (DataRow rs in dtx.Rows)
                {
                    // The query returns one column, so each row adds one filter item.
                    foreach (DataColumn column in dtx.Columns)
                        e.AddValue(rs[column].ToString(), String.Empty, String.Format("[ecrfloor] = '{0}'", rs[column]));
                }
            }
        }  
    }

    /// <summary>
    /// For the COMCODE column, looks up the store name for the cell value through
    /// mf.GetPOS_NM_STORE and writes it into the labNO_STORE label inside that cell's template.
    /// </summary>
    protected void ASPxGridView1_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
    {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        ASPxGridView thisDataGrid = this.FindControl<ASPxGridView>("ASPxGridView1");
        if (thisDataGrid != null && e.DataColumn.FieldName == "COMCODE")
        {
            ASPxLabel labNO_STORE = thisDataGrid.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labNO_STORE") as ASPxLabel;

            // Only NO_STORE is meaningful on the request object. The others start blank and
            // NM_STORE is read back from the returned object.
            dblib.cPOS_NM_STORE ps = new dblib.cPOS_NM_STORE();
            ps.MsgId = "";
            ps.NO_STORE = mf.ISDBNULLT(e.CellValue.ToString());
            ps.NM_STORE = "";
            ps.KEY_TEXT = "";
            ps = mf.GetPOS_NM_STORE(ps);
            labNO_STORE.Text = ps.NM_STORE;
        }
    }

    protected void ASPxGridView1_HeaderFilterFillItems(object sender, ASPxGridViewHeaderFilterEventArgs e)
    {
    }

    protected void ASPxGridView3_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
    {
        if (e.RowType != GridViewRowType.Data) return;
        e.Row.Attributes.Add("onmouseover", "defcolor=this.style.backgroundColor;this.style.backgroundColor='#FFBB33';");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=defcolor;");
    }
    
    protected void ASPxGridView1_CustomButtonCallback(object sender, ASPxGridViewCustomButtonCallbackEventArgs e)
    {
    }

    /// <summary>
    /// Toggles the void mark on the focused invoice. A "正常交易" row is sent to rtnInvoiceSave with
    /// "INSERT", and any other type with "DELETE". The grid is then reloaded for that row's date,
    /// register and company.
    /// </summary>
    protected void ASPxButton1_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        String wECRNO = ASPxGridView1.GetRowValues(ASPxGridView1.FocusedRowIndex, new string[] { "ECR_NO" }).ToString();
        // Takes the date from TRN_DATE, not SYS_DATE as the detail handler does, and uses it as
        // the SYS_DATE parameter for the reload below.
        String wSYSDATE = ASPxGridView1.GetRowValues(ASPxGridView1.FocusedRowIndex, new string[] { "TRN_DATE" }).ToString();
        Int32 wTRNCOUNT = Convert.ToInt32(ASPxGridView1.GetRowValues(ASPxGridView1.FocusedRowIndex, new string[] { "TRN_COUNT" }).ToString());
        String wCOMCODE = ASPxGridView1.GetRowValues(ASPxGridView1.FocusedRowIndex, new string[] { "COMCODE" }).ToString();
        String wINVOTYPE = ASPxGridView1.GetRowValues(ASPxGridView1.FocusedRowIndex, new string[] { "INVO_TYPE" }).ToString();
        if (wINVOTYPE.Equals("正常交易"))
        {
            int iRtn =  mf.rtnInvoiceSave("INSERT", wECRNO, wSYSDATE, wTRNCOUNT,wCOMCODE);
            if (iRtn == CONST_SUCCEED)
            {
                showAlert("發票作廢成功"); 
            }
            else
            {
                showAlert("發票作廢失敗");  
            }
        }
        else
        {
            int iRtn = mf.rtnInvoiceSave("DELETE", wECRNO, wSYSDATE, wTRNCOUNT, wCOMCODE);
            if (iRtn == CONST_SUCCEED)
            {
                showAlert("取消發票作廢成功"); 
            }
            else
            {
                showAlert("取消發票作廢失敗");  
            }
        }

        // Re-points the grid at SqlDataSource1 using the acted-on row's values rather than the
        // picker and combo, so the reload shows the changed row even if the inputs differ.
        ASPxGridView1.DataSourceID = "SqlDataSource1";
        SqlDataSource1.SelectParameters.Clear();
        SqlDataSource1.SelectParameters.Add("SYS_DATE", wSYSDATE);
        SqlDataSource1.SelectParameters.Add("ECR_NO", wECRNO);
        SqlDataSource1.SelectParameters.Add("COMNO", wCOMCODE);
        ASPxGridView1.DataBind();
    }


    /// <summary>
    /// Exports the grid through ASPxGridViewExporter1 as an XLS response. The title comes from the
    /// process text registered for the page's Sel menu code.
    /// </summary>
    protected void btnEXPORT_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        String vTableTitle = String.Empty;
        dblib.cSYS_PROCDAT ss = mf.GetProcText(mf.ISDBNULLT(Request.QueryString["Sel"]));
        if (ss.PROC_TEXT.Length > 0)
        {
            vTableTitle = ss.PROC_TEXT;
        }
        // vTableTitle stays empty when no process text is found, and is passed as the export file
        // name.
        ASPxGridViewExporter1.WriteXlsToResponse(vTableTitle, false);
    }
}
