#!/usr/bin/env bash
# Installs what is missing (Debian's packages), builds, then runs the tests or starts a program.
#   ./run.sh test            build and run the tests
#   ./run.sh start [SERIAL]  build and start the program from its build folder; arguments go to it
#   ./run.sh telnet-host     build and start the telnet stand-in host (127.0.0.1, port 23: as root)
set -euo pipefail
cd "$(dirname "$0")"

install_missing() {
    local missing=()
    for p in "$@"; do
        dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing+=("$p")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        local sudo=""
        [ "$(id -u)" -eq 0 ] || sudo=sudo
        $sudo apt-get update -qq
        DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

# A virtual display only where there is no display.
display() {
    if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a "$@"; fi
}

MONO_PACKAGES=(mono-runtime mono-devel libmono-system-windows-forms4.0-cil xvfb xauth)

case "${1:-}" in
    test)
        install_missing "${MONO_PACKAGES[@]}"
        dotnet build tests -nologo -v q
        log=$(mktemp)
        status=0
        display dotnet test tests --no-build -nologo 2>&1 | tee "$log" || status=$?
        summary=$(grep -E "(Passed|Failed)!" "$log" | tail -1)
        passed=$(sed -E 's/.*Passed: *([0-9]+).*/\1/' <<<"$summary")
        failed=$(sed -E 's/.*Failed: *([0-9]+),.*/\1/' <<<"$summary")
        echo "${passed:-0} passed, ${failed:-0} failed"
        rm -f "$log"
        exit $status
        ;;
    start)
        shift
        install_missing "${MONO_PACKAGES[@]}" xchm
        dotnet build src -nologo -v q
        cd src/bin/Debug/net48
        MONO_HELP_VIEWER=xchm display mono V5030.exe "$@"
        ;;
    telnet-host)
        install_missing mono-runtime mono-devel
        dotnet build stubs/TelnetHost -nologo -v q
        mono stubs/TelnetHost/bin/Debug/net48/TelnetHost.exe
        ;;
    *)
        sed -n '2,5p' "$0"
        exit 2
        ;;
esac
