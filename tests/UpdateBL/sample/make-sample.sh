#!/usr/bin/env bash
# Builds the sample installation for the update business layer (010) in ROOT, for the update server on
# 127.0.0.1:PORT:
#   ROOT/install/   local LDC files of the installed products Demo and Kasse
#   ROOT/server/    update catalogue for the server (newer LDCs and zip packages)
#   the registry seed (HKLM under $MONO_REGISTRY_PATH): product keys, installed versions, update guarantee
#   a test root certificate in the trust store of $HOME (the sample setup is signed with it)
# Needs mono-devel (mcs, makecert, cert2spc, signcode, certmgr), python3 and iconv.
# Usage: make-sample.sh ROOT PORT        then: python3 -m http.server --bind 127.0.0.1 PORT -d ROOT/server
set -euo pipefail
ROOT=$(realpath -m "$1"); PORT=$2
HERE=$(cd "$(dirname "$0")" && pwd)
: "${MONO_REGISTRY_PATH:?MONO_REGISTRY_PATH must point at the registry folder of the run}"
rm -rf "$ROOT"; mkdir -p "$ROOT"/{install/demo,install/kasse,server/demo,server/kasse,build/signed,build/unsigned}
cd "$ROOT/build"

ldc() { sed -e "s#@PORT@#$PORT#g" "$HERE/$1" | iconv -f utf-8 -t iso-8859-1 > "$2"; }
ldc demo-local.ldc "$ROOT/install/demo/demo.ldc"
ldc kasse-local.ldc "$ROOT/install/kasse/kasse.ldc"
ldc demo-server.ldc "$ROOT/server/demo/demo.ldc"
ldc kasse-server.ldc "$ROOT/server/kasse/kasse.ldc"
: > "$ROOT/install/demo/registrierung.dat"
echo '{}' > "$ROOT/server/reachable.json"

# the setup, once signed by "Lannetra-Tallatix GmbH & Co. KG" (issuer: a test root), once unsigned
mcs -nologo "$HERE/setup.cs" -out:unsigned/setup.exe >/dev/null
cp unsigned/setup.exe signed/setup.exe
makecert -n "CN=Sectigo Test Root" -r -sv root.pvk root.cer >/dev/null
makecert -n "CN=Lannetra-Tallatix GmbH & Co. KG" -iv root.pvk -ic root.cer -sv sign.pvk sign.cer >/dev/null
cert2spc sign.cer sign.spc >/dev/null
signcode -spc sign.spc -v sign.pvk -a sha256 -$ commercial signed/setup.exe >/dev/null
rm -f signed/setup.exe.bak
certmgr -add -c Trust root.cer >/dev/null </dev/null

# packages: zip files; the service packages carry the update description update.xml
UNINSTALL='HKLM/SOFTWARE/Microsoft/Windows/CurrentVersion/Uninstall'
python3 - "$ROOT" "$UNINSTALL" <<'PY'
import sys, zipfile
root, uninstall = sys.argv[1], sys.argv[2]
def pack(name, setup, update=None):
    with zipfile.ZipFile(f"{root}/server/demo/{name}", "w", zipfile.ZIP_DEFLATED) as z:
        z.write(f"{root}/build/{setup}/setup.exe", "setup.exe")
        if update:
            z.writestr("update.xml", update)
def update(name, section, code, kind):
    return (f'<update name="{name}" ldcsection="{section}" setupcode="{{{code}}}" setupcodetype="{kind}" file="setup.exe" '
            f'installparameter="{uninstall}/{{{code}}} DisplayVersion 2.0.0.0" version="2.0.0.0"/>')
pack("demo-1-1.zip", "signed")
pack("demo-zusatz.zip", "unsigned")
pack("demo-dienst.zip", "signed", update("Tallatix Demo Dienst 2.0", "Demo_Dienst", "6f1d2a10-0000-4000-8000-000000000001", "MsiProductCode"))
pack("demo-plus.zip", "signed", update("Tallatix Demo Plus 2.0", "Demo_Plus", "6f1d2a10-0000-4000-8000-000000000002", "WixBundleCode"))
PY

# registry seed (the sample setup writes registry values)
mono unsigned/setup.exe \
  'HKLM\Software\Tallatix\Installiert\Demo' Name 'Tallatix Demo' \
  'HKLM\Software\Tallatix\Installiert\Demo' LDC "$ROOT/install/demo/demo.ldc" \
  'HKLM\Software\Tallatix\Installiert\Demo' reg "$ROOT/install/demo/registrierung.dat" \
  'HKLM\Software\Tallatix\Installiert\Demo' VERSION 1.0 \
  'HKLM\Software\Tallatix\Installiert\Demo' ZUSATZ 1.0 \
  'HKLM\Software\Tallatix\Installiert\Kasse' Name 'Tallatix Kasse' \
  'HKLM\Software\Tallatix\Installiert\Kasse' LDC "$ROOT/install/kasse/kasse.ldc" \
  "$UNINSTALL/{6f1d2a10-0000-4000-8000-000000000001}" DisplayVersion 1.0.0.0 \
  "$UNINSTALL/{6f1d2a10-0000-4000-8000-000000000002}" DisplayVersion 1.0.0.0 \
  'HKLM\SOFTWARE\Tallatix\Tallatix Update Service\UpdateGuarantee' '{6f1d2a10-0000-4000-8000-000000000002}' 1
echo "sample installation in $ROOT, update server root $ROOT/server (port $PORT)"
