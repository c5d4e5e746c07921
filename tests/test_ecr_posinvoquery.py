# Drives ECR_PosInvoQuery through the site that "bash site.sh" starts, from the sign-in on.
import html
import re
import requests

SITE = "http://127.0.0.1:8080/"
PAGE = "ECR_PosInvoQuery.aspx?Sel=ECR_PosInvoQuery"
ROW = re.compile(r"<tr([^>]*)>\s*<td><a href=\"javascript:__doPostBack\(&#39;(.*?)&#39;.*?</a></td>(.*?)</tr>", re.S)


class Browser:
    def __init__(self, user, url=PAGE):
        self.s = requests.Session()
        self.get("MainPage.aspx?Sel=ECR_PosInvoQuery")
        self.post(txtUSERID=user, btnLOGIN="登入")
        if url != PAGE:
            self.get(url)

    def get(self, url):
        self.show(self.s.get(SITE + url))

    def show(self, r):
        r.encoding = "utf-8"
        self.r, self.html = r, r.text
        self.alerts = re.findall(r"alert\('(.*?)'\)", self.html)

    def post(self, **fields):
        form = {}
        for tag in re.findall(r"<input [^>]*>", self.html):
            a = dict(re.findall(r'(\w+)="([^"]*)"', tag))
            if a["type"] in ("hidden", "text"):
                form[a["name"]] = html.unescape(a.get("value", ""))
        for name, options in re.findall(r'<select name="([^"]+)".*?>(.*?)</select>', self.html, re.S):
            options = re.findall(r"<option ([^>]*)>", options)
            chosen = [o for o in options if "selected" in o] + options
            form[name] = html.unescape(re.search(r'value="([^"]*)"', chosen[0]).group(1))
        action = html.unescape(re.search(r'<form method="post" action="([^"]+)"', self.html).group(1))
        self.show(self.s.post(SITE + action.lstrip("./"), data={**form, **fields}))

    def options(self, name):
        return re.findall(r"<option[^>]*>(.*?)</option>", re.search(f'<select name="{name}".*?</select>', self.html, re.S).group(0))

    def invoices(self):  # TRN_COUNT: (row attributes, expand target, [store, ECR, date, date, TRN_COUNT, invoice, amount, INVO_TYPE])
        rows = {}
        for attrs, target, cells in ROW.findall(self.html):
            cells = [re.sub("<[^>]+>", "", c) for c in re.findall(r"<td>(.*?)</td>", cells, re.S)]
            rows[int(cells[4])] = (attrs, target, cells)
        return rows

    def ecrs(self):
        return re.findall(r"<tr([^>]*)>\s*<td></td><td>(.*?)</td><td>(.*?)</td><td>(.*?)</td>", self.html)

    def query(self, ecr="001;01;POS01"):
        self.post(deSYS_DATE="2026/12/01", cbECRNO=ecr, btnQUERY0="查詢")
        return self.invoices()

    def expand(self, trn_count):
        self.post(__EVENTTARGET=self.invoices()[trn_count][1])

    def press(self):
        self.post(**{re.search(r'name="([^"]+ASPxButton1)"', self.html).group(1): "x"})


def test_sign_in_opens_the_page_only_with_the_menu_right():
    assert "cbECRNO" in Browser("store01").html
    assert Browser("guest").r.url == SITE + "MainPage.aspx?Sel=ECR_PosInvoQuery"


def test_ecr_list_holds_the_store_s_ecrs_or_all_for_hq():
    assert Browser("store01").options("cbECRNO") == ["001;01;POS01", "002;01;POS01"]
    hq = Browser("hq")
    assert hq.options("cbECRNO") == ["001;01;POS01", "002;01;POS01", "101;02;POS02"]
    assert '<option selected="selected" value="001;01;POS01">' in hq.html


def test_pos_status_lists_the_ecrs_with_the_open_one_red():
    assert [e[1:] for e in Browser("store01").ecrs()] == [("台北門市", "001", "關機"), ("台北門市", "002", "開機中")]
    ecrs = Browser("hq").ecrs()
    assert [e[2] for e in ecrs] == ["001", "002", "101"]
    assert ["color:Red" in e[0] for e in ecrs] == [False, True, False]
    assert "onmouseover" in ecrs[0][0]


def test_header_filter_shows_one_store_and_all_again():
    hq = Browser("hq")
    assert hq.options("ASPxGridView3") == ["(全部)", "台北門市", "台中門市"]
    hq.post(ASPxGridView3="[ecrfloor] = '台中門市'")
    assert [e[1:] for e in hq.ecrs()] == [("台中門市", "101", "關機")]
    hq.post(ASPxGridView3="")
    assert len(hq.ecrs()) == 3


def test_invoice_list_gives_each_transaction_its_store_and_invo_type_colours():
    b = Browser("store01")
    assert b.invoices() == {} and 'value="' + __import__("time").strftime("%Y/%m/%d") + '"' in b.html
    rows = b.query()
    assert {n: (r[2][0], r[2][7]) for n, r in rows.items()} == {
        1: ("台北門市", "正常交易"), 2: ("台北門市", "交易取消"), 3: ("台北門市", "作廢發票"), 4: ("台北門市", "正常交易")}
    assert "background-color:Gray;color:Black" in rows[2][0] and "background-color:LightGrey;color:White" in rows[3][0]
    assert "onmouseover" in rows[1][0] and 'style="' not in rows[1][0]
    b.post()
    assert b.invoices().keys() == rows.keys()
    assert list(Browser("hq").query("101;02;POS02")) == [1]


def test_cashier_link_lists_that_cashier_s_transactions():
    b = Browser("store01", PAGE + "&DATE=2026/12/01&COMM=01&POSNO=001&UID=C01")
    assert list(b.invoices()) == [1, 3]


def test_expanding_shows_the_sale_lines_or_alerts_none():
    b = Browser("store01")
    b.query()
    b.expand(1)
    assert "綠茶" in b.html and "麵包" in b.html and b.alerts == []
    b.expand(4)
    assert b.alerts == ["資料筆數為零。"] and "綠茶" not in b.html


def test_button_voids_and_unvoids_and_fails_on_a_cancelled_transaction():
    b = Browser("store01")
    b.query()
    b.expand(1)
    b.press()
    assert b.alerts == ["發票作廢成功"] and b.invoices()[1][2][7] == "作廢發票"
    b.press()
    assert b.alerts == ["取消發票作廢成功"] and b.invoices()[1][2][7] == "正常交易"
    b.expand(2)
    b.press()
    assert b.alerts == ["取消發票作廢失敗"] and b.invoices()[2][2][7] == "交易取消"


def test_export_writes_the_list_as_xls_named_after_the_program():
    b = Browser("store01")
    b.query()
    b.post(btnEXPORT="匯出")
    assert b.r.headers["Content-Disposition"] == "inline; filename*=UTF-8''POS%E7%99%BC%E7%A5%A8%E6%9F%A5%E8%A9%A2.xls"
    xls = b.r.content
    assert xls[:4] == b"\xd0\xcf\x11\xe0" and "交易序號".encode("utf-16-le") in xls
    assert all(f"AB0000000{n}".encode() in xls for n in range(1, 5))
