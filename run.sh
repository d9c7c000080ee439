#!/usr/bin/env bash
# Starts CalviVel on http://127.0.0.1:5000 (or $ASPNETCORE_URLS) with its PostgreSQL database.
set -euo pipefail
cd "$(dirname "$0")"
bash .ci/pg.sh calvivel
export ASPNETCORE_URLS="${ASPNETCORE_URLS:-http://127.0.0.1:5000}"
export ASPNETCORE_ENVIRONMENT="${ASPNETCORE_ENVIRONMENT:-Development}"
cd src && exec dotnet run --no-launch-profile
