#!/usr/bin/env bash
# Builds both programs with the stand-ins and runs their tests under Mono and Xvfb.
# Each run gets fresh folders for HOME, the registry, the stand-ins' state and the event log.
# Extra arguments go to xunit's console runner, e.g. ./test.sh -class NAME; TEST_PROJECTS picks the test projects.
set -euo pipefail
cd "$(dirname "$0")"
bin="bin${BUILD_TAG:+-$BUILD_TAG}/Debug"
projects="${TEST_PROJECTS:-tests/AldaLor.Tests tests/BrisaNex.Tests}"
for p in $projects; do dotnet build -nologo -v q "$p" >/dev/null || dotnet build -nologo -v q "$p"; done
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
run=$(mktemp -d)
trap 'jobs -p | xargs -r kill; rm -rf "$run"' EXIT
# Windows always has the user's Run key
mkdir -p "$run/home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run" "$run/registry" "$run/state" "$run/eventlog"
export HOME="$run/home" MONO_REGISTRY_PATH="$run/registry" STUBS_STATE_DIR="$run/state" MONO_EVENTLOG_TYPE="local:$run/eventlog"
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=":$((100 + RANDOM % 800))"
  Xvfb "$DISPLAY" -screen 0 1280x1024x24 >/dev/null 2>&1 &
fi
status=0
for p in $projects; do
  name=$(basename "$p")
  export PATH="$PWD/$p/$bin:$PATH"
  mono "$runner" "$p/$bin/$name.dll" -noshadow -parallel none "$@" || status=1
done
exit $status
