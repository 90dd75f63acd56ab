#!/usr/bin/env bash
# Prepares a run of the Info Service (MileRo.exe, part 011) and LisaRunner (009) in RUN, with the update server on 127.0.0.1:PORT:
#   RUN/bin/        MileRo.exe and LisaRunner.exe with their libraries and the TelemetryUploader stand-in; their
#                   .exe.config point the configuration file and the log files into RUN
#   RUN/sample/     the sample installation of the update search (tests/UpdateBL/sample/make-sample.sh); its
#                   server root RUN/sample/server also serves the feeds (feeds/news.xml, feeds/kontexthilfe.zip)
#   RUN/feeds/      one .feed file per kind (LxFeed news.feed, LxContextHelp kontexthilfe.feed)
#   RUN/news/, RUN/kontexthilfe/   the feed destinations; the context help is "installed" already
#   RUN/telemetry/  the telemetry folder (HKCU Software\Lannetra\Telemetry\Folder)
#   registry (HKLM under $MONO_REGISTRY_PATH, HKCU under $HOME): feed folder and destinations, the
#   Update Manager's installation (exe), telemetry folder and consent
# Build first: dotnet build Tallatix.InternetUpdate/MileRo.csproj; dotnet build LisaRunner/LisaRunner.csproj; dotnet build stubs/TelemetryUploader/TelemetryUploader.csproj
# Usage: make-run.sh RUN PORT   then: python3 -m http.server --bind 127.0.0.1 PORT -d RUN/sample/server
set -euo pipefail
RUN=$(realpath -m "$1"); PORT=$2
HERE=$(cd "$(dirname "$0")" && pwd); REPO=$(cd "$HERE/../../.." && pwd)
: "${MONO_REGISTRY_PATH:?MONO_REGISTRY_PATH must point at the registry folder of the run}"
: "${HOME:?}"
rm -rf "$RUN"; mkdir -p "$RUN"/{bin,feeds,news,kontexthilfe,telemetry,config}
bash "$REPO/tests/UpdateBL/sample/make-sample.sh" "$RUN/sample" "$PORT" >/dev/null

cp -r "$REPO/LisaRunner/bin/Debug/." "$REPO/Tallatix.InternetUpdate/bin/Debug/." "$RUN/bin/"
cp "$REPO/stubs/TelemetryUploader/bin/Debug/TelemetryUploader.exe" "$RUN/bin/"
cat > "$RUN/bin/MileRo.exe.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <appSettings>
    <add key="configfilesubpath" value="$RUN/config/updatemanager-config.xml" />
    <add key="logfolder" value="$RUN/log" />
    <add key="logarchive" value="$RUN/log/archive" />
    <add key="reachabilitytesturl" value="http://127.0.0.1:$PORT/reachable.json" />
  </appSettings>
</configuration>
XML
cp "$RUN/bin/MileRo.exe.config" "$RUN/bin/LisaRunner.exe.config"
# first automatic check 20 s after the start
cat > "$RUN/config/updatemanager-config.xml" <<XML
<?xml version="1.0" encoding="utf-8"?>
<UpdateManagerConfig>
  <UpdateMode>Automatic</UpdateMode>
  <ConnectIntervall>20000</ConnectIntervall>
  <UseRandomValues>false</UseRandomValues>
</UpdateManagerConfig>
XML

DIRS='HKLM\SOFTWARE\Tallatix\Gemeinsame Dateien\Update Manager\Verzeichnisse'
feed() { # file kind id url destination-value
  cat > "$RUN/feeds/$1" <<XML
<?xml version="1.0" encoding="utf-8"?>
<Feeds>
  <$2 id="$3">
    <Url>http://127.0.0.1:$PORT/feeds/$4</Url>
    <RegistryDestination>$DIRS\\$5</RegistryDestination>
  </$2>
</Feeds>
XML
}
feed news.feed LxFeed news news.xml News
feed kontexthilfe.feed LxContextHelp kontexthilfe kontexthilfe.zip Kontexthilfe

mkdir -p "$RUN/sample/server/feeds"
echo '<rss version="2.0"><channel><title>Tallatix News</title><item><title>Neu: Version 2.0</title></item></channel></rss>' > "$RUN/sample/server/feeds/news.xml"
python3 - "$RUN" "$REPO/tests/Telemetry/lxcontext_telemetry.xml" "$MONO_REGISTRY_PATH" "$HOME" <<'PY'
import os, sys, zipfile, shutil
from xml.sax.saxutils import escape
run, lxcontext, registry, home = sys.argv[1:]
with zipfile.ZipFile(f"{run}/sample/server/feeds/kontexthilfe.zip", "w") as z:
    z.write(lxcontext, "lxcontext_telemetry.xml")
shutil.copy(f"{run}/sample/server/feeds/kontexthilfe.zip", f"{run}/kontexthilfe/kontexthilfe.zip")
def setvalue(root, key, name, value):
    # Mono's registry store: one folder per key (lower case), values.xml with the values
    folder = os.path.join(root, *key.lower().split("\\"))
    os.makedirs(folder, exist_ok=True)
    path = os.path.join(folder, "values.xml")
    values = {}
    if os.path.exists(path):
        import xml.etree.ElementTree as ET
        for v in ET.parse(path).getroot():
            values[v.get("name")] = (v.get("type"), v.text or "")
    values[name] = ("int", str(value)) if isinstance(value, int) else ("string", value)
    with open(path, "w") as f:
        f.write("<values>\n" + "".join(f'<value name="{escape(n)}" type="{t}">{escape(x)}</value>\n' for n, (t, x) in values.items()) + "</values>\n")
hklm = os.path.join(registry, "LocalMachine")
hkcu = os.path.join(home, ".mono", "registry", "CurrentUser")
dirs = r"software\tallatix\gemeinsame dateien\update manager\verzeichnisse"
setvalue(hklm, dirs, "Daten", f"{run}/feeds")
setvalue(hklm, dirs, "News", f"{run}/news")
setvalue(hklm, dirs, "Kontexthilfe", f"{run}/kontexthilfe")
setvalue(hklm, r"software\tallatix\installiert\update manager", "exe", f"{run}/bin/MileRo.exe")
setvalue(hkcu, r"software\lannetra\telemetry", "Folder", f"{run}/telemetry")
setvalue(hkcu, r"software\lannetra\telemetry", "Enabled", 1)
PY
echo "Info Service run in $RUN; update and feed server root $RUN/sample/server (port $PORT)"
