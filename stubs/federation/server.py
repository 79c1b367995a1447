#!/usr/bin/python3
# Stand-in of the federation's web services that the main program (002) calls by host name over HTTPS:
#  - the federation API (fidis... port 9090): /auth/clientRegistration, /auth/login, the GET paths /asd/asd,
#    /competitionType/competitionType, /localita/comuni, /localita/province, /member/getMembers,
#    /gare/getCompetitions (JSON body, Bearer token) and the uploads /gare/shootersOrder, /gare/individualResults,
#    /gare/teamResults;
#  - the registry export (sif2020... port 443): /api/quariza/getExport/{year}, one member a line, '|'-separated;
#  - the IP service (checkip... port 443): the caller's address.
# It answers from its own database (stubs/federation/federazione.sql, on this machine's MariaDB) and keeps what
# the uploads send there. The host names point here through hosts entries, the certificate is the local
# authority's (.ci/stubs-setup.sh). Start (as root, for port 443):  /usr/bin/python3 stubs/federation/server.py
import datetime
import json
import re
import secrets
import ssl
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

import pymysql

CERT = "/etc/gestgare-stubs/server.pem"
KEY = "/etc/gestgare-stubs/server-key.pem"
PORTS = (9090, 443)
DB = dict(host="127.0.0.1", user="federazione", password="federazione", database="federazione", charset="utf8mb4")
UPLOADS = ("/gare/shootersOrder", "/gare/individualResults", "/gare/teamResults")


def query(sql, *args):
    conn = pymysql.connect(**DB)
    try:
        with conn.cursor(pymysql.cursors.DictCursor) as cur:
            cur.execute(sql, args)
            rows = cur.fetchall()
        conn.commit()
        return rows
    finally:
        conn.close()


def data_it(text):
    """dd/MM/yyyy of the requests as a date, None when it is not one."""
    try:
        return datetime.datetime.strptime(text, "%d/%m/%Y").date()
    except (TypeError, ValueError):
        return None


def istante(text):
    """lastUpdate as the main program writes it (yyyy-MM-ddTHH:mm:sszz, zz = hours of the offset) in epoch seconds."""
    try:
        return datetime.datetime.strptime((text or "").strip() + "00", "%Y-%m-%dT%H:%M:%S%z").timestamp()
    except ValueError:
        return None


def elenco(testo):
    return [v.strip() for v in testo.split(",") if v.strip() != ""]


class Federazione(BaseHTTPRequestHandler):
    def rispondi(self, stato, corpo, tipo="application/json; charset=utf-8"):
        dati = (corpo if isinstance(corpo, str) else json.dumps(corpo)).encode("utf-8")
        self.send_response(stato)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(dati)))
        self.end_headers()
        self.wfile.write(dati)

    def corpo(self):
        lunghezza = int(self.headers.get("Content-Length") or 0)
        testo = self.rfile.read(lunghezza).decode("utf-8") if lunghezza > 0 else ""
        return json.loads(testo) if testo.strip() != "" else {}

    def do_GET(self):
        self.servi("GET")

    def do_POST(self):
        self.servi("POST")

    def servi(self, metodo):
        try:
            host = (self.headers.get("Host") or "").split(":")[0].lower()
            if host.startswith("checkip."):
                return self.rispondi(200, self.client_address[0], "text/plain; charset=utf-8")
            if host.startswith("sif2020."):
                m = re.match(r"^/api/quariza/getExport/(\d{4})$", self.path)
                if metodo != "GET" or not m:
                    return self.rispondi(404, {"message": "Not found"})
                return self.rispondi(200, esportazione(int(m.group(1))), "text/plain; charset=utf-8")
            try:
                richiesta = self.corpo()
            except ValueError:
                return self.rispondi(400, {"message": "Invalid JSON body"})
            if metodo == "POST" and self.path == "/auth/clientRegistration":
                return self.registra(richiesta)
            if metodo == "POST" and self.path == "/auth/login":
                return self.accedi(richiesta)
            autorizzazione = self.headers.get("Authorization") or ""
            token = autorizzazione[7:].strip() if autorizzazione.startswith("Bearer ") else ""
            if token == "" or not query("select * from token where Token = %s", token):
                return self.rispondi(401, {"message": "Unauthorized"})
            if metodo == "GET" and self.path in LETTURE:
                return self.rispondi(200, LETTURE[self.path](richiesta))
            if metodo == "POST" and self.path in UPLOADS:
                codice = str(richiesta.get("competitionCode") or "")
                query("insert into ricevuti values (%s, %s, %s, now()) on duplicate key update Corpo = values(Corpo), Ricevuto = now()",
                      self.path, codice, json.dumps(richiesta))
                return self.rispondi(200, {"message": "Received", "competitionCode": codice})
            return self.rispondi(404, {"message": "Not found"})
        except Exception as errore:
            return self.rispondi(500, {"message": str(errore)})

    def registra(self, richiesta):
        utente = richiesta.get("username")
        if not query("select * from utenti where Username = %s and Password = %s", utente, richiesta.get("password")):
            return self.rispondi(400, {"message": "Invalid username or password"})
        client = str(uuid.uuid4())
        query("insert into clienti values (%s, %s, %s, now())", client, utente, richiesta.get("clientName"))
        return self.rispondi(200, {"clientId": client})

    def accedi(self, richiesta):
        righe = query("select c.ClientId from utenti u join clienti c on c.Username = u.Username "
                      "where u.Username = %s and u.Password = %s and c.ClientId = %s",
                      richiesta.get("username"), richiesta.get("password"), richiesta.get("clientId"))
        if not righe:
            return self.rispondi(401, {"message": "Invalid credentials"})
        token = secrets.token_hex(32)
        query("insert into token values (%s, %s, now())", token, righe[0]["ClientId"])
        return self.rispondi(200, {"token": token})


def anno(richiesta):
    return int(richiesta.get("year") or datetime.date.today().year)


def societa(richiesta):
    righe = query("select * from asd where Anno = %s order by AsdCode", anno(richiesta))
    return [{"asdCode": r["AsdCode"], "asdDescription": r["AsdDescription"], "asdAffStatus": r["AsdAffStatus"],
             "legalResidence": {"address": r["Address"], "city": r["City"]}} for r in righe]


def tipi_gara(richiesta):
    righe = query("select * from competitiontype order by Id")
    return [{"id": r["Id"], "name": r["Name"], "type": r["Type"], "status": r["Status"], "corporate": bool(r["Corporate"])}
            for r in righe]


def comuni(richiesta):
    righe = query("select * from comuni order by Id")
    return [{"id": r["Id"], "nome": r["Nome"], "siglaProvincia": r["SiglaProvincia"], "codiceIstat": r["CodiceIstat"]}
            for r in righe]


def province(richiesta):
    righe = query("select * from province order by Id")
    return [{"id": r["Id"], "nome": r["Nome"], "codice": r["Codice"], "regione": {"nome": r["Regione"]}} for r in righe]


def specialita(codice, anno_tessera):
    return query("select * from tesserati_specialita where Code = %s and Anno = %s order by Speciality", codice, anno_tessera)


def membri(richiesta):
    sql = "select * from tesserati where Anno = %s"
    parametri = [anno(richiesta)]
    if "lastUpdate" in richiesta:
        dopo = istante(richiesta.get("lastUpdate"))
        if dopo is None:
            raise ValueError("lastUpdate is not a date")
        sql += " and unix_timestamp(Aggiornato) > %s"
        parametri.append(dopo)
    risposta = []
    for r in query(sql + " order by Code", *parametri):
        nascita = r["BirthDate"].strftime("%d/%m/%Y 00:00:00") if r["BirthDate"] else None
        dettagli = [{"speciality": s["Speciality"], "category": s["Category"], "qualification": s["Qualification"]}
                    for s in specialita(r["Code"], r["Anno"])]
        risposta.append({"data": {
            "personalInfo": {"lastName": r["LastName"], "firstName": r["FirstName"], "cf": r["Cf"],
                             "birthDate": nascita, "gender": r["Gender"]},
            "sportingInfo": {"code": r["Code"], "asdCode": r["AsdCode"], "codeMembershipCard": r["CodeMembershipCard"],
                             "specialitiesDetail": dettagli}}})
    return risposta


def gare(richiesta):
    sql = "select * from gare where Federale = %s"
    parametri = [1 if str(richiesta.get("isFederal", "1")) == "1" else 0]
    if richiesta.get("from"):
        sql += " and DataA >= %s"
        parametri.append(data_it(richiesta.get("from")))
    if richiesta.get("to"):
        sql += " and DataDa <= %s"
        parametri.append(data_it(richiesta.get("to")))
    if richiesta.get("asdCode"):
        sql += " and AsdCode = %s"
        parametri.append(richiesta.get("asdCode"))
    if None in parametri:
        raise ValueError("from and to are dates dd/MM/yyyy")
    risposta = []
    for g in query(sql + " order by DataDa, CompetitionCode", *parametri):
        gruppi = [{"groupIdSIF": r["GroupIdSIF"], "groupName": r["GroupName"], "speciality": r["Speciality"],
                   "categories": elenco(r["Categories"]), "qualifications": elenco(r["Qualifications"]),
                   "finalType": r["FinalType"]}
                  for r in query("select * from gare_gruppi where CompetitionCode = %s order by GroupIdSIF", g["CompetitionCode"])]
        risposta.append({"competitionCode": g["CompetitionCode"], "competitionName": g["CompetitionName"],
                         "asdCode": g["AsdCode"], "from": g["DataDa"].strftime("%d/%m/%Y"), "to": g["DataA"].strftime("%d/%m/%Y"),
                         "competitionType": g["CompetitionType"], "speciality": g["Speciality"],
                         "categories": elenco(g["Categories"]), "qualifications": elenco(g["Qualifications"]),
                         "price": g["Price"], "judges": [], "groups": gruppi, "composition": g["Composition"],
                         "numberComponents": g["NumberComponents"], "numberPlates": g["NumberPlates"]})
    return risposta


def esportazione(anno_tessera):
    """The year's members, one a line: 0 card, 2 surname, 3 name, 5 birth date, 8 sex, 9 fiscal code,
    11 previous card, 12 year, 13 club, 16 specialities 'spec,cat,qual;...'."""
    righe = []
    for r in query("select * from tesserati where Anno = %s order by Code", anno_tessera):
        campi = [""] * 17
        campi[0] = r["Code"]
        campi[2] = r["LastName"]
        campi[3] = r["FirstName"]
        campi[5] = r["BirthDate"].strftime("%d/%m/%Y") if r["BirthDate"] else ""
        campi[8] = r["Gender"]
        campi[9] = r["Cf"]
        campi[11] = r["CodeMembershipCard"]
        campi[12] = str(r["Anno"])
        campi[13] = r["AsdCode"]
        campi[16] = ";".join(s["Speciality"] + "," + s["Category"] + "," + s["Qualification"] for s in specialita(r["Code"], r["Anno"]))
        righe.append("|".join(campi) + "\r\n")
    return "".join(righe)


LETTURE = {"/asd/asd": societa, "/competitionType/competitionType": tipi_gara, "/localita/comuni": comuni,
           "/localita/province": province, "/member/getMembers": membri, "/gare/getCompetitions": gare}


def main():
    contesto = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    contesto.load_cert_chain(CERT, KEY)
    serventi = []
    for porta in PORTS:
        servente = ThreadingHTTPServer(("127.0.0.1", porta), Federazione)
        servente.socket = contesto.wrap_socket(servente.socket, server_side=True, do_handshake_on_connect=False)
        serventi.append(servente)
    for servente in serventi[1:]:
        threading.Thread(target=servente.serve_forever, daemon=True).start()
    print("federation stand-in on ports", PORTS, flush=True)
    serventi[0].serve_forever()


if __name__ == "__main__":
    main()
