#!/usr/bin/python3
"""Stand-in for the mail server smtp.163.com, which cannot be had here: Debian's python3-aiosmtpd on
127.0.0.1:25 with STARTTLS (the old TLS settings that Mono's SmtpClient needs) and a login that it
accepts. Each mail it receives is printed and appended, decoded, to the file MAILS.

    /usr/bin/python3 stubs/mail_server.py CERT KEY MAILS
"""
import email
import email.policy
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class Handler:
    async def handle_DATA(self, server, session, envelope):
        mail = email.message_from_bytes(envelope.content, policy=email.policy.default)
        text = "To: %s\nSubject: %s\n%s\n" % (", ".join(envelope.rcpt_tos), mail["Subject"], mail.get_content())
        print(text, flush=True)
        with open(sys.argv[3], "a", encoding="utf-8") as f:
            f.write(text)
        return "250 OK"


context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(sys.argv[1], sys.argv[2])
Controller(Handler(), hostname="127.0.0.1", port=25, tls_context=context, require_starttls=True,
           authenticator=lambda *args: AuthResult(success=True), auth_require_tls=True).start()
threading.Event().wait()
