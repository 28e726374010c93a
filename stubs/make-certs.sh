#!/usr/bin/env bash
# Makes the test certificates into certs/ (ignored by git) when they are missing: a root CA,
# the merchant's PKCS#12 and the bank's PKCS#12, both issued by that root. Stand-in material
# for the signing library and the gateway stand-in; no real key or certificate.
set -e
cd "$(dirname "$0")/.."
[ -f certs/bank.pfx ] && exit 0
mkdir -p certs
cd certs
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/C=CN/O=Test Bank/CN=Test Root CA" \
    -keyout root.key -out root.pem 2>/dev/null
openssl x509 -in root.pem -outform DER -out test_root.cer
issue() { # name subject password
    openssl req -newkey rsa:2048 -nodes -subj "$2" -keyout "$1.key" -out "$1.csr" 2>/dev/null
    openssl x509 -req -in "$1.csr" -CA root.pem -CAkey root.key -CAcreateserial -days 3650 -out "$1.pem" 2>/dev/null
    openssl pkcs12 -export -inkey "$1.key" -in "$1.pem" -passout "pass:$3" -out "$1.pfx"
}
issue 301310063009501 "/C=CN/O=DRAVIREN/CN=DRAVIREN[301310063009501]" 12345678
issue bank "/C=CN/O=Test Bank/CN=Test Bank Gateway" bank1234
