# Drives the site that "bash site.sh" starts, from the sign-in on.
import html, re, time, requests

SITE = "http://127.0.0.1:8080/"


class Browser:
    def __init__(self, user, query=""):
        self.s = requests.Session()
        self.show(self.s.get(SITE + "MainPage.aspx?Sel=ECR_PosInvoQuery"))
        self.post(txtUSERID=user, btnLOGIN="")
        if query:
            self.show(self.s.get(SITE + "ECR_PosInvoQuery.aspx?Sel=ECR_PosInvoQuery" + query))

    def show(self, r):
        r.encoding = "utf-8"
        self.r, self.html, self.alerts = r, r.text, re.findall(r"alert\('(.*?)'\)", r.text)
        self.ecrs = re.findall(r"<tr([^>]*)>\s*<td></td><td>(.*?)</td><td>(.*?)</td>", r.text)
        self.rows = {int(n): (a, t, s, i) for a, t, s, n, i in re.findall(  # TRN_COUNT: row attributes, expand target, store, INVO_TYPE
            r"<tr([^>]*)>\s*<td><a href=\"javascript:__doPostBack\(&#39;(.*?)&#39;.*?STORE\">(.*?)<.*?<td>(\d)</td>.*?<td>(\D+)</td>\s*</tr>", r.text)}

    def post(self, **fields):
        form = {a["name"]: html.unescape(a.get("value", "")) for a in (dict(re.findall(r'(\w+)="(.*?)"', t))
                for t in re.findall(r'<input type="(?:hidden|text)".*?>', self.html))}
        self.show(self.s.post(SITE + html.unescape(re.search(r'action="\.?/?(.*?)"', self.html)[1]), data={**form, **fields}))

    def query(self):
        self.post(deSYS_DATE="2026/12/01", cbECRNO="001;01;POS01", btnQUERY0="")

    def press(self, expand=0):
        if expand:
            self.post(__EVENTTARGET=self.rows[expand][1])
        self.post(**{re.search(r'name="(\S+ASPxButton1)"', self.html)[1]: ""})


def test_sign_in_opens_the_page_only_with_the_menu_right():
    assert "cbECRNO" in Browser("store01").html
    assert Browser("guest").r.url == SITE + "MainPage.aspx?Sel=ECR_PosInvoQuery"


def test_ecr_list_holds_the_store_s_ecrs_or_all_for_hq():
    assert re.findall(r'value="(\d+);', Browser("store01").html) == ["001", "002"]
    hq = Browser("hq").html
    assert re.findall(r'value="(\d+);', hq) == ["001", "002", "101"] and 'selected="selected" value="001;' in hq


def test_pos_status_lists_the_ecrs_with_the_open_one_red():
    assert [e[1:] for e in Browser("store01").ecrs] == [("台北門市", "001"), ("台北門市", "002")]
    ecrs = Browser("hq").ecrs
    assert [("Red" in e[0], "onmouseover" in e[0], e[2]) for e in ecrs] == [(0, 1, "001"), (1, 1, "002"), (0, 1, "101")]


def test_header_filter_shows_one_store_and_all_again():
    hq = Browser("hq")
    assert re.findall(r"<option value=\"(?:\[.*?)?\">(.*?)<", hq.html) == ["(全部)", "台北門市", "台中門市"]
    hq.post(ASPxGridView3="[ecrfloor] = '台中門市'")
    assert [e[1:] for e in hq.ecrs] == [("台中門市", "101")]
    hq.post(ASPxGridView3="")
    assert len(hq.ecrs) == 3


def test_invoice_list_shows_each_transaction_with_its_store_and_invo_type():
    b = Browser("store01")
    assert b.rows == {} and time.strftime('value="%Y/%m/%d"') in b.html
    b.query()
    assert [r[2:] for r in b.rows.values()] == [("台北門市", "正常交易"), ("台北門市", "交易取消"), ("台北門市", "作廢發票"), ("台北門市", "正常交易")]
    for _ in "query", "next postback":
        assert [re.findall('style="(.*?)"', r[0]) for r in b.rows.values()] == [[], ["background-color:Gray;color:Black;"], ["background-color:LightGrey;color:White;"], []]
        assert "onmouseover" in b.rows[1][0]
        b.post()


def test_cashier_link_lists_that_cashier_s_transactions():
    assert list(Browser("store01", "&DATE=2026/12/01&COMM=01&POSNO=001&UID=C01").rows) == [1, 3]


def test_expanding_shows_the_sale_lines_or_alerts_none():
    b = Browser("store01")
    b.query()
    b.post(__EVENTTARGET=b.rows[1][1])
    assert "綠茶" in b.html and "麵包" in b.html and b.alerts == []
    b.post(__EVENTTARGET=b.rows[4][1])
    assert b.alerts == ["資料筆數為零。"] and "綠茶" not in b.html


def test_button_voids_and_unvoids_and_fails_on_a_cancelled_transaction():
    b = Browser("store01")
    b.query()
    b.press(expand=1)
    assert b.alerts == ["發票作廢成功"] and b.rows[1][3] == "作廢發票"
    b.press()
    assert b.alerts == ["取消發票作廢成功"] and b.rows[1][3] == "正常交易"
    b.press(expand=2)
    assert b.alerts == ["取消發票作廢失敗"] and b.rows[2][3] == "交易取消"


def test_export_writes_the_list_as_xls_named_after_the_program():
    b = Browser("store01")
    b.query()
    b.post(btnEXPORT="")
    assert b.r.headers["Content-Disposition"] == "inline; filename*=UTF-8''POS%E7%99%BC%E7%A5%A8%E6%9F%A5%E8%A9%A2.xls"
    assert b.r.content[:4] == b"\xd0\xcf\x11\xe0" and b"AB00000001" in b.r.content and b"AB00000004" in b.r.content
