# Starts the stand-in of stubs/ (stub.py) for the current HOME; source it from bash.
# Makes its certificate, adds it to Mono's trust of this HOME, starts it in the background,
# waits until it listens, then exports http_proxy, STUB_PID and OBRORIO_STUB_LOGS (its log folder).
OBRORIO_STUB_LOGS=$HOME/stub
mkdir -p "$OBRORIO_STUB_LOGS"
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=licensing.example \
  -addext "subjectAltName=DNS:secure.licensing.example,DNS:www.licensing.example" \
  -keyout "$OBRORIO_STUB_LOGS/key.pem" -out "$OBRORIO_STUB_LOGS/cert.pem" 2>/dev/null
cert-sync --quiet --user "$OBRORIO_STUB_LOGS/cert.pem"
python3 "$(dirname "${BASH_SOURCE[0]}")/stub.py" "$OBRORIO_STUB_LOGS" "$OBRORIO_STUB_LOGS/cert.pem" \
  "$OBRORIO_STUB_LOGS/key.pem" 2>>"$OBRORIO_STUB_LOGS/access.log" &
STUB_PID=$!
for i in $(seq 100); do [ -s "$OBRORIO_STUB_LOGS/port" ] && break; sleep 0.1; done
[ -s "$OBRORIO_STUB_LOGS/port" ] || { echo "the stand-in did not start" >&2; return 1; }
export http_proxy=http://127.0.0.1:$(cat "$OBRORIO_STUB_LOGS/port") STUB_PID OBRORIO_STUB_LOGS
