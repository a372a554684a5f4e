#!/bin/sh
# Starts the launcher here: builds it, runs the laptimes stand-in on 127.0.0.1:8070 and the launcher
# full-screen under Xvfb, its settings pointed at the stand-ins and at a game folder under /tmp/acpro.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src/GarsaTec" -v q
dotnet build "$root/stubs/LaptimesServer" -v q

mkdir -p /tmp/acpro/docs/cfg
out="$root/src/GarsaTec/bin/Debug/net48"
# Mono reads user settings only from the user.config that Save writes, in a folder named after the exe's
# path, and saves none while the exe's config holds their defaults: point them at the stand-ins there,
# keeping the player that Save remembered.
sed -i '/<userSettings>/,/<\/userSettings>/d' "$out/GarsaTec.exe.config"
config="$HOME/.local/share/GarsaTec/GarsaTec.exe_Url_$(printf 'file://%s' "$out/GarsaTec.exe" | sha1sum | cut -c1-40)/user.config"
user=$(sed -n '/name="user"/{n;s|.*<value>\(.*\)</value>.*|\1|p}' "$config" 2>/dev/null || true)
mkdir -p "$(dirname "$config")"
setting() {
    printf '      <setting name="%s" serializeAs="String">\n        <value>%s</value>\n      </setting>\n' "$1" "$2"
}
{
    printf '<?xml version="1.0" encoding="utf-8"?>\n<configuration>\n  <userSettings>\n    <GarsaTec.Properties.Settings>\n'
    setting server http://127.0.0.1:8070
    setting acPath /tmp/acpro
    setting acExe "$root/stubs/Game/acs_pro.sh"
    setting acDocs /tmp/acpro/docs
    setting user "$user"
    printf '    </GarsaTec.Properties.Settings>\n  </userSettings>\n</configuration>\n'
} > "$config"

server="$root/stubs/LaptimesServer/bin/Debug/net48"
mono "$server/LaptimesServer.exe" 8070 "$server/data" &
trap 'kill $!' EXIT
cd "$out"
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x800x24" mono GarsaTec.exe
