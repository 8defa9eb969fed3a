#!/usr/bin/env bash
# Starts the services' stand-in (stubs/LorriNexServices) on 127.0.0.1:5080, points LorriNexConfig
# at it, and starts BulkSigner, under Xvfb when there is no display. Arguments go to the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build LorriNexBulkSigner.slnx
dotnet run --no-build --project stubs/LorriNexServices -- --urls http://127.0.0.1:5080 "$@" &
trap 'kill $!' EXIT
python3 - <<'PY'
import json, os
folder = os.path.join(os.environ.get("XDG_CONFIG_HOME") or os.path.expanduser("~/.config"), "LorriNex")
os.makedirs(folder, exist_ok=True)
path = os.path.join(folder, "LorriNexConfig.json")
config = json.load(open(path)) if os.path.exists(path) else {}
config["AccountServiceAddress"] = config["SigningServiceAddress"] = "http://127.0.0.1:5080/"
json.dump(config, open(path, "w"), indent=2)
PY
program=src/LorriNex.BulkSigner/bin/Debug/net10.0/LorriNex.BulkSigner.dll
if [ -n "${DISPLAY:-}" ]; then dotnet "$program"; else xvfb-run -a -s "-screen 0 1024x768x24" dotnet "$program"; fi
