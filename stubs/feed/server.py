#!/usr/bin/env python3
"""Stand-in for the video service's web server, on 127.0.0.1:8642 (SearchURL and UrlFileInfo in src/).

GET /recherche/TERM answers an XML feed of the videos of catalogue.json whose title or description
holds TERM (case ignored); GET /info.xml answers info.xml, the file of the newest version."""
import json
import os
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

HERE = os.path.dirname(os.path.abspath(__file__))
SEARCH = "/recherche/"
# Where each field of a catalogue entry stands in a VIDEO of the feed.
PATHS = {"date": "INFOS/PUBLICATION/DATE", "heure": "INFOS/PUBLICATION/HEURE",
         "description": "INFOS/DESCRIPTION", "titre": "INFOS/TITRAGE/TITRE",
         "sous_titre": "INFOS/TITRAGE/SOUS_TITRE", "bas_debit": "MEDIA/VIDEOS/BAS_DEBIT",
         "haut_debit": "MEDIA/VIDEOS/HAUT_DEBIT", "hd": "MEDIA/VIDEOS/HD", "image": "MEDIA/IMAGES/PETIT"}


def feed(term):
    with open(os.path.join(HERE, "catalogue.json"), encoding="utf-8") as f:
        catalogue = json.load(f)
    root = ET.Element("FLUX")
    for video in catalogue:
        if not any(term.lower() in video.get(key, "").lower() for key in ("titre", "description")):
            continue
        node = ET.SubElement(root, "VIDEO")
        for key, path in PATHS.items():
            if key not in video:
                continue
            parent = node
            for name in path.split("/"):
                child = parent.find(name)
                parent = child if child is not None else ET.SubElement(parent, name)
            parent.text = video[key]
    return ET.tostring(root, encoding="utf-8", xml_declaration=True)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path.startswith(SEARCH):
            body = feed(unquote(self.path[len(SEARCH):]))
        elif self.path == "/info.xml":
            with open(os.path.join(HERE, "info.xml"), "rb") as f:
                body = f.read()
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", 8642), Handler).serve_forever()
