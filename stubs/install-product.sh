#!/bin/bash
# Stand-in for the installed product, which this machine lacks: creates the folder given and
# records it as InstallationPath under the key that MainForm reads (_posRegistryPath), in Mono's
# registry (LocalMachine lies under $MONO_REGISTRY_PATH, by default /etc/mono/registry).
# Usage: stubs/install-product.sh DIR [path to FenveZa.exe]
set -e
dir=$(mkdir -p "$1" && cd "$1" && pwd)
exe=${2:-$(dirname "$0")/../src/bin/Debug/net48/FenveZa.exe}
csharp -r:"$exe" -e "var key = (string)typeof(FenveZa.MainForm).GetField(\"_posRegistryPath\", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key).SetValue(\"InstallationPath\", \"$dir\");"
echo "InstallationPath = $dir"
