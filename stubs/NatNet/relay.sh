# Bash functions (sourced by test.sh and start.sh) for remote access: the relay stand-in stubs/NatNet/relay.py on
# 127.0.0.1:3000, and Debian's x11vnc (sharing side) and xtightvncviewer (viewing side) that the program starts.
# relay_start adds its process to SERVERS_STARTED_PIDS, so servers_stop (stubs/servers.sh) also stops it.
RELAY_STUBS=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
RELAY_RUN=${RELAY_RUN:-/tmp/relay-run}

relay_install() {
  local need=""
  command -v x11vnc >/dev/null || need="$need x11vnc"
  command -v xtightvncviewer >/dev/null || need="$need xtightvncviewer"
  [ -z "$need" ] && return 0
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
}

relay_start() {
  local i
  (exec 3<>/dev/tcp/127.0.0.1/3000) 2>/dev/null && return 0
  mkdir -p "$RELAY_RUN"
  python3 "$RELAY_STUBS/relay.py" > "$RELAY_RUN/relay.out" 2>&1 & RELAY_PID=$!
  SERVERS_STARTED_PIDS="$SERVERS_STARTED_PIDS $RELAY_PID"
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/3000) 2>/dev/null && return 0; sleep 0.1; done
  echo "relay stand-in did not start; see $RELAY_RUN/relay.out" >&2; return 1
}

relay_stop() { [ -n "$RELAY_PID" ] && kill "$RELAY_PID" 2>/dev/null; RELAY_PID=""; return 0; }
