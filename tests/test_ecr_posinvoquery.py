# Drives ECR_PosInvoQuery through the running site (bash site.sh), from the sign-in on.
import html
import re
import requests

SITE = "http://127.0.0.1:8080/"
PAGE = "ECR_PosInvoQuery.aspx?Sel=ECR_PosInvoQuery"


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
