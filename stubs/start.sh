#!/usr/bin/env bash
# Starts what the tests and the example need, and can be run again: PostgreSQL, the databases
# omsgold and omsdmd with their sample rows, and the SQL Server stand-in on 127.0.0.1:14330.
set -euo pipefail
export PGOPTIONS="-c client_min_messages=warning"
cd "$(dirname "$0")"
command -v pg_ctlcluster >/dev/null || { apt-get update -qq && apt-get install -y -qq postgresql >/dev/null; }
# A server killed with an earlier session leaves its socket lock behind, naming a PID that another
# process may hold by now, and PostgreSQL would refuse to start.
pgrep -x postgres >/dev/null || rm -f /var/run/postgresql/.s.PGSQL.*.lock
service postgresql start >/dev/null
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'root'\"" | grep -q 1 ||
    su postgres -c "psql -qc 'CREATE ROLE root SUPERUSER LOGIN'"
for db in omsgold omsdmd; do
    psql -d postgres -qtAc "SELECT 1 FROM pg_database WHERE datname = '$db'" | grep -q 1 || createdb "$db"
    psql -d "$db" -q -v ON_ERROR_STOP=1 -f "$db.sql" >/dev/null
done
answers() { (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; }
if ! answers; then
    dotnet build SqlServer -v q -nologo >/dev/null
    nohup dotnet SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 >/tmp/oms-sqlserver-stand-in.log 2>&1 &
    for _ in $(seq 60); do answers && break; sleep 1; done
fi
answers || { cat /tmp/oms-sqlserver-stand-in.log; exit 1; }
echo "SQL Server stand-in on 127.0.0.1:14330 (log: /tmp/oms-sqlserver-stand-in.log)"
