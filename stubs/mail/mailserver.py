#!/usr/bin/python3
# Stand-in for the mail host 002 sends through: smtps.aruba.it, port 465, SMTP with TLS from the first byte
# (SMTPS). Used by the support request (Assistenza), the firing-order PDFs (PDFTiratori) and the competition
# copy (Utilita): InviaEmailConAllegato connects, logs in and sends one message with one attachment.
# aiosmtpd does the SMTP work; this file adds only:
#  - the login check: AUTH PLAIN/LOGIN succeeds only for a "user password" line of the accounts file beside it
#    (else 535); sending without logging in is refused (530);
#  - the handler: each message received is kept whole (attachments included) as one .eml file in the spool folder
#    /var/spool/gestgare-mail, named by arrival time;
#  - the start: a TLS listener with the stand-in certificate (.ci/stubs-setup.sh makes it and points the name here).
# Start (as root, for port 465):  /usr/bin/python3 stubs/mail/mailserver.py
import asyncio, datetime, logging, os, ssl, warnings
from aiosmtpd.smtp import SMTP, AuthResult

# aiosmtpd warns on each connection that AUTH is allowed without STARTTLS; here TLS is on from the first byte.
warnings.filterwarnings("ignore", "Requiring AUTH while not requiring TLS")
logging.getLogger("mail.log").setLevel(logging.ERROR)

CERT = "/etc/gestgare-stubs/server.pem"
KEY = "/etc/gestgare-stubs/server-key.pem"
SPOOL = "/var/spool/gestgare-mail"
ACCOUNTS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "accounts")

accounts = {}
with open(ACCOUNTS, encoding="utf-8") as f:
    for line in f:
        if line.strip() and not line.lstrip().startswith("#"):
            user, password = line.split(None, 1)
            accounts[user] = password.strip()


def check_login(server, session, envelope, mechanism, auth_data):
    user, password = auth_data.login.decode(), auth_data.password.decode()
    ok = accounts.get(user) == password
    print(f"AUTH {mechanism} {user}: {'accepted' if ok else 'refused'}", flush=True)
    return AuthResult(success=ok, handled=False, auth_data=auth_data)  # handled=False: aiosmtpd answers 535


class Spool:
    async def handle_DATA(self, server, session, envelope):
        name = datetime.datetime.now().strftime("%Y%m%d-%H%M%S-%f") + ".eml"
        with open(os.path.join(SPOOL, name), "xb") as f:
            f.write(envelope.original_content)
        print(f"{name}: from {envelope.mail_from} to {', '.join(envelope.rcpt_tos)}, "
              f"{len(envelope.original_content)} bytes", flush=True)
        return "250 OK"


async def main():
    os.makedirs(SPOOL, exist_ok=True)
    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.load_cert_chain(CERT, KEY)
    loop = asyncio.get_running_loop()
    server = await loop.create_server(
        lambda: SMTP(Spool(), hostname="smtps.aruba.it", authenticator=check_login, auth_required=True,
                     auth_require_tls=False, loop=loop),  # TLS is already on from the first byte
        "127.0.0.1", 465, ssl=context)
    print(f"SMTPS on 127.0.0.1:465, spool {SPOOL}, {len(accounts)} accounts", flush=True)
    await server.serve_forever()

asyncio.run(main())
