#!/bin/bash
# Puts a fresh self-signed "CN=LandeRen Test" certificate with its key into Mono's LocalMachine My store and writes its SHA-1 thumbprint to the file $1.
set -e
out=${1:?usage: $0 THUMBPRINT_FILE}
password=test
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT

# certmgr -del takes the "Unique Hash" that certmgr -list shows.
for hash in $(certmgr -list -c -m My | awk '/Subject Name: +CN=LandeRen Test$/ { m = 1 } /Unique Hash:/ { if (m) print $3; m = 0 }'); do
    certmgr -del -c -m My "$hash" >/dev/null
done

openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=LandeRen Test" -keyout "$tmp/key.pem" -out "$tmp/cert.pem" 2>/dev/null
openssl pkcs12 -export -legacy -inkey "$tmp/key.pem" -in "$tmp/cert.pem" -out "$tmp/cert.pfx" -passout "pass:$password"
certmgr -add -c -m -p "$password" My "$tmp/cert.pfx" >/dev/null
openssl x509 -in "$tmp/cert.pem" -noout -fingerprint -sha1 | sed 's/.*=//; s/://g' > "$out"
