#!/usr/bin/env python3
"""Stand-in for the Elasticsearch server that ElasticsearchService (platform) searches.

Serves POST /{index}/_search on the port of the ElasticSearchServerUrl environment variable. The index
is a site's Code; its documents are built on every request from the site database (env OBMEMEX_DB),
as the platform's indexer would: one document per enabled product placed in a category of that site; the
index "{Code}-sitesearch" holds the site's articles, categories, products, vendors and forum threads (site search),
and "{Code}-articles" one document per enabled article of that site (article lists).
Evaluates the part of the query language the service sends: function_score (field_value_factor,
score_mode/boost_mode sum), bool (must, filter, should, must_not), match_all, multi_match
(cross_fields, operator and), term, terms, exists; min_score, sort, from/size and terms aggregations.
"""
import json
import os
import re
import sqlite3
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

CATEGORY = 3  # ContentType.Category
PRODUCT = 4  # ContentType.Product
VENDOR = 5  # ContentType.Vendor
ARTICLE = 6  # ContentType.Article
FORUM_THREAD = 8  # ContentType.ForumThread


def rows(db, sql, *args):
    return db.execute(sql, args).fetchall()


def article_documents(db, code):
    docs = []
    for a in rows(db, "SELECT a.* FROM Article a JOIN Site s ON s.Id = a.SiteId WHERE lower(s.Code) = lower(?) AND a.Enabled = 1", code):
        doc = {"contentId": a["Id"], "siteId": a["SiteId"], "typeId": a["TypeId"], "title": a["Title"], "datePublished": a["DatePublished"],
               "authors": [r[0] for r in rows(db, "SELECT AuthorId FROM ArticleAuthor WHERE ArticleId = ?", a["Id"])]}
        for field, content_type in (("categories", CATEGORY), ("products", PRODUCT), ("vendors", VENDOR), ("articles", ARTICLE), ("searchOptions", 407)):
            doc[field] = [r[0] for r in rows(db, "SELECT AssociatedContentId FROM ContentToContent WHERE ContentType = ? AND ContentId = ? "
                                                 "AND AssociatedContentType = ?", ARTICLE, a["Id"], content_type)]
        docs.append(doc)
    return docs


def build_documents(index):
    db = sqlite3.connect(os.environ["OBMEMEX_DB"])
    db.row_factory = sqlite3.Row
    try:
        if index.endswith("-articles"):
            return article_documents(db, index[:-len("-articles")])
        products = rows(db, "SELECT DISTINCT p.* FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id "
                            "JOIN Category c ON c.Id = l.CategoryId JOIN Site s ON s.Id = c.SiteId "
                            "WHERE lower(s.Code) = lower(?) AND p.Enabled = 1", index)
        docs = []
        for p in products:
            pid = p["Id"]
            doc = {
                "contentId": pid, "name": p["Name"], "catalog": p["CatalogNumber"], "keywords": p["Keywords"],
                "rank": p["Rank"], "searchRank": p["SearchRank"], "hasImage": bool(p["HasImage"]), "featured": p["Rank"] in (3, 4),
                "categories": [r[0] for r in rows(db, "SELECT CategoryId FROM ProductCategoryLink WHERE ProductId = ?", pid)],
                "searchOptions": [r[0] for r in rows(db, "SELECT s.SearchOptionId FROM ProductSearchOption s JOIN SearchOption o "
                                                         "ON o.Id = s.SearchOptionId WHERE s.ProductId = ? AND o.Enabled = 1", pid)],
                "vendors": [{"contentId": v["Id"], "name": v["Name"], "keywords": v["KeyWords"],
                             "manufacturer": bool(v["IsManufacturer"]), "leadEnabled": bool(v["LeadEnabled"]),
                             "showGetQuote": bool(v["ShowGetQuote"]), "parentVendorId": v["ParentVendorId"],
                             "hasImage": bool(v["HasImage"]), "rank": v["Rank"],
                             "prices": [{"flag1": r["Flag1"], "flag2": r["Flag2"], "flag3": r["Flag3"], "flag4": r["Flag4"],
                                         "price": r["Price"], "currency": r["CurrencyId"]}
                                        for r in rows(db, "SELECT c.Flag1, c.Flag2, c.Flag3, c.Flag4, pp.Price, pp.CurrencyId FROM ProductPrice pp "
                                                          "JOIN Country c ON c.Id = pp.CountryId WHERE pp.ProductId = ? AND pp.VendorId = ?", pid, v["Id"])]}
                            for v in rows(db, "SELECT v.*, pv.IsManufacturer, pv.LeadEnabled, pv.ShowGetQuote FROM ProductVendor pv "
                                              "JOIN Vendor v ON v.Id = pv.VendorId WHERE pv.ProductId = ? AND pv.Enabled = 1 ORDER BY pv.Id", pid)],
                "articles": [{"id": a[0], "name": a[1], "count": a[2]}
                             for a in rows(db, "SELECT t.Id, t.ArticleTypeName, COUNT(*) FROM ContentToContent c JOIN Article a ON a.Id = c.ContentId "
                                               "JOIN ArticleType t ON t.Id = a.TypeId WHERE c.ContentType = ? AND "
                                               "c.AssociatedContentType = ? AND c.AssociatedContentId = ? GROUP BY t.Id, t.ArticleTypeName",
                                               ARTICLE, PRODUCT, pid)],
                "specifications": {"searchEnabledSpecs": {}, "searchDisabledSpecs": {}},
            }
            doc["manufacturerId"] = next((v["contentId"] for v in doc["vendors"] if v["manufacturer"]), 0)
            countries = [r[0] for r in rows(db, "SELECT DISTINCT CountryId FROM ProductPrice WHERE ProductId = ?", pid)]
            if countries:
                doc["countries"] = countries
            for s in rows(db, "SELECT s.*, t.SearchEnabled FROM Specification s JOIN SpecificationType t ON t.Id = s.SpecificationTypeId "
                              "WHERE s.ContentType = ? AND s.ContentId = ?", PRODUCT, pid):
                group = "searchEnabledSpecs" if s["SearchEnabled"] else "searchDisabledSpecs"
                doc["specifications"][group][str(s["SpecificationTypeId"])] = {
                    "specificationId": s["Id"], "specTypeId": s["SpecificationTypeId"], "value": s["SpecificationValue"],
                    "enabled": bool(s["Enabled"]), "displayOptions": s["DisplayOptions"]}
            docs.append(doc)
        return docs
    finally:
        db.close()


def build_site_documents(index):
    """The site-search index ("{code}-sitesearch"): one document per enabled article, category, product, vendor
    and forum thread of the site, with its name, text, fixed URL and (articles) type and date."""
    db = sqlite3.connect(os.environ["OBMEMEX_DB"])
    db.row_factory = sqlite3.Row
    try:
        site = rows(db, "SELECT Id FROM Site WHERE lower(Code) = lower(?)", index)
        if not site:
            return []
        sid = site[0]["Id"]
        urls = {(r["ContentType"], r["ContentId"]): r["Url"] for r in rows(db, "SELECT * FROM FixedUrl WHERE SiteId = ? ORDER BY Id DESC", sid)}
        queries = [
            (ARTICLE, "Article", "SELECT a.Id, a.Title AS Name, a.Summary AS Text, a.ThumbnailImageCode IS NOT NULL AS HasImage, a.TypeId AS ArticleTypeId, "
                      "t.ArticleTypeName, a.DatePublished AS PublishedDate, (SELECT group_concat(AssociatedContentId) FROM ContentToContent c WHERE c.ContentType = 6 "
                      "AND c.ContentId = a.Id AND c.AssociatedContentType = 5) AS Vendors FROM Article a LEFT JOIN ArticleType t ON t.Id = a.TypeId "
                      "WHERE a.SiteId = ? AND a.Enabled = 1"),
            (CATEGORY, "Category", "SELECT Id, Name, Description AS Text, HasImage FROM Category WHERE SiteId = ? AND Enabled = 1"),
            (PRODUCT, "Product", "SELECT p.Id, p.Name, p.Keywords AS Text, p.HasImage, (SELECT group_concat(VendorId) FROM ProductVendor v WHERE v.ProductId = p.Id "
                      "AND v.Enabled = 1) AS Vendors FROM Product p WHERE p.SiteId = ? AND p.Enabled = 1"),
            (VENDOR, "Vendor", "SELECT Id, Name, Description AS Text, HasImage, Id AS Vendors FROM Vendor WHERE SiteId = ? AND Enabled = 1"),
            (FORUM_THREAD, "ForumThread", "SELECT h.Id, h.Title AS Name FROM ForumThread h JOIN ForumTopic t ON t.Id = h.TopicId "
                           "WHERE t.SiteId = ? AND h.Enabled = 1"),
        ]
        docs = []
        for number, name, sql in queries:
            for r in rows(db, sql, sid):
                keys = r.keys()
                docs.append({
                    "contentType": name, "contentId": r["Id"], "name": r["Name"], "text": r["Text"] if "Text" in keys else None,
                    "fixedUrl": urls.get((number, r["Id"])), "hasImage": bool(r["HasImage"]) if "HasImage" in keys else False,
                    "articleTypeId": r["ArticleTypeId"] if "ArticleTypeId" in keys else None,
                    "articleTypeName": r["ArticleTypeName"] if "ArticleTypeName" in keys else None,
                    "publishedDate": r["PublishedDate"] if "PublishedDate" in keys else None,
                    "vendors": [int(v) for v in str(r["Vendors"]).split(",")] if "Vendors" in keys and r["Vendors"] is not None else [],
                })
        return docs
    finally:
        db.close()


def values(doc, path):
    """All values at a dotted path; lists are flattened as Elasticsearch does for object arrays."""
    current = [doc]
    for part in re.sub(r"\.(raw|keyword)$", "", path).split("."):
        nxt = []
        for item in current:
            if isinstance(item, dict) and item.get(part) is not None:
                v = item[part]
                nxt.extend(v if isinstance(v, list) else [v])
        current = nxt
    return current


def tokens(text):
    return re.findall(r"[a-z0-9]+", str(text).lower())


def single(clause):
    (kind, body), = clause.items()
    return kind, body


def evaluate(query, doc):
    """Returns (matches, score)."""
    kind, body = single(query)
    if kind == "match_all":
        return True, 1.0
    if kind == "term":
        (field, value), = body.items()
        return value in values(doc, field), 1.0
    if kind == "terms":
        (field, wanted), = body.items()
        return any(v in wanted for v in values(doc, field)), 1.0
    if kind == "exists":
        return len(values(doc, body["field"])) > 0, 1.0
    if kind == "multi_match":
        fields = []
        for f in body["fields"]:
            name, _, boost = f.partition("^")
            fields.append((set(t for v in values(doc, name) for t in tokens(v)), float(boost or 1)))
        score, found = 0.0, []
        for t in tokens(body["query"]):
            boosts = [b for words, b in fields if t in words]
            found.append(bool(boosts))
            score += max(boosts, default=0)
        return all(found) and bool(found), score  # operator "and"
    if kind == "bool":
        def clauses(name):
            c = body.get(name, [])
            return c if isinstance(c, list) else [c]
        score = 0.0
        for q in clauses("must"):
            m, s = evaluate(q, doc)
            if not m:
                return False, 0.0
            score += s
        for q in clauses("filter"):
            if not evaluate(q, doc)[0]:
                return False, 0.0
        for q in clauses("must_not"):
            if evaluate(q, doc)[0]:
                return False, 0.0
        should = [evaluate(q, doc) for q in clauses("should")]
        if should and not clauses("must") and not clauses("filter") and not any(m for m, _ in should):
            return False, 0.0
        return True, score + sum(s for m, s in should if m)
    if kind == "function_score":  # score_mode and boost_mode "sum"
        m, s = evaluate(body["query"], doc)
        if not m:
            return False, 0.0
        for f in body["functions"]:
            fvf = f["field_value_factor"]
            vals = values(doc, fvf["field"])
            s += float(vals[0] if vals else fvf["missing"]) * float(fvf["factor"])
        return True, s


def search(docs, request):
    hits = []
    for doc in docs:
        m, score = evaluate(request["query"], doc)
        if m and score >= request.get("min_score", 0):
            hits.append((score, doc))
    sort = request["sort"]
    for key in reversed(sort):
        field, spec = single(key)
        if field == "_score":
            hits.sort(key=lambda h: h[0], reverse=(spec["order"] == "desc"))
        else:
            hits.sort(key=lambda h: str((values(h[1], field) or [""])[0]).lower(), reverse=(spec["order"] == "desc"))
    scored = any(single(k)[0] == "_score" for k in sort)
    start, size = request.get("from", 0), request["size"]
    answer = {"hits": {"total": len(hits), "max_score": max((h[0] for h in hits), default=None) if scored else None,
                       "hits": [{"_id": str(d["contentId"]), "_score": s if scored else None, "_source": d}
                                for s, d in hits[start:start + size]]}}
    aggs = request.get("aggs")
    if aggs:
        answer["aggregations"] = {}
        for name, agg in aggs.items():
            terms = agg["terms"]
            counts = {}
            for _, d in hits:
                for v in set(values(d, terms["field"])):
                    counts[v] = counts.get(v, 0) + 1
            buckets = sorted(counts.items(), key=lambda kv: (-kv[1], kv[0]))[:terms["size"]]
            answer["aggregations"][name] = {"buckets": [{"key": k, "doc_count": c} for k, c in buckets]}
    return answer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        index = urlparse(self.path).path.strip("/").split("/")[0]
        request = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        docs = build_site_documents(index[:-len("-sitesearch")]) if index.endswith("-sitesearch") else build_documents(index)
        data = json.dumps(search(docs, request)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = urlparse(os.environ["ElasticSearchServerUrl"]).port or 9200
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
