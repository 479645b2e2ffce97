#!/usr/bin/env bash
# Starts the stand-in server (SEF, eOtpremnica, licence hosts, api.example.com) on 127.0.0.1:443:
# makes a local CA and a server certificate for those names, trusts the CA system-wide and in Mono's
# store (cert-sync once more: Mono's hook drops a changed CA of the same name and does not add it),
# maps the names to this machine in /etc/hosts, builds and starts the server in the background and
# waits until it answers. Its PID is left in .run/server.pid.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/.run"
names="efaktura.mfin.gov.rs demoefaktura.mfin.gov.rs api.eotpremnica.mfin.gov.rs api.demoeotpremnica.mfin.gov.rs licence-server.example licenca.example api.example.com"
mkdir -p "$run"

if [ ! -f "$run/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=EFaktureLinkRS stand-in CA" \
    -keyout "$run/ca.key" -out "$run/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=efaktura.mfin.gov.rs" -keyout "$run/server.key" -out "$run/server.csr" 2>/dev/null
  printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\n' "$(printf 'DNS:%s,' $names | sed 's/,$//')" > "$run/ext.cnf"
  openssl x509 -req -in "$run/server.csr" -CA "$run/ca.crt" -CAkey "$run/ca.key" -CAcreateserial -days 825 \
    -extfile "$run/ext.cnf" -out "$run/server.crt" 2>/dev/null
fi
cp "$run/ca.crt" /usr/local/share/ca-certificates/efakturelinkrs-stand-in.crt
update-ca-certificates >/dev/null 2>&1
! command -v cert-sync >/dev/null || cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1
for n in $names; do
  grep -qE "^127\.0\.0\.1[[:space:]].*[[:space:]]$n([[:space:]]|$)" /etc/hosts || echo "127.0.0.1 $n" >> /etc/hosts
done

bash "$here/stop.sh"
dotnet build "$here/StandIn.csproj" -c Release -o "$run/bin" -nologo -v q >/dev/null
nohup dotnet "$run/bin/StandIn.dll" --port 443 --cert "$run/server.crt" --key "$run/server.key" --keys "$here/kljucevi.txt" \
  > "$run/server.log" 2>&1 &
echo $! > "$run/server.pid"
for i in $(seq 1 60); do
  if curl -s -o /dev/null --cacert "$run/ca.crt" https://api.example.com/data; then
    echo "stand-in server running (PID $(cat "$run/server.pid")), log: $run/server.log"
    exit 0
  fi
  sleep 1
done
echo "stand-in server did not start; see $run/server.log" >&2
exit 1
