#!/usr/bin/env bash
# Starts CalviVel on http://127.0.0.1:5000 (or $ASPNETCORE_URLS) with its PostgreSQL database,
# and the checkip stand-in (stubs/checkip.py) on port $CHECKIP_PORT (5001) for GetPublicIP.
set -euo pipefail
cd "$(dirname "$0")"
bash .ci/pg.sh calvivel
export ASPNETCORE_URLS="${ASPNETCORE_URLS:-http://127.0.0.1:5000}"
export ASPNETCORE_ENVIRONMENT="${ASPNETCORE_ENVIRONMENT:-Development}"
CHECKIP_PORT="${CHECKIP_PORT:-5001}"
python3 stubs/checkip.py "$CHECKIP_PORT" &
checkip=$!
trap 'kill $checkip' EXIT
export Data__CheckIP__Url="${Data__CheckIP__Url:-http://127.0.0.1:$CHECKIP_PORT/}"
cd src && dotnet run --no-launch-profile
