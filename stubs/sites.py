#!/usr/bin/env python3
"""Stand-in for the four TV guide web sites (www.yes.co.il, www.hot.net.il, tv.walla.co.il,
www.ynet.co.il), which can't be reached from here.

It listens on 127.0.0.1 at the port given as its argument and answers as the web proxy that the
program reaches through http_proxy: each request arrives with its absolute URL. It holds a small
schedule of its own and renders, from each request's channel, date, page or programme id, the
page in the shape that the grabber's XPath reads; anything else gets 404.

    python3 stubs/sites.py 8080
"""
import sys
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

# (ID, name, number shown on the site)
CHANNELS = [("111", "כאן 11 Kan", "11"), ("112", "קשת 12 Keshet", "12"), ("150", "ספורט HD Sport", "50")]

# (time, title, episode, hot's genre label, description)
DAY = [
    ("06:00", "בוקר טוב Good Morning", "", "בידור וסרטי מוסיקה", "תוכנית הבוקר"),
    ("20:00", "הבורר 2", "פרק 7", "סדרה", "עורך דין מסתבך. כ ערבית"),
    ("21:30", "הסנדק - The Godfather", "", "סרט", "דרמת פשע"),
    ("23:45", "מהדורת לילה Night News", "", "חדשות וענייני שעה", "חדשות הלילה"),
]
# channel 112 has more programmes than one page of hot's search holds; the news flashes have no description
UPDATES = [("%02d:00" % h, "מבזק Update", "", "חדשות וענייני שעה", "") for h in range(8, 16)]
# walla's day runs past midnight
LATE = ("00:30", "שידור חוזר Rerun", "", "בידור וסרטי מוסיקה", "")


def schedule(chan):
    if chan not in [c[0] for c in CHANNELS]:
        return None
    return sorted(DAY + UPDATES) if chan == "112" else DAY


def title(prog, sep=" "):
    return prog[1] + sep + prog[2] if prog[2] else prog[1]


def program_id(chan, day, index):
    # the channel, the date and the programme's place in that day's schedule
    return "%s%s%02d" % (chan, day.strftime("%Y%m%d"), index)


def find_program(pid):
    try:
        progs = schedule(pid[:3])
        datetime.strptime(pid[3:11], "%Y%m%d")
        return progs[int(pid[11:])]
    except (TypeError, ValueError, IndexError):
        return None


def options(empty_value):
    return "".join('<option value="%s">%s</option>' % (c[0], c[1])
                   for c in [(empty_value, "בחר ערוץ")] + CHANNELS)


def yes(path, query, form):
    if path == "/yestvguide/channelsSchedule.aspx":
        scheds = "".join('<div><a><img src="../images/logo%s.gif?havila_id=%d&x=1"></a><span>%s</span>'
                         '<div id="divSch_%s"></div></div>' % (c[0], i + 1, c[2], c[0])
                         for i, c in enumerate(CHANNELS))
        return ('<html><body><select id="Wc_Channel2_lstChannels">%s</select>'
                '<div id="Wc_ChannelScheduleNew1_divAllSched">%s</div></body></html>' % (options(""), scheds))
    if path == "/yestvguide/Channel.aspx":
        datetime.strptime(query["date"][0], "%d/%m/%Y")
        progs = schedule(query["chnl_id"][0].strip())
        if progs is not None:
            rows = "".join("<tr><td>%s</td><td><b>%s</b><span>%s</span></td></tr>" % (p[0], title(p), p[4])
                           for p in progs)
            return '<html><body><table class="channelTimeTbl">%s</table></body></html>' % rows


def hot(path, query, form):
    if path == "/heb/TV/TVGuide/LineUpAdvanceSearch/":
        return '<html><body><select id="comboChannels">%s</select></body></html>' % options("-")
    if path == "/PageHandlers/LineUpAdvanceSearch.aspx":
        chan, page = query["channel"][0], int(query["pageIndex"][0])
        day = datetime.strptime(query["startDate"][0].split(" ")[0], "%d/%m/%Y")
        progs = schedule(chan)
        if progs is None:
            return None
        number = [c[2] for c in CHANNELS if c[0] == chan][0]
        rows = list(enumerate(progs))[(page - 1) * 10:page * 10]
        head = '<input type="hidden" value="%d"/>' % page
        if not rows:
            return head + '<p id="noData">אין נתונים</p>'
        body = ""
        for n, (i, p) in enumerate(rows):
            # the cells sit at odd child indexes, whitespace text between them
            logo = '<img alt="" width="40" height="30" src="\\Images\\Logos\\ch %s.gif">' % chan if n == 0 else ""
            body += ('<tr class="even" onclick="window.location = \'showTime.aspx?LineUpId=%s\';">\n'
                     '<td>%s</td>\n<td>%s</td>\n<td>%s</td>\n<td>%s</td>\n<td> %s %s</td>\n</tr>\n'
                     % (program_id(chan, day, i), logo, number, title(p), p[3], day.strftime("%d/%m/%Y"), p[0]))
        return head + "<table><tbody><tr><th>תוכנית</th></tr>\n%s</tbody></table>" % body
    if path == "/heb/TV/TVGuide/ShowTime/.aspx":
        prog = find_program(query["LineUpId"][0])
        if prog is not None:
            # a programme without a description gets the page without its table
            table = ('<table><tbody><tr valign="top"><td colspan="2" class="normal">\n%s\n'
                     '</td></tr></tbody></table>' % prog[4]) if prog[4] else ""
            return ('<html><body><div></div><div><div></div><div></div><div><div></div><div></div><div></div>'
                    '<div><div>%s</div></div></div></div></body></html>' % table)


def walla(path, query, form):
    parts = query.get("w", [""])[0].split("/")
    if path != "/" or parts[:3] != ["", "3", ""]:
        return None
    if len(parts) == 3:
        cells = "".join('<tr><td class="bbr2 ch_name_td w2b"><a href="/?w=/3/%s">%s</a></td><td></td>'
                        '<td><a href="/?w=/3/%s"><img src="http://tv.walla.co.il/logo/%s.gif"></a></td></tr>'
                        % (c[0], c[1], c[0], c[0]) for c in CHANNELS)
        return "<html><body><table>%s</table></body></html>" % cells
    if len(parts) == 7:
        datetime.strptime(parts[5], "%Y-%m-%d")
        progs = schedule(parts[3])
        if progs is not None:
            tables = "<table><tr><td>פרסומת</td><td>05:55</td></tr></table>"
            tables += "".join('<table><tr><td><a href="/?w=/3/%s/%d">%s</a></td><td>%s</td></tr></table>'
                              % (parts[3], i, title(p), p[0]) for i, p in enumerate(progs + [LATE]))
            return ('<html><body><table class="wp-0-b"><tr><td>וואלה</td></tr></table>'
                    '<table class="wp-0-b"><tr><td>לוח שידורים</td></tr><tr><td>%s</td></tr></table>'
                    '</body></html>' % tables)


def ynet(path, query, form):
    if path == "/home/0,7340,L-1421,00.html":
        return '<html><body><select name="lstChannels">%s</select></body></html>' % options("")
    if path == "/home/0,7340,L-1422,00.html" and form:
        chan = form["lstChannels"][0]
        day = datetime.strptime(form["lstDate"][0], "%d/%m/%Y")
        progs = schedule(chan)
        # the time stands 24 characters into its cell
        rows = "".join('<tr><td><a href="/Ext/App/Ency/Items/CdaEncyNavigation/1,9607,%s,00.html">%s</a></td>'
                       '<td>%s%s</td></tr>' % (program_id(chan, day, i), title(p, " - "), " " * 24, p[0])
                       for i, p in enumerate(progs or []))
        # a channel without listings gets the results page without the schedule table
        table = '<table style="line-height:16pt">%s</table>' % rows if progs else ""
        return ('<html><body><img src="/PicServer/%s/1.gif">'
                '<table style="line-height:16pt"><tr><td>תוצאות</td></tr></table>'
                '%s</body></html>' % (chan, table))
    if path.startswith("/Ext/App/Ency/Items/CdaAppEncyTVProgram/1,9607,L-") and path.endswith(",00.html"):
        prog = find_program(path.split(",")[2][2:])
        if prog is not None:
            # a programme without a description gets the page without it
            return '<html><body>%s</body></html>' % ('<font class="text12">\n%s\n</font>' % prog[4] if prog[4] else "")


SITES = {"www.yes.co.il": yes, "www.hot.net.il": hot, "tv.walla.co.il": walla, "www.ynet.co.il": ynet}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, form):
        url = urlsplit(self.path)
        site = SITES.get(url.hostname or self.headers.get("Host", ""))
        try:
            page = site(url.path, parse_qs(url.query), form) if site else None
        except (KeyError, ValueError):
            page = None
        data = (page or "Not Found").encode("utf-8")
        self.send_response(200 if page else 404)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.answer(None)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        self.answer(parse_qs(body))


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
