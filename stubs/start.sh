#!/usr/bin/env bash
# Runs CSRecoveryAssistant with the given arguments against the stand-ins of this folder.
# Scratch setup: $CSRA_HOME (default <checkout>/.run); SQL stand-in port: $CSRA_SQL_PORT (default: a free one).
# Exits with the program's exit code.
set -u
stubs="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$stubs")"
home="${CSRA_HOME:-$root/.run}"
mkdir -p "$home" && home="$(cd "$home" && pwd)"
program="$root/src/bin/Debug/net10.0/CSRecoveryAssistant.dll"
server="$stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll"

# build when needed
stale() { [ ! -f "$1" ] || [ -n "$(find "${@:2}" -path '*/obj' -prune -o -path '*/bin' -prune -o -newer "$1" -type f -print)" ]; }
if stale "$program" "$root/src" "$stubs/ManagedStubs" "$stubs/native" || stale "$server" "$stubs/SqlServer"; then
  { dotnet build "$root/src/CSRecoveryAssistant.csproj" -nologo -v q && dotnet build "$stubs/SqlServer/SqlServer.csproj" -nologo -v q; } >&2 || exit 1
fi

# scratch setup: program two folders below galaxy_vm, registry and SQL data laid out when new
mkdir -p "$home/app" "$home/db/CommServ" "$home/log" "$home/temp" "$home/jobresults" "$home/swcache"
cp -r -u "$(dirname "$program")/." "$home/app/bin"
echo "GALAXY_VM=Instance001" > "$home/galaxy_vm"
fill() { sed -e "s|@HOME@|$home|g" -e "s|@STUBS@|$stubs|g"; }
if [ ! -d "$home/registry" ]; then
  (cd "$stubs/registry" && find . -type f) | while read -r f; do
    mkdir -p "$(dirname "$home/registry/$f")" && fill < "$stubs/registry/$f" > "$home/registry/$f"
  done
fi
if [ ! -d "$home/sqldata" ]; then
  mkdir -p "$home/sqldata" && fill < "$stubs/seed/CommServ.json" > "$home/sqldata/CommServ.json"
  touch "$home/db/CommServ/CommServ.mdf" "$home/db/CommServ/CommServ_log.ldf"
fi

export CSRA_REGISTRY="$home/registry" CSRA_SQL_DATA="$home/sqldata" CSRA_LOG_DIR="$home/log" PATH="$stubs/programs:$PATH"

# SQL Server stand-in, stopped by its process id when the program ends
: > "$home/log/sqlserver.log"
dotnet "$server" "${CSRA_SQL_PORT:-0}" sqladmin_cv S3cret 2> "$home/log/sqlserver.log" &
sqlpid=$!
trap 'kill $sqlpid 2>/dev/null; wait $sqlpid 2>/dev/null' EXIT
port=""
for _ in $(seq 1 300); do
  port="$(sed -n 's/.*listening on 127\.0\.0\.1:\([0-9]*\).*/\1/p' "$home/log/sqlserver.log")"
  [ -n "$port" ] && break
  kill -0 $sqlpid 2>/dev/null || { cat "$home/log/sqlserver.log" >&2; exit 1; }
  sleep 0.1
done
[ -n "$port" ] || { echo "SQL Server stand-in did not start" >&2; exit 1; }
sed -i "s|^sINSTANCE=.*|sINSTANCE=127.0.0.1,$port|" "$home/registry/Instance001/Database.properties"

dotnet "$home/app/bin/CSRecoveryAssistant.dll" "$@"
