#!/bin/bash
# Builds the user32 stand-in libuser32.so (GetLastInputInfo from the X server's idle time) into each directory given,
# the program's output folders where the dllmap of XMPPClienteRallevia.exe.config finds it. Installs gcc, libx11-dev, libxss-dev when missing.
c=$(cd "$(dirname "$0")" && pwd)/user32.c need=""
command -v gcc >/dev/null || need="$need gcc"
[ -e /usr/include/X11/Xlib.h ] || need="$need libx11-dev"
[ -e /usr/include/X11/extensions/scrnsaver.h ] || need="$need libxss-dev"
if [ -n "$need" ]; then apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null || exit 1; fi
for d in "$@"; do
  mkdir -p "$d" && { [ "$d/libuser32.so" -nt "$c" ] || gcc -shared -fPIC -O2 -o "$d/libuser32.so" "$c" -lXss -lX11; } || exit 1
done
