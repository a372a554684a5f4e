#!/bin/sh
# Starts the launcher here: builds it, runs the laptimes stand-in on 127.0.0.1:8070 and the launcher
# full-screen under Xvfb, its settings pointed at the stand-ins and at a game folder under /tmp/acpro.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src/GarsaTec" -v q
dotnet build "$root/stubs/LaptimesServer" -v q

mkdir -p /tmp/acpro/docs/cfg
out="$root/src/GarsaTec/bin/Debug/net48"
set_setting() {
    sed -i "/name=\"$1\"/{n;s|<value.*|<value>$2</value>|}" "$out/GarsaTec.exe.config"
}
set_setting server http://127.0.0.1:8070
set_setting acPath /tmp/acpro
set_setting acExe "$root/stubs/Game/acs_pro.sh"
set_setting acDocs /tmp/acpro/docs

server="$root/stubs/LaptimesServer/bin/Debug/net48"
mono "$server/LaptimesServer.exe" 8070 "$server/data" &
trap 'kill $!' EXIT
cd "$out"
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x800x24" mono GarsaTec.exe
