#!/bin/bash
# Builds the program and its tests and runs them under Xvfb and Mono against the local servers.
# Prints 'N passed, N failed' and exits non-zero on a failure.
cd "$(dirname "$0")" || exit 1
export XMPP_RUN=${XMPP_RUN:-/tmp/xmpp-test} WS_RUN=${WS_RUN:-/tmp/webservice-test} XMPP_PORT
. stubs/servers.sh
servers_install && app_install || exit 1
servers_hosts; servers_cert; app_sound
app_build tests/XMPPClienteRallevia.Tests.csproj || exit 1
bash stubs/user32/build.sh tests/bin/Debug/net48 || exit 1
rm -rf "$XMPP_RUN/data"
servers_start || exit 1
trap servers_stop EXIT
. stubs/NatNet/relay.sh && relay_install && relay_start || exit 1
XUNIT=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
TESTHOME=$(mktemp -d)
# -noreset: Xvfb would otherwise reset when its last client closes and refuse the next one meanwhile
HOME=$TESTHOME MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24 -noreset" \
  mono "$XUNIT" tests/bin/Debug/net48/XMPPClienteRallevia.Tests.dll -nologo -noshadow -parallel none -xml "$TESTHOME/xunit.xml" "$@"
rc=$?
python3 -c "import sys,xml.etree.ElementTree as E;a=list(E.parse(sys.argv[1]).getroot().iter('assembly'));p=sum(int(x.get('passed')) for x in a);f=sum(int(x.get('failed'))+int(x.get('errors',0)) for x in a);print(f'{p} passed, {f} failed')" "$TESTHOME/xunit.xml" || rc=1
rm -rf "$TESTHOME"
exit $rc
