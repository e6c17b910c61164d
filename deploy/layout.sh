#!/usr/bin/env bash
# Lays out the install tree (untracked) from the built assemblies in build/bin and the tracked
# settings in deploy/<Component>/: <base>/<Component>/Bin holds the service BradaTro.<Component>.exe,
# the remoting host BradaTro.<Component>.Remoting.exe and every built assembly; Data holds the settings.
# Usage: deploy/layout.sh [base folder, default ./install]
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
base=${1:-$root/install}
for dir in "$root"/deploy/*/; do
  component=$(basename "$dir")
  bin="$base/$component/Bin"
  data="$base/$component/Data"
  mkdir -p "$bin" "$data"
  cp -a "$root"/build/bin/. "$bin"/
  cp "$root/build/bin/ML.Svc.Host.exe" "$bin/BradaTro.$component.exe"
  cp "$root/build/bin/ML.Remoting.exe" "$bin/BradaTro.$component.Remoting.exe"
  [ -d "$dir/Bin" ] && cp -a "$dir/Bin/." "$bin"/
  [ -d "$dir/Data" ] && cp -a "$dir/Data/." "$data"/
  # Settings files that ship beside the code that reads them: lines "<component> <path>" in deploy/files.txt.
  if [ -f "$root/deploy/files.txt" ]; then
    { grep -v "^#" "$root/deploy/files.txt" || true; } | while read -r c path; do
      [ "$c" = "$component" ] && cp "$root/$path" "$data"/
    done
  fi
done
echo "install tree laid out in $base"
