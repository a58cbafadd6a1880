#!/usr/bin/env bash
# Makes the stand-in packages that stubs/download-server.py serves: DIR/Installer/HumiPressureDisk.zip and
# DIR/Installer/rx420.zip, each holding the stand-in setup.msi (Setup.cs, built with mcs) and a copy named setup.exe.
# Usage: bash stubs/setup/make-packages.sh DIR
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1/Installer"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
mcs -nologo -out:"$work/setup.msi" "$here/Setup.cs"
cp "$work/setup.msi" "$work/setup.exe"
for name in HumiPressureDisk rx420
do
	python3 -m zipfile -c "$1/Installer/$name.zip" "$work/setup.msi" "$work/setup.exe"
done
