#!/bin/bash
# Builds the example and runs it as the host would: under Xvfb, since the engine is a WinForms
# control, with MONO_IOMAP so that the engine's backslash paths work under Mono.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build --nologo -v q -clp:ErrorsOnly "$here" >&2
MONO_IOMAP=all exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$here/bin/Debug/net48/Example.exe" "$@"
