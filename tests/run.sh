#!/usr/bin/env bash
# Builds the program and the tests, starts a throwaway PostgreSQL on 127.0.0.1:55433 with
# src/Database/schema.sql applied and the stand-ins in stubs/, runs the tests under Mono, prints "N passed, N failed" and
# stops what it started. Installs mono-devel and postgresql with apt-get when they are missing.
set -u
cd "$(dirname "$0")/.."
root=$(pwd)

need=""
command -v mono >/dev/null || need="$need mono-devel"
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need="$need postgresql"
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null || exit 1
fi

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
pgdata=$(mktemp -d /tmp/bravitra-pg.XXXXXX)
[ "$(id -u)" = 0 ] && chown postgres "$pgdata"
pids=()
cleanup() {
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null; done
  as_pg "$pgbin/pg_ctl" -D "$pgdata" -m fast stop >/dev/null 2>&1
  rm -rf "$pgdata"
}
trap cleanup EXIT

as_pg "$pgbin/initdb" -D "$pgdata" -A trust -U bravitra >/dev/null || exit 1
as_pg "$pgbin/pg_ctl" -D "$pgdata" -l "$pgdata/log" -w \
  -o "-p 55433 -k $pgdata -c listen_addresses=127.0.0.1" start >/dev/null || exit 1
psql -q -h 127.0.0.1 -p 55433 -U bravitra -d postgres -c "create database bravitra_test" || exit 1
psql -q -h 127.0.0.1 -p 55433 -U bravitra -d bravitra_test -v ON_ERROR_STOP=1 -f src/Database/schema.sql >/dev/null || exit 1

dotnet build src/BRAVITRA.csproj -nologo -v q || exit 1
dotnet build stubs/LicencaServidor/LicencaServidor.csproj -nologo -v q || exit 1
dotnet build stubs/IdFace/IdFace.csproj -nologo -v q || exit 1

# The iDFace terminal stand-in, where tests/App.config's IdFaceUri and the tests' Equipamento IP point.
dotnet stubs/IdFace/bin/Debug/net10.0/IdFace.dll http://127.0.0.1:18081/ admin admin >/dev/null &
pids+=($!)

# The licence-server stand-in (refuses every request) where src/licenca.json points.
dotnet stubs/LicencaServidor/bin/Debug/net10.0/LicencaServidor.dll http://127.0.0.1:8090/ >/dev/null &
pids+=($!)

out=$(mktemp)
dotnet test tests/BRAVITRA.Tests.csproj -nologo 2>&1 | tee "$out"
status=${PIPESTATUS[0]}
passed=$(grep -oE "Passed: +[0-9]+" "$out" | tail -n 1 | grep -oE "[0-9]+")
failed=$(grep -oE "Failed: +[0-9]+" "$out" | tail -n 1 | grep -oE "[0-9]+")
rm -f "$out"
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" = 0 ] && [ "${failed:-1}" = 0 ]
