#!/usr/bin/env bash
# Construye la solución y ejecuta las pruebas en un HOME propio, con la PKI de prueba
# (stubs/pki.sh) instalada y sus servidores (stubs/servers.sh) en 127.0.0.1.
set -u
cd "$(dirname "$0")/.."
export REPO_DIR=$PWD
export NUGET_PACKAGES=${NUGET_PACKAGES:-$HOME/.nuget/packages} DOTNET_CLI_HOME=${DOTNET_CLI_HOME:-$HOME}
dotnet build SuiteFirmadoresVELRILOR.slnx -v q -nologo || exit 1
TEST_HOME=$(mktemp -d)
export PKI_DIR=$TEST_HOME/pki
HOME=$TEST_HOME bash stubs/pki.sh "$PKI_DIR" >/dev/null || exit 1
HOME=$TEST_HOME bash stubs/servers.sh start "$PKI_DIR" || exit 1
HOME=$TEST_HOME USERPROFILE=$TEST_HOME MONO_IOMAP=all xvfb-run -a \
  dotnet test tests/SuiteFirmadores.Tests.csproj --no-build --logger "console;verbosity=normal" "$@"
rc=$?
HOME=$TEST_HOME bash stubs/servers.sh stop "$PKI_DIR"
rm -rf "$TEST_HOME"
exit $rc
