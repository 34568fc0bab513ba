#!/bin/bash
# Points smtp.163.com at this machine, makes Mono trust a self-signed certificate for it and starts
# the mail stand-in (stubs/mail_server.py) in the background; its mails go to /tmp/smtp.163.com.mails.
# Run as root after the README's install step.
set -e
cd "$(dirname "$0")"
grep -q " smtp.163.com" /etc/hosts || echo "127.0.0.1 smtp.163.com" >> /etc/hosts
cert=/usr/local/share/ca-certificates/smtp.163.com.crt key=/etc/ssl/private/smtp.163.com.key
if [ ! -f $cert ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout $key -out $cert \
        -subj /CN=smtp.163.com -addext subjectAltName=DNS:smtp.163.com 2>/dev/null
    update-ca-certificates >/dev/null
    cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
fi
pkill -f stubs/mail_server.py || true
nohup /usr/bin/python3 "$PWD/mail_server.py" $cert $key /tmp/smtp.163.com.mails >/tmp/smtp.163.com.log 2>&1 &
sleep 1
