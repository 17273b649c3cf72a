#!/usr/bin/env bash
# Start script of the stand-ins: makes a self-signed certificate, starts the stand-in for the app's
# server and sign-in service (stubs/server) on https://127.0.0.1:5443, puts the stand-in browser
# (stubs/bin/xdg-open) first on PATH, runs the given command, then stops the server.
#   bash stubs/run.sh dotnet test
#   NORVINIA_EMPLOYEE=admin bash stubs/run.sh dotnet run --project stubs/host
# With no command it keeps the server running until Ctrl-C. Exit code: the command's.
set -u
STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
RUN="$STUBS/.run"
URL="https://127.0.0.1:5443/"
mkdir -p "$RUN/outbox"

# Certificate for 127.0.0.1 and localhost, made here and never committed (stubs/.run is git-ignored).
if ! openssl x509 -checkend 86400 -noout -in "$RUN/cert.pem" >/dev/null 2>&1 || [ ! -s "$RUN/key.pem" ]; then
  openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -days 30 \
    -subj "/CN=norvinia stand-in" -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
    -addext "extendedKeyUsage=serverAuth" -keyout "$RUN/key.pem" -out "$RUN/cert.pem" >/dev/null 2>&1 \
    || { echo "run.sh: openssl could not make the certificate" >&2; exit 1; }
  chmod 600 "$RUN/key.pem"
fi
# Trust it next to the machine's usual roots (so NuGet and other https still work under the command).
base=/etc/ssl/certs/ca-certificates.crt
for f in "${SSL_CERT_FILE:-}" "${CURL_CA_BUNDLE:-}"; do
  [ -n "$f" ] && [ -f "$f" ] && [ "$f" != "$RUN/ca-bundle.pem" ] && { base="$f"; break; }
done
{ [ -f "$base" ] && cat "$base"; cat "$RUN/cert.pem"; } >"$RUN/ca-bundle.pem"
export SSL_CERT_FILE="$RUN/ca-bundle.pem" CURL_CA_BUNDLE="$RUN/ca-bundle.pem"
export PATH="$STUBS/bin:$PATH"
export NORVINIA_OUTBOX="$RUN/outbox"

if curl -sk -o /dev/null --max-time 2 "$URL"; then
  old="$(cat "$RUN/server.pid" 2>/dev/null)"
  echo "run.sh: something already answers on $URL${old:+ (pid $old from an earlier run?)}; stop it first" >&2; exit 1
fi
if ! dotnet build "$STUBS/server/server.csproj" -c Release --nologo -v q >"$RUN/build.log" 2>&1; then
  cat "$RUN/build.log" >&2; echo "run.sh: the server did not build" >&2; exit 1
fi

Kestrel__Certificates__Default__Path="$RUN/cert.pem" Kestrel__Certificates__Default__KeyPath="$RUN/key.pem" \
  dotnet "$STUBS/server/bin/Release/net10.0/server.dll" >"$RUN/server.log" 2>&1 </dev/null &
SERVER=$!
echo "$SERVER" >"$RUN/server.pid"
stop() { kill "$SERVER" 2>/dev/null && wait "$SERVER" 2>/dev/null; rm -f "$RUN/server.pid"; }
trap stop EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

for _ in $(seq 1 150); do
  curl -s -o /dev/null --max-time 2 "$URL" && break
  if ! kill -0 "$SERVER" 2>/dev/null; then
    cat "$RUN/server.log" >&2; echo "run.sh: the server stopped at start" >&2; exit 1
  fi
  sleep 0.2
done
curl -s -o /dev/null --max-time 2 "$URL" || { cat "$RUN/server.log" >&2; echo "run.sh: the server does not answer on $URL" >&2; exit 1; }
echo "run.sh: server on $URL (employee ${NORVINIA_EMPLOYEE:-default}); log $RUN/server.log, mails $RUN/outbox" >&2

if [ $# -eq 0 ]; then wait "$SERVER"; exit $?; fi
# The command runs as a child we wait for (so a signal to this script reaches it and the server is
# still stopped); it keeps this script's standard input.
"$@" <&0 &
CMD=$!
trap 'kill -INT "$CMD" 2>/dev/null' INT
trap 'kill -TERM "$CMD" 2>/dev/null' TERM
wait "$CMD"; rc=$?
while kill -0 "$CMD" 2>/dev/null; do wait "$CMD"; rc=$?; done
exit $rc
