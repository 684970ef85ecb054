#!/usr/bin/env bash
# Sustituye a los certificados del usuario, que en Windows están en el almacén o en un token:
# crea con openssl una PKI de prueba (raíz, intermedia, firmantes, OCSP, TSA) en DIR y la
# instala con certmgr en el almacén Mono del HOME actual.
# Uso: bash stubs/pki.sh DIR      (puertos: OCSP_PORT=8881 HTTP_PORT=8882 TSA_PORT=8883)
#   DIR/good.{crt,cer,key,pfx}     CN=Firmante Prueba     (válido)
#   DIR/revoked.{crt,cer,key,pfx}  CN=Firmante Revocado   (revocado en inter/index.txt e inter.crl)
#   DIR/root.{crt,cer,key}, DIR/inter.{crt,cer,key}, DIR/ocsp.{crt,key}, DIR/tsa.{crt,key}
#   DIR/ca.pem (raíz+intermedia), DIR/crl/{root,inter}.crl (DER), DIR/ports.env, DIR/openssl.cnf
#   Contraseña de los .pfx: PKI_PASS (por omisión 1234).
set -eu
DIR=${1:?uso: bash stubs/pki.sh DIR}
OCSP_PORT=${OCSP_PORT:-8881} HTTP_PORT=${HTTP_PORT:-8882} TSA_PORT=${TSA_PORT:-8883}
PASS=${PKI_PASS:-1234}
if [ -e "$DIR" ] && [ -n "$(ls -A "$DIR")" ]; then
  [ -f "$DIR/ports.env" ] || { echo "pki.sh: $DIR no está vacío y no es una PKI de prueba" >&2; exit 1; }
  [ -f "$DIR/pids" ] && bash "$(dirname "$0")/servers.sh" stop "$DIR" || true
  rm -rf "$DIR"
fi
mkdir -p "$DIR"/{root,inter,tsa,crl,logs}
DIR=$(cd "$DIR" && pwd); cd "$DIR"
printf 'OCSP_PORT=%s\nHTTP_PORT=%s\nTSA_PORT=%s\nPKI_PASS=%s\n' "$OCSP_PORT" "$HTTP_PORT" "$TSA_PORT" "$PASS" > ports.env
# Series aleatorias de 64 bits que empiezan por 1 (positivas, distintas en cada ejecución).
for d in root inter; do touch $d/index.txt; echo 1$(openssl rand -hex 8 | cut -c2-) > $d/serial; echo 01 > $d/crlnumber; done
echo 01 > tsa/serial

{ printf '[ req ]\ndistinguished_name = dn\nprompt = no\n[ dn ]\n'
  for ca in root inter; do cat <<EOF
[ ${ca}_ca ]
dir = $DIR/$ca
certificate = $DIR/$ca.crt
private_key = $DIR/$ca.key
database = \$dir/index.txt
serial = \$dir/serial
crlnumber = \$dir/crlnumber
new_certs_dir = \$dir
default_md = sha256
default_days = 730
default_crl_days = 7
policy = pol_any
unique_subject = no
copy_extensions = none
EOF
  done; } > openssl.cnf
cat >> openssl.cnf <<EOF
[ pol_any ]
countryName = optional
organizationName = optional
commonName = supplied
[ ext_root ]
basicConstraints = critical,CA:true
keyUsage = critical,keyCertSign,cRLSign
subjectKeyIdentifier = hash
[ ext_inter ]
# Sin AIA OCSP: para la intermedia la suite obtiene Unknown y comprueba su CRL (la de la raíz).
basicConstraints = critical,CA:true,pathlen:0
keyUsage = critical,keyCertSign,cRLSign
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid:always
crlDistributionPoints = URI:http://127.0.0.1:$HTTP_PORT/root.crl
[ ext_signer ]
basicConstraints = CA:false
keyUsage = critical,digitalSignature,nonRepudiation,keyEncipherment
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid:always
authorityInfoAccess = OCSP;URI:http://127.0.0.1:$OCSP_PORT/
crlDistributionPoints = URI:http://127.0.0.1:$HTTP_PORT/inter.crl
[ ext_ocsp ]
basicConstraints = CA:false
keyUsage = critical,digitalSignature
extendedKeyUsage = critical,OCSPSigning
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid:always
[ ext_tsa ]
basicConstraints = CA:false
keyUsage = critical,digitalSignature,nonRepudiation
extendedKeyUsage = critical,timeStamping
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid:always
[ tsa ]
default_tsa = tsa_cfg
[ tsa_cfg ]
serial = $DIR/tsa/serial
crypto_device = builtin
signer_cert = $DIR/tsa.crt
signer_key = $DIR/tsa.key
certs = $DIR/inter.crt
signer_digest = sha256
default_policy = 1.2.3.4.1
other_policies = 1.2.3.4.5
digests = sha1, sha256, sha384, sha512
accuracy = secs:1
ordering = yes
tsa_name = yes
ess_cert_id_chain = no
ess_cert_id_alg = sha1
EOF
export OPENSSL_CONF=$DIR/openssl.cnf
q() { "$@" 2>>logs/openssl.log >/dev/null; }
# Mono no firma con una clave cuyo D, P, Q, DP, DQ o InverseQ es más corto que su largo completo
# ("Incomplete private key - missing CRT."): la clave se hace de nuevo hasta que todos lo tengan.
lleno() { openssl rsa -in "$1.key" -traditional 2>/dev/null | openssl asn1parse | awk -F: '/INTEGER/ { n++; l = length($NF)
  if ((n == 4 && l != 512) || (n > 4 && l != 256)) mal = 1 } END { exit mal }'; }
key() { q openssl genrsa -out "$1.key" 2048; lleno "$1" || key "$1"; }
# csr NOMBRE CN
csr() { key "$1"; q openssl req -new -key "$1.key" -subj "/C=CL/O=Belleria Pruebas/CN=$2" -out "$1.csr"; }
# emitir CA(root_ca|inter_ca) NOMBRE EXTENSIÓN
emitir() { q openssl ca -batch -notext -name "$1" -extensions "$3" -in "$2.csr" -out "$2.crt"; openssl x509 -in "$2.crt" -outform DER -out "$2.cer"; }

csr root "Raiz Pruebas Belleria"
q openssl ca -batch -notext -selfsign -name root_ca -extensions ext_root -keyfile root.key -in root.csr -out root.crt
openssl x509 -in root.crt -outform DER -out root.cer
csr inter "Intermedia Pruebas Belleria"; emitir root_ca inter ext_inter
csr good "Firmante Prueba";    emitir inter_ca good ext_signer
csr revoked "Firmante Revocado"; emitir inter_ca revoked ext_signer
csr ocsp "OCSP Pruebas Belleria"; emitir inter_ca ocsp ext_ocsp
csr tsa "TSA Pruebas Belleria";  emitir inter_ca tsa ext_tsa
cat root.crt inter.crt > ca.pem

q openssl ca -name inter_ca -revoke revoked.crt -crl_reason keyCompromise
q openssl ca -name inter_ca -gencrl -out inter.crl.pem
q openssl ca -name root_ca -gencrl -out root.crl.pem
openssl crl -in inter.crl.pem -outform DER -out crl/inter.crl
openssl crl -in root.crl.pem -outform DER -out crl/root.crl

for s in good revoked; do
  openssl pkcs12 -export -in $s.crt -inkey $s.key -name "$s" -passout "pass:$PASS" \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -out $s.pfx
done
rm -f ./*.csr

# Instalación en el almacén Mono de este HOME (~/.config/.mono/certs y keypairs).
# Antes se quitan los certificados de una ejecución anterior con los mismos CN.
for store in My CA Trust; do
  certmgr -list -c $store 2>/dev/null | awk '
    /Subject Name:/ { s = /Belleria Pruebas/ }
    /Unique Hash:/ && s { print $3 }' | while read -r h; do q certmgr -del -c $store "$h"; done
done
for s in good revoked; do
  yes | q certmgr -importKey -c -p "$PASS" My $s.pfx
  yes | q certmgr -add -c My $s.cer
done
yes | q certmgr -add -c CA inter.cer
yes | q certmgr -add -c Trust root.cer
# En Windows el nombre del almacén no distingue mayúsculas: el código abre "MY" (X509Store por omisión).
# Se enlaza MY a My sólo donde MY no existe; no se borra ninguna carpeta del almacén.
MY="$HOME/.config/.mono/certs/MY"
[ -e "$MY" ] || [ -L "$MY" ] || ln -s My "$MY"
# Las CRL que la suite guardó de una PKI anterior (ApplicationData\Firmar\CRL) ya no valen.
rm -rf "$HOME/.config/Firmar/CRL"
echo "PKI en $DIR (contraseña pfx: $PASS); almacén: $HOME/.config/.mono/certs"
