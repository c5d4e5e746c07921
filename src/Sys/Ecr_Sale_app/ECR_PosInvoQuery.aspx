<%@ Page Language="C#" Inherits="ECR_PosInvoQuery" %>
<html>
<head><meta charset="utf-8" /><title>POS發票查詢</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<dx:ASPxPageControl ID="ASPxPageControl1" runat="server">
 <asp:Panel ID="Panel1" runat="server" GroupingText="發票查詢">
  營業日 <dx:ASPxDateEdit ID="deSYS_DATE" runat="server" />
  收銀機 <dx:ASPxComboBox ID="cbECRNO" runat="server" DataSourceID="edsPOS_ecrdat" TextFormatString="{0};{1};{2}" />
  <dx:ASPxButton ID="btnQUERY0" runat="server" Text="查詢" OnClick="btnQUERY0_Click" />
  <dx:ASPxButton ID="btnEXPORT" runat="server" Text="匯出" OnClick="btnEXPORT_Click" />
  <asp:Panel ID="Panel2" runat="server">
   <dx:ASPxGridView ID="ASPxGridView1" runat="server" DataSourceID="SqlDataSource1" KeyFieldName="TRN_COUNT"
    OnHtmlRowCreated="ASPxGridView1_HtmlRowCreated" OnHtmlRowPrepared="ASPxGridView1_HtmlRowPrepared"
    OnHtmlDataCellPrepared="ASPxGridView1_HtmlDataCellPrepared" OnDetailRowExpandedChanged="ASPxGridView1_DetailRowExpandedChanged">
    <Columns>
     <dx:GridViewDataColumn FieldName="COMCODE" Caption="門市">
      <DataItemTemplate><dx:ASPxLabel ID="labNO_STORE" runat="server" /></DataItemTemplate>
     </dx:GridViewDataColumn>
     <dx:GridViewDataColumn FieldName="ECR_NO" Caption="收銀機" />
     <dx:GridViewDataColumn FieldName="SYS_DATE" Caption="營業日" />
     <dx:GridViewDataColumn FieldName="TRN_COUNT" Caption="交易序號" />
     <dx:GridViewDataColumn FieldName="INVO_NO" Caption="發票號碼" />
     <dx:GridViewDataColumn FieldName="TRN_AMT" Caption="金額" />
     <dx:GridViewDataColumn FieldName="INVO_TYPE" Caption="發票狀態" />
    </Columns>
    <Templates>
     <DetailRow>
      <dx:ASPxGridView ID="ASPxGridView2" runat="server" DataSourceID="EntityDataSource1" KeyFieldName="SEQ">
       <Columns>
        <dx:GridViewDataColumn FieldName="ITEM_NM" Caption="品名" />
        <dx:GridViewDataColumn FieldName="QTY" Caption="數量" />
        <dx:GridViewDataColumn FieldName="AMT" Caption="金額" />
       </Columns>
      </dx:ASPxGridView>
      <dx:ASPxButton ID="ASPxButton1" runat="server" Text="發票作廢 / 取消作廢" OnClick="ASPxButton1_Click" />
     </DetailRow>
    </Templates>
   </dx:ASPxGridView>
  </asp:Panel>
 </asp:Panel>
 <asp:Panel ID="Panel3" runat="server" GroupingText="POS狀態">
  <dx:ASPxLabel ID="ASPxLabel2" runat="server" Text="收銀機開關機狀態" />
  <dx:ASPxGridView ID="ASPxGridView3" runat="server" DataSourceID="SqlDataSource2" KeyFieldName="ecrno"
   OnHtmlRowCreated="ASPxGridView3_HtmlRowCreated" OnHtmlRowPrepared="ASPxGridView3_HtmlRowPrepared"
   OnHeaderFilterFillItems="ASPxGridView3_HeaderFilterFillItems">
   <Columns>
    <dx:GridViewDataColumn FieldName="ecrfloor" Caption="門市" Settings-AllowHeaderFilter="true" />
    <dx:GridViewDataColumn FieldName="ecrno" Caption="收銀機" />
    <dx:GridViewDataColumn FieldName="pos_status" Caption="狀態" />
   </Columns>
  </dx:ASPxGridView>
 </asp:Panel>
</dx:ASPxPageControl>
<dx:ASPxGridViewExporter ID="ASPxGridViewExporter1" runat="server" GridViewID="ASPxGridView1" />
<asp:EntityDataSource ID="edsPOS_ecrdat" runat="server" ConnectionString="<%$ ConnectionStrings:ERP %>" ProviderName="<%$ ConnectionStrings:ERP.ProviderName %>"
 EntitySetName="POS_ecrdat">
 <WhereParameters></WhereParameters>
</asp:EntityDataSource>
<asp:EntityDataSource ID="EntityDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:ERP %>" ProviderName="<%$ ConnectionStrings:ERP.ProviderName %>"
 EntitySetName="POS_saletmpdat" Where="it.MsgId = @MsgId">
 <WhereParameters><asp:Parameter Name="MsgId" /></WhereParameters>
</asp:EntityDataSource>
<asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:ERP %>" ProviderName="<%$ ConnectionStrings:ERP.ProviderName %>"
 SelectCommand="select * from POS_invoview where SYS_DATE = @SYS_DATE and ECR_NO = @ECR_NO and COMCODE = @COMNO order by TRN_COUNT">
 <SelectParameters></SelectParameters>
</asp:SqlDataSource>
<asp:SqlDataSource ID="SqlDataSource3" runat="server" ConnectionString="<%$ ConnectionStrings:ERP %>" ProviderName="<%$ ConnectionStrings:ERP.ProviderName %>"
 SelectCommand="select * from POS_invoview where SYS_DATE = @SYS_DATE and ECR_NO = @ECR_NO and COMCODE = @COMNO and UID = @UID order by TRN_COUNT">
 <SelectParameters></SelectParameters>
</asp:SqlDataSource>
<asp:SqlDataSource ID="SqlDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:ERP %>" ProviderName="<%$ ConnectionStrings:ERP.ProviderName %>"
 SelectCommand="select s.NM_STORE as ecrfloor, e.ECR_NO as ecrno, e.POS_STATUS as pos_status from POS_ecrdat e join POS_storedat s on s.NO_STORE = e.ECR_FLOOR where @STORE_NO = '9999' or e.ECR_FLOOR = @STORE_NO order by e.ECR_NO">
 <SelectParameters></SelectParameters>
</asp:SqlDataSource>
</form>
</body>
</html>
