#!/usr/bin/env bash
# Builds and runs the tests against a local PostgreSQL on 127.0.0.1, which it installs (Debian's
# postgresql) and starts where it is missing or stopped. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /usr/lib/postgresql/*/bin/postgres | sort -V | tail -1 | cut -d/ -f5)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
pg_isready -q -h 127.0.0.1 || pg_ctlcluster "$version" main start
(cd / && runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'postgres'")
export ROLE_CORE_DB="${ROLE_CORE_DB:-Host=127.0.0.1;Username=postgres;Password=postgres;Database=role_core}"
dotnet test tests
