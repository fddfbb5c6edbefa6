#!/bin/sh
# Installs the idle screen's defaults: the configuration (Config/Default/config_v2.1.xml), the
# default pictures (Images/Default) and the default logo (Idle Screen Logo/Default.png) go where
# frmIdleScreen reads them, CommonApplicationData + SDKNAME. Under Mono CommonApplicationData is
# /usr/share and SDKNAME "Evrinex Systems\SigPlusExtLite" is one folder whose name holds a backslash.
# A reinstall replaces the folder, and with it the scaled copies made from older pictures.
set -e
cd "$(dirname "$0")"
target='/usr/share/Evrinex Systems\SigPlusExtLite'
rm -rf "$target"
mkdir -p "$target"
cp -R Config Images 'Idle Screen Logo' "$target/"
