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
  [ "$component" = ASPNET ] && continue   # the web site: laid out below
  # VSS: only the VSS writer's settings (Data), which DeploymentManager's Updater keeps.
  if [ "$component" = VSS ]; then mkdir -p "$base/VSS/Data" && cp -a "$dir/Data/." "$base/VSS/Data"/; continue; fi
  bin="$base/$component/Bin"
  data="$base/$component/Data"
  mkdir -p "$bin" "$data" "$base/$component/Temp"
  cp -a "$root"/build/bin/. "$bin"/
  cp "$root/build/bin/ML.Svc.Host.exe" "$bin/BradaTro.$component.exe"
  cp "$root/build/bin/ML.Remoting.exe" "$bin/BradaTro.$component.Remoting.exe"
  [ -d "$dir/Bin" ] && cp -a "$dir/Bin/." "$bin"/
  [ -d "$dir/Data" ] && cp -a "$dir/Data/." "$data"/
  # Settings files that ship beside the code that reads them: lines "<component> <path> [Bin|Data]" in deploy/files.txt.
  { grep -v "^#" "$root/deploy/files.txt" || true; } | while read -r c path folder; do
    if [ "$c" = "$component" ]; then cp "$root/$path" "$base/$component/${folder:-Data}"/; fi
  done
  # The services run as this machine's user.
  sed -i "s/__SERVICE_ACCOUNT__/$(id -un)/g" "$bin"/*.config
done
# The web application (ASPNET): the site folder with web.config, remoting.config, the loader page and the markup,
# and its bin/ with every built assembly (ASP.NET loads the code-behind and the host from there).
site="$base/ASPNET"
mkdir -p "$site/bin" && cp -a "$root/deploy/ASPNET/." "$site"/ && cp -a "$root"/build/bin/. "$site/bin"/
sed -i "s#__SITE__#$site#g" "$site/web.config"
mkdir -p "$base/Pickup" "$base/Envelopes" "$base/WELBETRA/Pickup" "$base/WELBETRA/Queue" "$base/WELBETRA/Unclassified"
# The product's registry key name, which DeploymentManager's Updater reads from the base folder (its ProductPath).
cp "$root/038_BradaTro/registrykey.ini" "$base"/
# The SMTP sender's mail folders (Core's app settings SMTPPickupFolder, SMTPQueueFolder, SMTPRetryFolder).
mkdir -p "$base/Core/Mail/Pickup" "$base/Core/Mail/Queue" "$base/Core/Mail/Retry"
# The product type of the licence service (HKLM\<usekey>\Attendant\Param: 6, the archiver).
(cd "$root/build/bin" && csharp -r:BradaTro.Utilities.dll -e 'using (var r = new BradaTro.Utilities.LANDETRORegistry("'"$root"'/038_BradaTro/registrykey.ini")) r.SetIntVal("Attendant", "Param", 6);')
# The Core service's folder (HKLM\<usekey>\Core\Path), where the Troubleshooter's File Versions collector reads BradaTro.Core.exe.
(cd "$root/build/bin" && csharp -r:BradaTro.Utilities.dll -e 'using (var r = new BradaTro.Utilities.LANDETRORegistry("'"$root"'/038_BradaTro/registrykey.ini")) r.SetStringVal("Core", "Path", "'"$(cd "$base/Core/Bin" && pwd)"'");')
# The product and suite folders as the installer registers them (HKLM\SOFTWARE\LANDETRO\MAR6 and HKLM\SOFTWARE\LANDETRO,
# value path), where the Troubleshooter finds the product; as it reads them, below Wow6432Node in a 64-bit process.
csharp -e 'var s = IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\LANDETRO" : @"SOFTWARE\LANDETRO"; using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(s)) k.SetValue("path", "'"$(cd "$base/.." && pwd)/"'"); using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(s + @"\MAR6")) k.SetValue("path", "'"$(cd "$base" && pwd)/"'");'
# The word-breaker languages Windows lists under HKLM\SYSTEM\CurrentControlSet\Control\ContentIndex\Language, which the
# Search component offers as the search indexes' default language (SearchQuery.GetLanguages).
csharp -e 'foreach (var l in new[] { "English_US:1033", "English_UK:2057", "German_Standard:1031", "French_Standard:1036", "Spanish_Modern:3082", "Italian_Standard:1040", "Dutch_Standard:1043" }) { var p = l.Split(":"[0]); using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\ContentIndex\Language\" + p[0])) k.SetValue("Locale", int.Parse(p[1])); }'
# The configuration service's password key (16 random bytes), made once per machine.
if ! grep -rqs SecurityKey /etc/mono/registry/LocalMachine/software/landetro/mar6/config 2>/dev/null; then
  (cd "$root/build/bin" && csharp -r:BradaTro.Utilities.dll -e 'var k = new byte[16]; System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(k); using (var r = new BradaTro.Utilities.LANDETRORegistry("'"$root"'/038_BradaTro/registrykey.ini")) r.SetBinaryVal("Config", "SecurityKey", k);')
fi
echo "install tree laid out in $base"
