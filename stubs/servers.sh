# Bash library (sourced by test.sh and start.sh) for the local servers: Debian's prosody seeded from
# stubs/users.csv, and the web service stand-in stubs/Webservice/webservice.py on 127.0.0.1:80/443.
# Functions: servers_install, servers_hosts, servers_cert, servers_start, servers_stop.
SERVERS_STUBS=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
XMPP_RUN=${XMPP_RUN:-/tmp/xmpp-run}
XMPP_PORT=${XMPP_PORT:-5222}
WS_RUN=${WS_RUN:-/tmp/webservice-run}
SERVERS_CERT_DIR=${SERVERS_CERT_DIR:-/var/lib/stubs-webservice-cert}
SERVERS_HOSTS="messaging.example xmpp.messaging.example xmpp2.messaging.example xmpp3.messaging.example www.servidor.example www.mensageiro.example www.messaging-host.example fs.messaging-host.example relay.example"
SERVERS_WEB_HOSTS="www.servidor.example www.mensageiro.example www.messaging-host.example fs.messaging-host.example"
SERVERS_STARTED_PIDS=${SERVERS_STARTED_PIDS-}

servers_install() {
  local need=""
  command -v prosody >/dev/null || need="$need prosody"
  command -v openssl >/dev/null || need="$need openssl"
  command -v python3 >/dev/null || need="$need python3"
  command -v update-ca-certificates >/dev/null || need="$need ca-certificates"
  [ -z "$need" ] && return 0
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
}

servers_hosts() {
  local h
  for h in $SERVERS_HOSTS; do
    awk -v h="$h" '$1=="127.0.0.1"{for(i=2;i<=NF;i++)if($i==h)f=1}END{exit !f}' /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
  done
}

servers_cert() {
  local crt=$SERVERS_CERT_DIR/webservice.crt key=$SERVERS_CERT_DIR/webservice.key san="" h ski
  if [ ! -s "$crt" ] || [ ! -s "$key" ]; then
    mkdir -p "$SERVERS_CERT_DIR"
    for h in $SERVERS_WEB_HOSTS; do san="$san${san:+,}DNS:$h"; done
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=www.messaging-host.example" \
      -addext "subjectAltName=$san" -addext "basicConstraints=critical,CA:TRUE" \
      -keyout "$key" -out "$crt" 2>/dev/null || return 1
  fi
  if ! cmp -s "$crt" /usr/local/share/ca-certificates/stubs-webservice.crt; then
    cp "$crt" /usr/local/share/ca-certificates/stubs-webservice.crt
    update-ca-certificates >/dev/null 2>&1
  fi
  if command -v cert-sync >/dev/null; then
    ski=$(openssl x509 -in "$crt" -noout -ext subjectKeyIdentifier | tail -1 | tr -d ' :')
    ls /usr/share/.mono/certs/Trust 2>/dev/null | grep -qi "$ski" || cert-sync --quiet "$crt" >/dev/null 2>&1
  fi
  return 0
}

servers_port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

servers_wait() {  # port seconds
  local i
  for i in $(seq $(($2 * 10))); do servers_port_open "$1" && return 0; sleep 0.1; done
  return 1
}

servers_start() {
  local cfg=$XMPP_RUN/prosody.cfg.lua stamp=$XMPP_RUN/data/.seeded pid
  if ! servers_port_open $XMPP_PORT; then
    mkdir -p "$XMPP_RUN/certs"
    sed "s|@BASE@|$XMPP_RUN|;s|@PORT@|$XMPP_PORT|" "$SERVERS_STUBS/prosody/prosody.cfg.lua" > "$cfg"
    if [ ! -e "$stamp" ] || [ "${USERS_CSV:-$SERVERS_STUBS/users.csv}" -nt "$stamp" ] || [ "${VCARDS_CSV:-$SERVERS_STUBS/prosody/vcards.csv}" -nt "$stamp" ]; then
      rm -rf "$XMPP_RUN/data" && mkdir -p "$XMPP_RUN/data"
      python3 "$SERVERS_STUBS/prosody/seed.py" "$cfg" "$XMPP_RUN/data" && touch "$stamp" || return 1
    fi
    prosody -F --config "$cfg" > "$XMPP_RUN/prosody.out" 2>&1 & pid=$!
    echo $pid > "$XMPP_RUN/bg.pid"
    SERVERS_STARTED_PIDS="$SERVERS_STARTED_PIDS $pid"
    servers_wait $XMPP_PORT 20 || { echo "prosody did not start; see $XMPP_RUN/prosody.log" >&2; return 1; }
  fi
  if ! servers_port_open 443 || ! servers_port_open 80; then
    [ -s "$SERVERS_CERT_DIR/webservice.crt" ] || servers_cert || return 1
    mkdir -p "$WS_RUN"
    WS_RUN=$WS_RUN WS_CERT=$SERVERS_CERT_DIR/webservice.crt WS_KEY=$SERVERS_CERT_DIR/webservice.key \
      python3 "$SERVERS_STUBS/Webservice/webservice.py" > "$WS_RUN/webservice.out" 2>&1 & pid=$!
    echo $pid > "$WS_RUN/bg.pid"
    SERVERS_STARTED_PIDS="$SERVERS_STARTED_PIDS $pid"
    servers_wait 80 10 && servers_wait 443 10 || { echo "web service stand-in did not start; see $WS_RUN/webservice.out" >&2; return 1; }
  fi
  return 0
}

servers_stop() {
  local pid i
  for pid in $SERVERS_STARTED_PIDS; do kill "$pid" 2>/dev/null; done
  for pid in $SERVERS_STARTED_PIDS; do
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  done
  SERVERS_STARTED_PIDS=""
  return 0
}

# The program's own needs: Mono and Xvfb, a silent sound device, the build.
app_install() {
  local need=""
  command -v mono >/dev/null || need="$need mono-complete"
  command -v xvfb-run >/dev/null || need="$need xvfb"
  command -v xdotool >/dev/null || need="$need xdotool"
  command -v import >/dev/null || need="$need imagemagick"
  [ -z "$need" ] && return 0
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
}

app_sound() {  # with no sound card, SoundPlayer spins; a null ALSA device avoids it
  [ -e /etc/asound.conf ] && return 0
  grep -q '^ *[0-9]' /proc/asound/cards 2>/dev/null && return 0
  echo 'pcm.!default { type null }' > /etc/asound.conf
}

app_build() {  # project file
  dotnet build "$1" -nologo -v q -clp:ErrorsOnly || return 1
}
