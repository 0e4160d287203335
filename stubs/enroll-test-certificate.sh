#!/usr/bin/env bash
# STAND-IN for enrolling a user's certificate: in place of a real certification authority issuing
# the user a certificate, and of Windows' certificate stores, it makes a test CA, its CRL and a
# user certificate with its key (openssl), and puts them into Mono's stores for the current user:
# the user certificate with its key in My, the CA in Trust and the CRL under CA.
set -euo pipefail
certs="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certs"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
cd "$work"

cat > ca.cnf <<'EOF'
[ ca ]
default_ca = testca
[ testca ]
database = index.txt
serial = serial
crlnumber = crlnumber
new_certs_dir = .
certificate = ca.pem
private_key = ca.key
default_md = sha256
default_days = 3650
default_crl_days = 3650
policy = anything
crl_extensions = crl_ext
[ anything ]
commonName = supplied
organizationName = optional
countryName = optional
[ crl_ext ]
authorityKeyIdentifier = keyid:always
[ ca_ext ]
basicConstraints = critical, CA:true
keyUsage = critical, keyCertSign, cRLSign
subjectKeyIdentifier = hash
[ user_ext ]
basicConstraints = CA:false
keyUsage = critical, digitalSignature, nonRepudiation
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid
EOF
touch index.txt
echo 1000 > serial
echo 1000 > crlnumber
password=$(openssl rand -hex 12)

openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 \
  -subj "/C=PL/O=Testy/CN=Testowe CA" -config ca.cnf -extensions ca_ext 2>/dev/null
openssl req -newkey rsa:2048 -nodes -keyout user.key -out user.csr -subj "/C=PL/O=Testy/CN=Jan Testowy" 2>/dev/null
openssl ca -batch -config ca.cnf -extensions user_ext -in user.csr -out user.pem -notext 2>/dev/null
openssl ca -config ca.cnf -gencrl -out ca.crl.pem 2>/dev/null
openssl crl -in ca.crl.pem -outform DER -out ca.crl
openssl x509 -in ca.pem -outform DER -out ca.cer
# Mono reads only the older PKCS#12 encryption.
openssl pkcs12 -export -in user.pem -inkey user.key -out user.pfx -passout "pass:$password" \
  -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1

certmgr -add -c -p "$password" My user.pfx >/dev/null
certmgr -add -c Trust ca.cer >/dev/null
mkdir -p "$certs/CA"
cp ca.crl "$certs/CA/testowe-ca.crl"
echo "W magazynie My: CN=Jan Testowy, wystawca CN=Testowe CA (zaufany, z listą CRL)."
