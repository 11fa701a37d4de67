#!/bin/bash
# Starts the local servers and the program under Mono (under Xvfb when there is no DISPLAY).
# The servers this script started are stopped when the program ends.
cd "$(dirname "$0")" || exit 1
. stubs/servers.sh
servers_install && app_install || exit 1
servers_hosts; servers_cert; app_sound
app_build src/XMPPClienteRallevia.csproj || exit 1
bash stubs/user32/build.sh src/bin/Debug/net48 || exit 1
servers_start || exit 1
trap servers_stop EXIT
. stubs/NatNet/relay.sh && relay_install && relay_start || exit 1
if [ -n "$DISPLAY" ]; then
  MONO_IOMAP=all mono src/bin/Debug/net48/XMPPClienteRallevia.exe "$@"
else
  MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" mono src/bin/Debug/net48/XMPPClienteRallevia.exe "$@"
fi
