#!/usr/bin/env bash
# Builds the example and the SQL Server stand-in, starts the services, runs the example and stops
# the services.
set -eu
cd "$(dirname "$0")/.."
dotnet build examples/Example.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServerStandIn.csproj -nologo -v q
. stubs/services.sh
mono examples/bin/Debug/net48/Example.exe examples/seed.sql
