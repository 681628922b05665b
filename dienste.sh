#!/usr/bin/env bash
# Starts what netLog and its tests need on this machine: the local PostgreSQL server with the
# password that bin/netLog.exe.config names, the time-server stand-in (chrony serving
# 127.0.0.1) and the registry value ZeitServer pointing the program at it.
set -euo pipefail
cd "$(dirname "$0")"

# PostgreSQL (Debian's cluster), user postgres with the password of src/App.config
read -r pg_version pg_cluster < <(pg_lsclusters -h | awk 'NR==1 {print $1, $2}')
pg_ctlcluster "$pg_version" "$pg_cluster" start >/dev/null 2>&1 || true
passwort=$(sed -n 's/.*key="DatenbankPasswort" value="\([^"]*\)".*/\1/p' src/App.config)
for i in $(seq 1 30); do
    su postgres -c "psql -qAt -c \"ALTER USER postgres PASSWORD '$passwort'\"" >/dev/null 2>&1 && break
    sleep 1
done

# Time server stand-in
if ! pgrep -f 'chronyd -x' >/dev/null; then
    chronyd -x -f "$PWD/stubs/chrony.conf"
fi

# Registry value ZeitServer under the program's key, built from the constants in
# src/f_netLog.Konstruktor.cs (Mono keeps HKEY_LOCAL_MACHINE under /etc/mono/registry/LocalMachine).
hersteller=$(sed -n 's/.*priv_str_Hersteller = "\([^"]*\)";.*/\1/p' src/f_netLog.Konstruktor.cs)
guid=$(sed -n 's/.*priv_str_GUID = "\([^"]*\)";.*/\1/p' src/f_netLog.Konstruktor.cs)
format=$(sed -n 's/.*priv_str_RegistryKey = string.Format(@"HKEY_LOCAL_MACHINE\\\(.*\)", priv_str_Hersteller.*/\1/p' src/f_netLog.Konstruktor.cs)
schluessel=${format//'{0}'/$hersteller}
schluessel=${schluessel//'{{{1}}}'/"{$guid}"}
ordner="/etc/mono/registry/LocalMachine/$(echo "${schluessel//\\//}" | tr '[:upper:]' '[:lower:]')"
mkdir -p "$ordner"
if [ ! -f "$ordner/values.xml" ]; then
    echo '<values><value name="ZeitServer" type="string">127.0.0.1</value></values>' > "$ordner/values.xml"
elif ! grep -q 'name="ZeitServer"' "$ordner/values.xml"; then
    sed -i 's|<values>|<values><value name="ZeitServer" type="string">127.0.0.1</value>|' "$ordner/values.xml"
else
    sed -i 's|\(<value name="ZeitServer" type="string">\)[^<]*|\1127.0.0.1|' "$ordner/values.xml"
fi
