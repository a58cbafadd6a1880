#!/usr/bin/env bash
# Makes the stand-in packages that stubs/download-server.py serves: DIR/Installer/HumiPressureDisk.zip and
# DIR/Installer/rx420.zip, each holding the stand-in setup.msi (Setup.cs, built with mcs) and a copy named setup.exe,
# and the server's self-signed certificate for downloads.example, DIR/cert.pem with its key DIR/key.pem.
# Usage: bash stubs/setup/make-packages.sh DIR
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1/Installer"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=downloads.example -addext subjectAltName=DNS:downloads.example \
	-keyout "$1/key.pem" -out "$1/cert.pem" 2>/dev/null
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
mcs -nologo -out:"$work/setup.msi" "$here/Setup.cs"
cp "$work/setup.msi" "$work/setup.exe"
for name in HumiPressureDisk rx420
do
	python3 -m zipfile -c "$1/Installer/$name.zip" "$work/setup.msi" "$work/setup.exe"
done
