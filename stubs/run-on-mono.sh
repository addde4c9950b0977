#!/usr/bin/env bash
# The watcher's start on this machine, where Mono stands in for Windows.
# Mono's settings provider reads only the per-user user.config, not a configSource file beside
# MxMCWatcher.exe, so this script copies the settings (the file named as its first argument, else the
# userSettings.config beside the built MxMCWatcher.exe) into that user.config and then runs the built
# watcher with mono in the current folder, which gets the watcher's own log files.
set -e
exe="$(cd "$(dirname "$0")/../src/bin/Debug/net48" && pwd)/MxMCWatcher.exe"
settings="${1:-$(dirname "$exe")/userSettings.config}"
hash=$(printf 'file://%s' "$exe" | sha1sum | cut -d ' ' -f 1)
folder="${XDG_DATA_HOME:-$HOME/.local/share}/MxMCWatcher/MxMCWatcher.exe_Url_$hash"
mkdir -p "$folder"
{
    echo '<?xml version="1.0" encoding="utf-8"?>'
    echo '<configuration><userSettings>'
    sed -e '1s/^\xef\xbb\xbf//' -e '/^<?xml/d' "$settings"
    echo '</userSettings></configuration>'
} > "$folder/user.config"
exec mono "$exe"
