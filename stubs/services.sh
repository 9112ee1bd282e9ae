# Starts the SQL Server stand-in on a fresh database built from src/db/hotline.sql and
# redis-server, both on loopback ports, and stops both when the sourcing script exits.
# Sourced from the repository's top folder by tests/run.sh and examples/run.sh.
SQL_PORT=${SQL_PORT:-14330}
REDIS_PORT=${REDIS_PORT:-16379}
work=$(mktemp -d)
mono stubs/SqlServer/bin/SqlServerStandIn.exe "$SQL_PORT" "$work/hotline.db" src/db/hotline.sql >"$work/sql.log" 2>&1 &
sql_pid=$!
redis-server --bind 127.0.0.1 --port "$REDIS_PORT" --save '' --appendonly no >"$work/redis.log" 2>&1 &
redis_pid=$!
trap 'kill $sql_pid $redis_pid 2>/dev/null; wait $sql_pid $redis_pid 2>/dev/null; rm -rf "$work"' EXIT
for port in "$SQL_PORT" "$REDIS_PORT"; do
  for i in $(seq 150); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    kill -0 $sql_pid $redis_pid 2>/dev/null || break
    sleep 0.2
  done
done
if ! kill -0 $sql_pid $redis_pid 2>/dev/null; then
  cat "$work/sql.log" "$work/redis.log"
  echo "services: the SQL Server stand-in or redis-server did not start" >&2
  exit 1
fi
export HOTLINE_DB="Data Source=127.0.0.1,$SQL_PORT;Initial Catalog=hotline;User ID=sa;Password=x"
export HOTLINE_REDIS="127.0.0.1:$REDIS_PORT"
