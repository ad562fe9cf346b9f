#!/usr/bin/env bash
# Installs what is missing and starts the stores the back end's settings (src/App.config) name:
# PostgreSQL (role and database "backend"), Redis primary on 6379 with a replica on 6380, and the
# MongoDB stand-in (stubs/MongoServer) on 27017. Safe to run again while they are up.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v redis-server >/dev/null; then
    apt-get update -qq
    apt-get install -y -qq redis-server >/dev/null
fi

# PostgreSQL: the cluster that comes with the machine image.
# The machine may be starting it already, or stopping one that an earlier step started, so wait
# until it answers and start it again whenever it is down.
read -r version cluster port < <(pg_lsclusters --no-header | awk 'NR==1 {print $1, $2, $3}')
for _ in $(seq 120); do
    pg_isready -q -p "$port" && break
    pg_ctlcluster "$version" "$cluster" status >/dev/null 2>&1 || pg_ctlcluster "$version" "$cluster" start || true
    sleep 0.5
done
pg_isready -p "$port" || { tail -n 20 "/var/log/postgresql/postgresql-$version-$cluster.log"; exit 1; }
as_postgres() { runuser -u postgres -- psql -qtA -c "$1"; }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'backend'")" = 1 ] ||
    as_postgres "CREATE ROLE backend LOGIN PASSWORD 'backend'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'backend'")" = 1 ] ||
    as_postgres "CREATE DATABASE backend OWNER backend"

# Redis: a primary and its replica, kept in memory only.
redis-cli -p 6379 ping >/dev/null 2>&1 ||
    redis-server --port 6379 --repl-diskless-sync-delay 0 --save '' --appendonly no --dir /tmp --daemonize yes --logfile /tmp/redis-6379.log
redis-cli -p 6380 ping >/dev/null 2>&1 ||
    redis-server --port 6380 --replicaof 127.0.0.1 6379 --save '' --appendonly no --dir /tmp --daemonize yes --logfile /tmp/redis-6380.log

# The MongoDB stand-in.
if ! (exec 3<>/dev/tcp/127.0.0.1/27017) 2>/dev/null; then
    dotnet build stubs/MongoServer/MongoServer.csproj -c Release -o /tmp/mongo-standin -v q -nologo >/dev/null
    nohup dotnet /tmp/mongo-standin/MongoServer.dll 27017 >/tmp/mongo-standin.log 2>&1 &
    for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/27017) 2>/dev/null && break; sleep 0.2; done
fi
echo "services: PostgreSQL, Redis 6379 (replica 6380), Mongo stand-in 27017 are up"
